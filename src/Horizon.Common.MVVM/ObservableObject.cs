using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Horizon.Common.MVVM
{
    public class ObservableObject : INotifyPropertyChanged
    {
        #region 事件

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion 事件

        #region 方法

        /// <summary>
        /// The sender is this. The selector overloads send whatever instance the selector captured.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the Property Changed event.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="selector">The property selector expression.</param>
        protected virtual void RaisePropertyChanged<T>(Expression<Func<T>> selector)
        {
            this.RaisePropertyChanged(NotifyPropertyChangedExtension.ExtractPropertyName(selector));
        }

        /// <summary>
        /// Sets the property.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="field">The field.</param>
        /// <param name="value">The value.</param>
        /// <param name="selector">The property selector expression.</param>
        /// <returns><c>true</c> if value change; <c>false</c> otherwise.</returns>
        protected bool SetProperty<T>(ref T field, T value, Expression<Func<T>> selector)
        {
            // Passes the current handler list. An equal value by EqualityComparer<T>.Default
            // raises nothing and returns false.
            return NotifyPropertyChangedExtension.SetPropertyValue(selector, ref field, value, this.PropertyChanged);
        }

        /// <summary>
        /// Gets the property value with lazy initialization.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="field">The field.</param>
        /// <param name="initFunc">The init function.</param>
        /// <returns>The property value.</returns>
        protected T GetPropertyWithInit<T>(ref T field, Func<T> initFunc)
        {
            // For a value type the field is never null, so initFunc never runs. If initFunc
            // returns null, it runs again on the next read.
            if (field == null)
            {
                field = initFunc.Invoke();
            }

            return field;
        }

        #endregion 方法
    }
}
