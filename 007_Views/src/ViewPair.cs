using System.Windows;

/// <summary>
/// The main view and the side view that show one kind of table in the tune editor.
/// </summary>
internal sealed class ViewPair
{
    public FrameworkElement MainView { get; set; }

    public FrameworkElement SideView { get; set; }
}
