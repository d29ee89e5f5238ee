/*
 * Page code-behind whose constructor only loads its XAML markup, so its content is defined there.
 */
using System.Windows.Controls;



namespace Views
{

    public sealed partial class ComponentPage : Page

    {

        /// <summary>

        /// Default constructor

        /// </summary>

        public ComponentPage()

        {

            this.InitializeComponent();

        }

    }

}
