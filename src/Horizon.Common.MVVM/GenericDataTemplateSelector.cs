/*
 * Chooses a DataTemplate for an item by scanning Templates in order and taking the first entry
 * whose type, and optionally a property value, matches the item. With no match it defers to the
 * base selector.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Horizon.Common.MVVM
{
    /// <summary>
    /// Lets XAML list SourceDataTemplate entries as direct children of the selector.
    /// </summary>
    [ContentProperty("Templates")]
    public class GenericDataTemplateSelector : DataTemplateSelector
    {
        #region 字段

        private readonly Collection<SourceDataTemplate> templates = new Collection<SourceDataTemplate>();

        #endregion 字段

        #region 属性

        public Collection<SourceDataTemplate> Templates
        {
            get
            {
                return templates;
            }
        }

        #endregion 属性

        #region 方法

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Order matters: a general entry placed before a more specific one wins for every item
            // it matches.
            var itemTemplate = Templates.FirstOrDefault((t) =>
            {
                // A null item matches no entry, so the base selector decides.
                if (item == null)
                {
                    return false;
                }

                var type = item.GetType();
                // /////////////////     1.Data source check     ///////////////////
                // the data template's target type must match the current item type
                // or be a subtype of that type
                if ((type != t.TargetType) && !type.IsSubclassOf(t.TargetType))
                {
                    return false;
                }

                // if the data template defines target properties to be searched to have some
                // specific values then we have to make check
                if (!string.IsNullOrEmpty(t.TargetPropertyName) && (t.TargetPropertyValue != null))
                {
                    if (item != null)
                    {
                        // Example: name "Kind" and value "A" match an item whose Kind property
                        // returns an equal "A"; a missing property never matches.
                        var descriptor = System.ComponentModel.TypeDescriptor.GetProperties(item).Find(t.TargetPropertyName, false);
                        if (descriptor != null)
                        {
                            return t.TargetPropertyValue.Equals(descriptor.GetValue(item));
                        }
                    }

                    return false;
                }

                return true;
            });

            return itemTemplate != null ? itemTemplate.Template : base.SelectTemplate(item, container);
        }

        #endregion 方法
    }

    /// <summary>
    /// One rule for the selector: the item type to match, an optional property name and value to
    /// compare, and the template to return.
    /// </summary>
    public class SourceDataTemplate
    {
        #region 属性

        public Type TargetType { get; set; }

        public string TargetPropertyName { get; set; }

        public object TargetPropertyValue { get; set; }

        public DataTemplate Template { get; set; }

        public string Description { get; set; }

        #endregion 属性
    }
}
