/*
 * Holds any object in a Data dependency property on a Freezable, so markup can bind to it and
 * other bindings can read it back through the proxy.
 */
using System.Windows;

namespace Horizon.Common.MVVM
{
    /// <summary>
    /// Freezable lets WPF give the proxy an inheritance context even when it sits in resources,
    /// outside the element tree.
    /// </summary>
    public class BindingProxy : Freezable
    {
        #region 附加属性

        public static readonly DependencyProperty DataProperty =
                DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new PropertyMetadata(null));

        public static object GetData(DependencyObject obj)
        {
            return obj.GetValue(DataProperty);
        }

        public static void SetData(DependencyObject obj, object value)
        {
            obj.SetValue(DataProperty, value);
        }

        #endregion 附加属性

        #region 属性

        public object Data
        {
            get => GetData(this);
            set => SetData(this, value);
        }

        /// <summary>
        /// Freezable requires this factory to clone or freeze instances.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        #endregion 属性
    }
}
