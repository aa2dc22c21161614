using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Horizon.Common.MVVM
{
    /// <summary>
    /// 附加行为基类
    /// </summary>
    public class AttachedBehavior : DependencyObject
    {
        #region 附加属性

        /// <summary>
        /// Indentifies the <see cref="Behavior"/> safe attached property
        /// </summary>
        public static readonly DependencyProperty BehaviorProperty =
            DependencyProperty.RegisterAttached("Behavior", typeof(IAttachableBehavior), typeof(AttachedBehavior), new FrameworkPropertyMetadata(null, OnBehaviorChanged));

        /// <summary>
        /// Gets the behavior using the attached <see cref="BehaviorProperty"/> safe access property.
        /// </summary>
        /// <param name="obj">The <see cref="System.Windows.DependencyObject"/> to read <see cref="BehaviorProperty"/> from.</param>
        /// <returns>
        /// The behavior associated with the element.
        /// </returns>
        public static object GetBehavior(DependencyObject obj)
        {
            return obj.GetValue(BehaviorProperty);
        }

        /// <summary>
        /// Sets the attached <see cref="BehaviorProperty"/> safe access property.
        /// </summary>
        /// <param name="obj">The <see cref="System.Windows.DependencyObject"/> to attach the property to.</param>
        /// <param name="value">The property value to attach to the specified <see cref="System.Windows.DependencyObject"/>.</param>
        public static void SetBehavior(DependencyObject obj, object value)
        {
            // The parameter is typed object but the property holds IAttachableBehavior, and
            // SetValue rejects a value of any other type.
            obj.SetValue(BehaviorProperty, value);
        }

        /// <summary>
        /// Behavior changed property changed
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        public static void OnBehaviorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Null senders and the designer surface get no attach or detach, so the actions run
            // only at run time. The old behavior is detached before the new one attaches, so
            // replacing a value never leaves both active on one element.
            if (sender == null ||
                DesignerProperties.GetIsInDesignMode(sender))
            {
                return;
            }

            (e.OldValue as IAttachableBehavior)?.OnDetach(sender);
            (e.NewValue as IAttachableBehavior)?.OnAttach(sender);
        }

        #endregion 附加属性
    }

    /// <summary>
    /// Attach behavior to an dependency object and handle its lifecycle.
    /// </summary>
    /// <typeparam name="T">Type of the associated object.</typeparam>
    public class AttachableBehavior<T> : IAttachableBehavior
        where T : DependencyObject
    {
        #region 属性

        /// <summary>
        /// Outside code can only set these. Set them before the behavior is assigned to an element,
        /// since OnAttach runs once at assignment.
        /// </summary>
        public Action<T> AttachAction { private get; set; }

        public Action<T> DetachAction { private get; set; }

        /// <summary>
        /// Gets the object the behavior is attached to.
        /// </summary>
        public T AssociatedObject { get; private set; }

        #endregion 属性

        #region 方法

        /// <summary>
        /// Method to attach attaching to the specified dependency object
        /// </summary>
        /// <param name="target">Dependency object target</param>
        public void OnAttach(DependencyObject target)
        {
            // One instance keeps one AssociatedObject, so sharing it across elements makes the
            // last attach win. A target that is not a T gives null, and AttachAction still runs
            // with null.
            AssociatedObject = target as T;

            AttachAction?.Invoke(AssociatedObject);
        }

        /// <summary>
        /// Method to attach detaching from the specified dependency object
        /// </summary>
        /// <param name="source">Dependency object sender</param>
        public void OnDetach(DependencyObject source)
        {
            // source is ignored. Detaching acts on the object stored by the last attach.
            if (DetachAction != null)
            {
                DetachAction.Invoke(AssociatedObject);
            }

            AssociatedObject = null;
        }

        /// <summary>
        /// Returns null when nothing is attached or the object is not a T1.
        /// </summary>
        public T1 GetAssociatedObject<T1>()
            where T1 : DependencyObject
        {
            return AssociatedObject as T1;
        }

        #endregion 方法
    }
}
