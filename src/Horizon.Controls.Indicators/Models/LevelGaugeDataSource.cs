using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Horizon.Controls.Indicators.Models
{
    /// <summary>
    /// 等級計的資料來源模型集合
    /// </summary>
    public class LevelGaugeDataSource : ObservableCollection<LevelGaugeData>
    {

    }

    /// <summary>
    /// 等級計資料來源模型元組
    /// </summary>
    public struct LevelGaugeData
    {
        /// <summary>
        /// 數值
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// 對應顏色
        /// </summary>
        public Color Color { get; set; }
    }
}
