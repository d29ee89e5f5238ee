/*
 * Code-behind for a page that only loads its XAML content.
 */
using System.Windows.Controls;

namespace Views
{
	public sealed partial class ComponentHostPage : Page
	{
		public ComponentHostPage()
		{
			InitializeComponent();
		}
	}
}
