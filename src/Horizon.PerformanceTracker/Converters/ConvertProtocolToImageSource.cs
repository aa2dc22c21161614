/*
 * Maps a session protocol value to its icon for WPF bindings. RDP gets no image (null), PCoIP gets
 * its own icon, and Blast and Mockup share one icon. Converting back is not supported.
 */
using Horizon.Agent.Performance;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Horizon.PerformanceTracker.Converters
{
    [ValueConversion(typeof(Performance), typeof(ImageSource))]
    public class ConvertProtocolToImageSource : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            string imagePath = string.Empty;
            // The bound value must be a ProtocolTypes value, because this cast throws for anything
            // else.
            ProtocolTypes protocol = ((ProtocolTypes)value);
            switch (protocol)
            {
                case ProtocolTypes.RDP:
                    return null;
                case ProtocolTypes.PCoIP:
                    imagePath = @"/Resources/PCoIP.png";
                    break;
                case ProtocolTypes.Blast:
                // Mockup is the protocol that debug mode sets, so it shows the Blast icon.
                case ProtocolTypes.Mockup:
                    imagePath = @"/Resources/Blast.png";
                    break;
            }

            return new BitmapImage(new Uri(imagePath, UriKind.Relative));

        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
