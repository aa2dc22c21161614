/*
 * Turns a binding value into a BitmapImage. A non-empty string converter parameter takes
 * precedence as the path; otherwise the bound value is used if it is a string. With neither, the
 * binding receives null, and converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Horizon.PerformanceTracker.Converters
{
    /// <summary>
    /// Convert image file path to image
    /// </summary>
    [ValueConversion(typeof(string), typeof(ImageSource))]
   public class ConvertPathToImage : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            string path = parameter as string;
            if (string.IsNullOrEmpty(path))
            {
                path = value as string;
            }

            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            // ImageUtility accepts relative or absolute paths and loads with OnLoad caching.
            return ImageUtility.GetAppropriateImage(path);
        }

        public object ConvertBack(object value, Type targetType,
           object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
