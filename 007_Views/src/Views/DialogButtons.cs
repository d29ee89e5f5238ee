using System.Windows;

namespace Views
{
    // The OK/Save buttons of dialogs whose XAML confirms them: the dialog closes with a true
    // result (EditableWindow then commits the edit). A tune is saved only when its form is valid.
    public sealed partial class ComponentHost
    {
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }

    public sealed partial class SaveTuneWindow
    {
        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            if (((MidaRo.FrontEnd.TuneEditor.SaveTuneViewModel)DataContext).IsValid)
                DialogResult = true;
        }
    }

    public sealed partial class SectionsWindow
    {
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }

    public sealed partial class PlaceholderWindow
    {
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }

    public sealed partial class TextEntryWindow
    {
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
