/*
 * Code-behind for a user control whose layout and bindings come from its XAML; it only loads that
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using MidaRo.FrontEnd.ViewModel;

namespace Views
{
    /// <summary>
    /// Interaction logic for TuneCustomizerView.xaml
    /// </summary>
    public sealed partial class TuneCustomizerView : UserControl
    {
        public TuneCustomizerView()
        {
            InitializeComponent();
        }
    }
}
