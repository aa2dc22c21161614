/*
 * Acts as a content control that publishes its own radius and center for bindings and raises
 * change notifications for both whenever its size changes. Angle and Color are fixed values.
 */
using Horizon.Common.MVVM;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Horizon.Controls.Indicators.Elements
{
    /// <summary>
    /// RoundPercentageGaugeItem.xaml 的互動邏輯
    /// </summary>
    public partial class RoundPercentageGaugeItem : ContentControl, INotifyPropertyChanged
    {
        public RoundPercentageGaugeItem()
        {
            this.InitializeComponent();

            // Radius and Center are derived from ActualWidth and ActualHeight, which raise no
            // notification of their own, so a resize announces both.
            this.SizeChanged += (s, e) =>
            {
                this.PropertyChanged.Raise(() => this.Radius);
                this.PropertyChanged.Raise(() => this.Center);
            };
        }

        public double Radius
        {
            // This is half of the shorter side, so a 200×100 item gets 50.
            get { return Math.Min(this.ActualWidth, this.ActualHeight) * 0.5; }
        }

        public Point Center
        {
            get { return new Point(this.ActualWidth * 0.5, this.ActualHeight * 0.5); }
        }

        public double Angle
        {
            get { return 90.0; }
        }

        public Brush Color
        {
            get { return new SolidColorBrush(Colors.Red); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
