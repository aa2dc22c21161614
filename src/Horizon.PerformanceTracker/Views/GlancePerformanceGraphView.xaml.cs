/*
 * Hosts a user control whose content comes entirely from its XAML markup, with no logic in code.
 */
using System.Windows;
using System.Windows.Controls;
using Horizon.PerformanceTracker.ViewModels;

namespace Horizon.PerformanceTracker.Views
{
    /// <summary>
    /// GlancePerformanceGraphView.
    /// </summary>
    public partial class GlancePerformanceGraphView : UserControl
    {
        /// <summary>
        /// Constructor for GlancePerformanceGraphView.
        /// </summary>
        public GlancePerformanceGraphView()
        {
            // Loads and connects the elements declared in that markup.
            InitializeComponent();
        }
    }
}
