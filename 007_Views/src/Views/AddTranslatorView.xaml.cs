using System.Windows;
using System.Windows.Controls;

namespace Views
{
    public sealed partial class XamlUserControl : UserControl
    {
        public XamlUserControl()

        {

            // Loads the XAML-defined content; named elements exist only after this call.
            this.InitializeComponent();

        }

    }

}
