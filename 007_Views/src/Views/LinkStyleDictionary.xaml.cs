/*
 * Opens a clicked hyperlink's URI through Process.Start.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace Views
{
	/// <summary>
	/// Interaction logic for LinkStyleDictionary.xaml
	/// </summary>
	public sealed partial class LinkStyleDictionary : ResourceDictionary
	{
		private void OnHyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			Process.Start(e.Uri.ToString());
			// Marking the event handled stops the hyperlink's own navigation from also running.
			e.Handled = true;
		}
	}
}
