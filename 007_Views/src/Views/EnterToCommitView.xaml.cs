using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Views
{
    /// <summary>
    /// Text input that pushes its value to the source when Enter is pressed.
    /// </summary>
    public sealed partial class EnterToCommitView : UserControl
    {
        public EnterToCommitView()
        {
            InitializeComponent();
        }

        private void InputTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Preview runs before the text box handles Return itself.
            if (e.Key == Key.Return)
            {
                BindingExpression binding = BindingOperations.GetBindingExpression(inputTextBox, TextBox.TextProperty);
                // Without a binding on Text there is nothing to push, yet Enter is still consumed.
                if (binding != null)
                {
                    binding.UpdateSource();
                }
                e.Handled = true;
            }
        }
    }
}
