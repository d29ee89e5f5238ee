/*
 * Window that shows the given text in its input box and closes through OnCloseClick.
 */
using System.Windows;

namespace Views
{
	public sealed partial class TextPromptWindow : Window
	{
		public TextPromptWindow(string text)
		{
			InitializeComponent();
			InputBox.Text = text;
		}

		private void OnCloseClick(object sender, RoutedEventArgs args)
		{
			Close();
		}
	}
}
