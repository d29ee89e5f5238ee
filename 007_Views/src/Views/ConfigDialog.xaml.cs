using System.Windows;

namespace Views
{
    /// <summary>
    /// The global settings dialog (WindowKind.GlobalSettings): the settings page in a window.
    /// </summary>
    public sealed partial class ConfigDialog : Window
    {
        public ConfigDialog()
        {
            InitializeComponent();
        }
    }
}
