/*
 * A user control listing local tunes in a Telerik RadGridView. Double-clicking a row runs that
 * tune's edit command when the license allows editing. The grid layout is restored from user
 * settings as Base64 when the grid loads, and saved back when it unloads or when the dispatcher
 * shuts down. Hyperlinks in the control open through the system shell.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Navigation;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Persistence;
using MidaRo.Business.Common;
using MidaRo.Business.Licensing;
using MidaRo.FrontEnd.ViewModel;

namespace Views
{
    public sealed partial class TuneListControl : UserControl
    {
        // The grid last loaded from the template; its layout is saved again at shutdown.
        private RadGridView loadedGrid;

        public TuneListControl()
        {
            InitializeComponent();
            // Subscribing here saves the layout even when the application closes without the grid
            // unloading first.
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
        }

        private void ContentGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Edit on double click
            if (MidaRo.Business.Licensing.License.Current.CanEditTunes)
            {
                // Walks up from the clicked element to its row; clicks outside a row, such as on a
                // header, find none and do nothing.
                var row = ((FrameworkElement)e.OriginalSource).ParentOfType<GridViewRow>();
                if (row != null && row.DataContext is LocalTuneViewModel tune && tune.EditCommand.CanExecute(null))
                    tune.EditCommand.Execute(null);
            }
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            this.loadedGrid = (RadGridView)sender;
            // Depickle and apply saved layout here
            if (!string.IsNullOrEmpty(UserSettings.Current.LocalTunesGridLayout))
            {
                // Bad Base64 or layout data is ignored, so the grid keeps its default layout.
                try
                {
                    using (var ms = new MemoryStream(Convert.FromBase64String(UserSettings.Current.LocalTunesGridLayout)))
                        new PersistenceManager().Load(sender, ms);
                }
                catch { }
            }
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            if (this.loadedGrid != null)
                SaveLocalGridview(this.loadedGrid);
        }

        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {
            // Since shutdown also saves, the layout may be written twice; the later save wins.
            SaveLocalGridview((RadGridView)sender);
        }

        private void SaveLocalGridview(RadGridView sender)
        {
            // Pickle and save current layout
            using (MemoryStream ms = (MemoryStream)(new PersistenceManager().Save(sender)))
            {
                UserSettings.Current.LocalTunesGridLayout = Convert.ToBase64String(ms.ToArray());
                UserSettings.Current.SaveSettings(false);
            }
        }
        private void RequestNavigateHandler(object sender, RequestNavigateEventArgs e)
        {
            // The URI goes to the shell's default handler; marking the event handled stops the
            // host from navigating to it as well.
            Process.Start(e.Uri.ToString());
            e.Handled = true;
        }
    }
}
