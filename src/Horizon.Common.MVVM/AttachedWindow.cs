/*
 * Copies an ImageSource set through the attached Icon property onto Window.Icon, so XAML or a
 * style can set a window's icon by binding; on any other element the value is only stored.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Horizon.Common.MVVM
{
    public class AttachedWindow : DependencyObject
    {
        #region 附加属性

        /// <summary>
        /// Every change runs OnIconPropertyChanged, which pushes the new value to the window.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.RegisterAttached("Icon", typeof(ImageSource), typeof(AttachedWindow), new FrameworkPropertyMetadata(null, OnIconPropertyChanged));

        public static object GetIcon(DependencyObject obj)
        {
            return obj.GetValue(IconProperty);
        }

        public static void SetIcon(DependencyObject obj, object value)
        {
            obj.SetValue(IconProperty, value);
        }

        public static void OnIconPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Non-window targets and the designer are skipped; clearing the value sets Window.Icon
            // to null.
            if (!(sender is Window window) ||
                (DesignerProperties.GetIsInDesignMode(sender)))
            {
                return;
            }

            window.Icon = e.NewValue as ImageSource;
        }

        #endregion 附加属性
    }
}
