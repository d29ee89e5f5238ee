/*
 * Finds a parent by preferring logical parents and falling back to the visual tree. For a
 * ContentElement it returns the content parent, then the logical parent, or null. Null input
 * returns null.
 */
using System.Windows;
using System.Windows.Media;

internal static class VisualTreeExtensions {
	public static DependencyObject FindVisualParent(this DependencyObject child) {
		if (child == null) {
			return null;
		}
		var contentElement = child as ContentElement;
		if (contentElement != null) {
			var parent = ContentOperations.GetParent(contentElement);
			if (parent != null) {
				return parent;
			}
			var frameworkContentElement = contentElement as FrameworkContentElement;
			return frameworkContentElement != null ? frameworkContentElement.Parent : null;
		}
		var frameworkElement = child as FrameworkElement;
		if (frameworkElement != null) {
			var parent = frameworkElement.Parent;
			if (parent != null) {
				return parent;
			}
		}
		// Only non-content elements reach this line, because the ContentElement branch always
		// returns first.
		return VisualTreeHelper.GetParent(child);
	}
}
