/*
 * Maps a fraction between 0 and 1 to degrees of a full turn and back. Values outside the range
 * become NaN instead of an angle.
 */
using System;
using System.Windows.Data;

namespace Horizon.Controls.Indicators.Converters
{
    /// <summary>
    /// 0.0 ~ 1.0: 0% ~ 100%
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    class ConvertPercentageToAngle : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double percentage = System.Convert.ToDouble(value);

            if (percentage < 0 || percentage > 1.0)
                return double.NaN;

            // Both ends are inclusive: 0.25 gives 90 and 1.0 gives 360.
            return 360.0 * percentage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double angle = System.Convert.ToDouble(value);

            if (angle < 0 || angle > 360.0)
                return double.NaN;

            // This is the inverse of Convert, so 90 gives 0.25.
            return angle / 360.0;
        }
    }
}
