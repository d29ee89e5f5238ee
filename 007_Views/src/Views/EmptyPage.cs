/*
 * Page that only loads its XAML markup, with no code-behind logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    public sealed partial class EmptyPage : Page
    {
        public EmptyPage()
        {
            this.InitializeComponent();
        }
    }
}
