using System.Windows;

namespace Horizon.PerformanceTracker.Views
{
    /// <summary>
    /// PerformanceTracker's floating bar.
    /// </summary>
    public partial class FloatingBarWindow : Window
    {
        /// <summary>
        /// Constructor for FloatingBarWindow.
        /// </summary>
        public FloatingBarWindow()
        {
            InitializeComponent();
        }
    }
}
