using System.Windows;
using System.Windows.Controls;


namespace Views
{
    /// <summary>
    /// Interaction logic for TextEntryWindow.xaml
    /// </summary>
    public sealed partial class TextEntryWindow : Window
    {
        internal TextEntryWindow()
        {
            // Builds the window from its XAML; InputTextBox is null before this call.
            InitializeComponent();
        }
    }
}
