using System.Windows;
using System.Windows.Controls.Primitives;
using H.NotifyIcon;

namespace Horizon.Controls.Notification
{
    /// <summary>
    /// The tray icon, on H.NotifyIcon's TaskbarIcon. It is created as soon as it is initialized,
    /// because the window that holds it is never shown.
    /// </summary>
    public class NotifyIcon : TaskbarIcon
    {
        public NotifyIcon()
        {
            this.Initialized += (s, e) => this.ForceCreate(false);
        }

        /// <summary>
        /// The content of the custom balloon.
        /// </summary>
        public UIElement Balloon { get; set; }

        /// <summary>
        /// Shows the custom balloon, closed after timeout milliseconds.
        /// </summary>
        public void ShowCustomBalloonTip(int timeout)
        {
            if (this.Balloon != null)
            {
                this.ShowCustomBalloon(this.Balloon, PopupAnimation.Fade, timeout);
            }
        }
    }
}
