/*
 * Window that only loads its XAML markup, with no code-behind logic.
 */
using System.Windows;

namespace Views
{
    public sealed partial class PlaceholderWindow : Window
    {
        public PlaceholderWindow()
        {
            this.InitializeComponent();
        }
    }
}
