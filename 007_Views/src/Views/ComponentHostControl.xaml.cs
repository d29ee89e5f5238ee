/*
 * Code-behind for a user control that only loads its XAML content.
 */
using System.Windows.Controls;

namespace Views
{
	public sealed partial class ComponentHostControl : UserControl
	{
		public ComponentHostControl()
		{
			InitializeComponent();
		}
	}
}
