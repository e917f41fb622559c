/*
 * Picks a DataTemplate by reading a string property, named by ViewMemberPath, from the bound item
 * and using that string as a resource key.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace SetupTSE.Utils.Selectors
{
    // selects the template whose resource key is given by a property of the item
    public class ViewMemberPathSelector : DataTemplateSelector
    {
        public string ViewMemberPath { get; set; }
        public ResourceDictionary Resources{ get; set; }
        /// <summary>
        /// Lookup order: the Resources dictionary set on the selector, then the container and its
        /// logical parents, then application resources. Example: with ViewMemberPath set to
        /// ViewName and an item whose ViewName is SettingsView, the first scope holding a
        /// DataTemplate under SettingsView wins.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null)
            {
                string name = GetResourceName(item);
                var control = container as FrameworkElement;

                if (!string.IsNullOrEmpty(name))
                {
                    if (Resources != null && Resources.Contains(name))
                    {
                        var template = Resources[name] as DataTemplate;

                        if (template != null)
                        {
                            return template;
                        }
                    }

                    if (control != null)
                    {
                        var template = FindDataTemplate(name, control);

                        if (template != null)
                        {
                            return template;
                        }
                    }

                    if (Application.Current.Resources.Contains(name))
                    {
                        return Application.Current.Resources[name] as DataTemplate;
                    }
                }
            }

            return base.SelectTemplate(item, container);
        }

        /// <summary>
        /// A missing property or a non-string value gives null, which sends the selector to its
        /// base fallback.
        /// </summary>
        private string GetResourceName(object item)
        {
            System.Type type = item.GetType();
            PropertyInfo prop = type.GetProperty(ViewMemberPath);

            if (prop != null)
            {
                return prop.GetValue(item) as string;
            }

            return null;
        }

        /// <summary>
        /// Recurses through logical Parent only. A key found with a non-DataTemplate value returns
        /// null at once instead of searching higher.
        /// </summary>
        private DataTemplate FindDataTemplate(string name, FrameworkElement element)
        {
            if (element.Resources.Contains(name))
            {
                return element.Resources[name] as DataTemplate;
            }

            if (element.Parent != null)
            {
                if (element.Parent is FrameworkElement parent)
                {
                    return FindDataTemplate(name, parent);
                }
            }

            return null;
        }
    }
}
