using System.Windows;

// The default styles of the library's controls and windows stand in Themes/generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
