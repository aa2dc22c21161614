using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Horizon.Common.MVVM
{
    public static class NotifyPropertyChangedExtension
    {
        #region 方法

        /// <summary>
        /// Extracts the name of the property from the property expression.
        /// </summary>
        /// <typeparam name="T">The type of the property</typeparam>
        /// <param name="selector">The property selector expression.</param>
        /// <returns>The property name.</returns>
        public static string ExtractPropertyName<T>(this Expression<Func<T>> selector)
        {
            object instance = null;
            return ExtractPropertyName(selector, out instance);
        }

        /// <summary>
        /// Extracts the name of the property from the property expression.
        ///  Instructions for Selector: pass in if(false)   call   object.*propertyName
        /// </summary>
        /// <typeparam name="T">The type of the property</typeparam>
        /// <param name="selector">The property selector expression.</param>
        /// <param name="instance">The instance the property.</param>
        /// <returns>The property name.</returns>
        public static string ExtractPropertyName<T>(this Expression<Func<T>> selector, out object instance)
        {
            instance = null;
            // The selector must look like () => obj.Prop on an instance property. Fields, static
            // properties and bodies wrapped in a conversion such as (object)obj.Prop are rejected
            // with ArgumentException.
            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }

            if (!(selector.Body is MemberExpression memberExpression))
            {
                throw new ArgumentException("The expression is not a member access expression.", "selector");
            }

            if (!(memberExpression.Member is PropertyInfo property))
            {
                throw new ArgumentException("The member access expression does not access a property.", "selector");
            }

            var getMethod = property.GetGetMethod(true);
            if (getMethod.IsStatic)
            {
                throw new ArgumentException("The referenced property is a static property.", "selector");
            }

            // A lambda reading a member of this inside the class holds this as a constant, and it
            // becomes the instance. A captured local appears as a closure member access instead,
            // so instance stays null.
            if (memberExpression.Expression is ConstantExpression ce)
            {
                instance = ce.Value;
            }

            // Only the name is returned; the chain before the property is not checked.
            return memberExpression.Member.Name;
        }

        /// <summary>
        /// Sets the property of the field with new value, and also raise property value change event.
        /// Instructions for Selector: pass in if(false)   call   object.*propertyName
        /// </summary>
        /// <typeparam name="T">The type of the property</typeparam>
        /// <param name="field">The property field reference.</param>
        /// <param name="selector">The property selector expression.</param>
        /// <param name="value">The property new value.</param>
        /// <param name="notify">The <see cref="PropertyChangedEventHandler.PropertyChanged"/> event handler.</param>
        /// <returns>The <see cref="bool"/> value property set result.</returns>
        public static bool SetPropertyValue<T>(this Expression<Func<T>> selector, ref T field, T value, PropertyChangedEventHandler notify)
        {
            // Equal values leave the field untouched and raise nothing.
            if (!(System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value)))
            {
                field = value;
                // The field is assigned before the event so handlers read the new value.
                notify.Raise(selector);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Raises the <see cref="PropertyChangedEventHandler.PropertyChanged"/> event if needed.
        /// </summary>
        /// <typeparam name="T">The type of the property</typeparam>
        /// <param name="notify">The <see cref="PropertyChangedEventHandler.PropertyChanged"/> event handler.</param>
        /// <param name="selector">The property selector expression.</param>
        /// <returns>The <see cref="bool"/> value property set result.</returns>
        public static bool Raise<T>(this PropertyChangedEventHandler notify, Expression<Func<T>> selector)
        {
            // With no subscribers the name is never extracted, so a bad selector throws only once
            // something subscribes.
            if (notify != null)
            {
                object instance = null;
                string propertyName = ExtractPropertyName(selector, out instance);
                // The sender is the captured instance and may be null.
                notify(instance, new PropertyChangedEventArgs(propertyName));
            }
            // Always true, whether or not the event fired.
            return true;
        }

        #endregion 方法
    }
}
