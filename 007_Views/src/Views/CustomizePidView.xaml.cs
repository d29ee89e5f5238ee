using MidaRo.FrontEnd.ViewModel;

namespace Views
{
    /// <summary>
    /// Window for customizing a parameter id.
    /// </summary>
    public sealed partial class CustomizePidView : EditableWindow
    {
        /// <summary>
        /// The base window receives the view model before both text boxes load.
        /// </summary>
        internal CustomizePidView(CustomizePIDViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }

        /// <summary>OK closes with a true result, so the base window commits the edit.</summary>
        private void OnOkClick(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
