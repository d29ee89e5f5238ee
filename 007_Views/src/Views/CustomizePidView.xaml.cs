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
    }
}
