/*
 * Window code-behind deriving from EditableWindow, whose constructor only loads the XAML markup.
 */
using System.Windows.Controls;



namespace Views
{

    public sealed partial class ComponentHost : EditableWindow

    {

        public ComponentHost()

        {

            InitializeComponent();

        }

    }

}
