/*
 * Defines an observable collection of percentage entries. Each entry holds a label, a numeric
 * value and a fill brush, and each setter routes through SetProperty with an expression naming the
 * property. RoundPercentageGauge hands each entry to one ring as its DataContext.
 */
using Horizon.Common.MVVM;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace Horizon.Controls.Indicators.Models
{
    /// <summary>
    /// 百分比計數據來源模型
    /// </summary>
    public class PercentageGaugeDataSource : ObservableCollection<PercentageGaugeData>
    {

    }

    /// <summary>
    /// 百分比計來源模型元組
    /// </summary>
    public class PercentageGaugeData : ObservableObject
    {
        /// <summary>
        /// The label starts as an empty string rather than null.
        /// </summary>
        private string label = string.Empty;

        /// <summary>
        /// 標籤文字
        /// </summary>
        public string Label
        {
            get { return label; }
            set { SetProperty(ref label, value, () => this.Label); }
        }

        private double value = 0.0;

        /// <summary>
        /// 數值
        /// </summary>
        public double Value
        {
            get { return value; }
            // The field shares its name with the setter's value keyword, so this.value is needed
            // to target the field.
            set { SetProperty(ref this.value, value, () => this.Value); }
        }

        /// <summary>
        /// Entries start with the shared, frozen DarkGray brush until a Color is assigned.
        /// </summary>
        private Brush color = Brushes.DarkGray;

        /// <summary>
        /// 區塊填色
        /// </summary>
        public Brush Color
        {
            get { return color; }
            set { SetProperty(ref color, value, () => this.Color); }
        }
    }
}
