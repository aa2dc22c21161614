using System;
using System.Windows.Media.Imaging;

namespace Horizon.PerformanceTracker.Converters
{
    public static class ImageUtility
    {
        /// <summary>
        /// Gets appropriate image depending on image extension name.
        /// </summary>
        public static BitmapImage GetAppropriateImage(string path)
        {
            // OnLoad reads the whole image when it loads, so no file or stream stays open
            // afterwards.
            return new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute))
            {
                CacheOption = BitmapCacheOption.OnLoad
            };
        }
    }
}
