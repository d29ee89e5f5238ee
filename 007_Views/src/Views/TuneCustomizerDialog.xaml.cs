/*
 * Dialog code-behind for a tune customizer view model: the base window receives the view model,
 * the edit button opens a modal DTC list over the view model's list, and OK closes with a true
 * result.
 */
using System.Windows;
using MidaRo.FrontEnd.ViewModel;
using System.Windows.Controls;
using MidaRo.Business;

namespace Views
{
    /// <summary>
    /// Interaction logic for TuneCustomizerDialog.xaml
    /// </summary>
    public sealed partial class TuneCustomizerDialog
    {
        /// <summary>
        /// The cast throws if DataContext holds any other type.
        /// </summary>
        private MidaRo.FrontEnd.ViewModel.TuneCustomizerViewModel GetViewModel()
        {
            return (TuneCustomizerViewModel)DataContext;
        }
        internal TuneCustomizerDialog(TuneCustomizerViewModel data) : base(data)
        {
            InitializeComponent();
        }
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            DtcListView dtcListView = new DtcListView(GetViewModel().DTCList);
            // Making this dialog the owner keeps the list window above it while open.
            dtcListView.Owner = this;
            dtcListView.ShowDialog();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // A true result makes EditableWindow end the edit, which saves the profile.
            DialogResult = true;
        }
    }
}
