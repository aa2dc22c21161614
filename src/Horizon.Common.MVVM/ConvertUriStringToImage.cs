/*
 * Turns a path string into a BitmapImage for image bindings and, on the way back, turns an
 * ImageSource into its string form.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Horizon.Common.MVVM
{
    [ValueConversion(typeof(string), typeof(ImageSource))]
    public class ConvertUriStringToImage : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string path = value as string;
            // Null, empty or non-string values produce no image.
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            Uri uri = null;
            // first see if its a relative path to a local file
            if (Uri.TryCreate(path, UriKind.Relative, out uri) ||
                Uri.TryCreate(path, UriKind.Absolute, out uri))
            {
                return new BitmapImage(uri);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not an ImageSource converts back to null.
            return (value as ImageSource)?.ToString();
        }
    }
}
