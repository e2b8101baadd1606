using System;
using System.Windows;
using System.Windows.Controls;

namespace LANROTOR.Controls
{
    public class TabButtonContentTemplateSelector: DataTemplateSelector
    {
        #region DataTemplateSelector Overrides
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is ImageTextContent)
            {
                var templates = new ResourceDictionary();
                // Loads the dictionary from the lanrotor.system assembly each time an ImageTextContent
                // item is templated; other items get no template.
                templates.Source = new Uri("pack://application:,,,/lanrotor.system;component/Themes/ImageTextContentDataTemplate.xaml", UriKind.Absolute);
                return templates["ImageTextContentDataTemplate"] as DataTemplate;
            }
            return null;
        }
        #endregion
    }
}
