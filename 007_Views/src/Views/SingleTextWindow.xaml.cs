/*
 * Window code-behind whose internal constructor only loads the XAML, so it is created only within
 * this assembly.
 */
using System.Windows;



namespace Views
{
    public sealed partial class SingleTextWindow
    {
        internal SingleTextWindow()
        {

            this.InitializeComponent();

        }

    }

}
