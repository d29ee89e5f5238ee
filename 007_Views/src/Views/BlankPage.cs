/*
 * Page that only loads its XAML content, with no further logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    public sealed partial class BlankPage : Page
    {
        public BlankPage()
        {
            this.InitializeComponent();
        }
    }
}
