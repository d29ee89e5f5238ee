/*
 * Dialog for saving a tune whose fields bind to the SaveTuneViewModel passed to the constructor.
 */
using System.Windows;

using System.Windows.Controls;

using MidaRo.FrontEnd.TuneEditor;



namespace Views
{
    public sealed partial class SaveTuneWindow : Window
    {
        internal SaveTuneWindow (SaveTuneViewModel dataContext)
        {
            InitializeComponent();

            this.DataContext = dataContext;
        }
        /// <summary>
        /// Selecting all lets typing replace the name field's initial text at once.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e) =>
            NameTextBox.SelectAll();
        void OnClosed(object sender, System.EventArgs e) { }
    }
}
