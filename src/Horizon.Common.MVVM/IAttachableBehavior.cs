using System.Windows;

namespace Horizon.Common.MVVM
{
    /// <summary>
    /// Base interface of all attaching interface
    /// </summary>
    public interface IAttachableBehavior
    {
        /// <summary>
        /// Method to attach attaching to the specified dependency object
        /// </summary>
        /// <param name="target">Dependency object target</param>
        void OnAttach(DependencyObject target);

        /// <summary>
        /// Method to attach detaching from the specified dependency object
        /// </summary>
        /// <param name="source">Dependency object sender</param>
        void OnDetach(DependencyObject source);

        /// <summary>
        /// Returns the attached object as T, or null when nothing is attached or its type differs.
        /// </summary>
        T GetAssociatedObject<T>()
                      where T : DependencyObject;
    }
}
