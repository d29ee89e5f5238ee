using System;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;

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
            // The settings page's Close command asks for this by message.
            Messenger.Default.Register<CloseViewRequest>(this, message => Close());
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Messenger.Default.Unregister(this);
        }
    }
}
