using System.Windows;

// The default styles of the controls and the wizard that set their own default style key stand in Themes/generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
