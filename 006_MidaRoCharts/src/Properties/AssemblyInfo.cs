using System.Windows;

// The chart's look (Themes/Generic.xaml) is in this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
