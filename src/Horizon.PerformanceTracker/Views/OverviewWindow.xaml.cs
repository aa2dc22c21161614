using System.Windows;
using System.Windows.Controls;
using Horizon.PerformanceTracker.ViewModels;

namespace Horizon.PerformanceTracker.Views
{
    /// <summary>
    /// PerformanceTracker's overview window.
    /// </summary>
    public partial class OverviewWindow : Window
    {
        /// <summary>
        /// Constructor for OverviewWindow.
        /// </summary>
        public OverviewWindow()
        {
            // Loads the window's XAML; named elements are null until this call returns.
            InitializeComponent();
        }
    }
}
