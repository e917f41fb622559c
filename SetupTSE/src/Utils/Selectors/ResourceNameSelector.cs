/*
 * Treats a string item as an application resource key. A missing key or a non-DataTemplate
 * resource yields base's result or null.
 */
using System.Windows;
using System.Windows.Controls;

namespace SetupTSE.Utils.Selectors
{
    class ResourceNameSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement)
            {
                if (item is string name)
                {
                    if (Application.Current.Resources.Contains(name))
                    {
                        return Application.Current.Resources[name] as DataTemplate;
                    }
                }
            }

            return base.SelectTemplate(item, container);
        }
    }
}
