using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Horizon.Controls.Chart
{
    /// <summary>
    /// Data point collection clear points if the number of points exceeding the data capacity
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DataPointCollection<T> : IList<T>
    {
        /// <summary>
        /// Backing store; this class adds only the trimming of the oldest items on Add and Insert.
        /// </summary>
        private List<T> internalList = new List<T>();

        #region IList<T> メンバ

        /// <summary>
        /// Point list capacity, 
        /// If the number of points exceeds the data capacity, first some points will be removed
        /// </summary>
        public int DataCapacity = int.MaxValue;

        /// <summary>
        /// Add an item
        /// </summary>
        /// <param name="item"></param>
        public void Add(T item)
        {
            internalList.Add(item);

            // Runs after the add, so the newest item stays and the oldest are dropped: with
            // capacity 3 and items a,b,c, adding d leaves b,c,d.
            if (Count > DataCapacity)
            {
                // May remove more than one item when DataCapacity was lowered since the last add;
                // a negative DataCapacity makes this count invalid and throws.
                internalList.RemoveRange(0, Count - DataCapacity);
            }
        }

        /// <summary>
        /// Clear all points
        /// </summary>
        public void Clear()
        {
            internalList.Clear();
        }

        /// <summary>
        /// Determine if theitem exists
        /// </summary>
        /// <param name="item">Data item</param>
        /// <returns></returns>
        public bool Contains(T item)
        {
            return internalList.Contains(item);
        }

        /// <summary>
        /// Copy the collection to an arra
        /// </summary>
        /// <param name="array">Target array</param>
        /// <param name="arrayIndex">Index from which to start copy</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            internalList.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Delete an item
        /// </summary>
        /// <param name="item">Item to delete</param>
        /// <returns></returns>
        public bool Remove(T item)
        {
            return internalList.Remove(item);
        }

        /// <summary>
        /// Get number of points
        /// </summary>
        public int Count
        {
            get { return internalList.Count; }
        }

        /// <summary>
        /// If the collection is read only, always false
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Get the index of given item
        /// </summary>
        /// <param name="item">Item tofind</param>
        /// <returns></returns>
        public int IndexOf(T item)
        {
            return internalList.IndexOf(item);
        }

        /// <summary>
        /// Insert an item at a given position
        /// </summary>
        /// <param name="index">Index to insert</param>
        /// <param name="item">Item</param>
        public void Insert(int index, T item)
        {
            internalList.Insert(index, item);

            // Trimming always drops from index 0, even when the insert was near the front, so an
            // item inserted at 0 into a full list is removed at once.
            if (Count > DataCapacity)
            {
                internalList.RemoveRange(0, Count - DataCapacity);
            }
        }

        /// <summary>
        /// Remove an item at a given position
        /// </summary>
        /// <param name="index"></param>
        public void RemoveAt(int index)
        {
            internalList.RemoveAt(index);
        }

        /// <summary>
        /// Get a given item
        /// </summary>
        /// <param name="index">Index to get</param>
        /// <returns></returns>
        public T this[int index]
        {
            get
            {
                return internalList[index];
            }
            set
            {
                // The setter replaces in place, so Count does not change and no trimming is
                // needed.
                internalList[index] = value;
            }
        }

        #endregion

        #region IEnumerable<T> メンバ

        /// <summary>
        /// Get enumerator for the collection
        /// </summary>
        /// <returns>Enumerator</returns>
        public IEnumerator<T> GetEnumerator()
        {
            return internalList.GetEnumerator();
        }

        #endregion

        #region IEnumerable メンバ

        /// <summary>
        /// Get enumerator for the collection
        /// </summary>
        /// <returns>Enumerator</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Delegates to the generic enumerator, so both enumerations see the same order.
            return this.GetEnumerator();
        }

        #endregion
    }

    /// <summary>
    /// Data series that contains data points
    /// </summary>
    public class DataSeries : System.Windows.Freezable
    {
        ///<summary>
        /// Data point capacity
        /// If the number of points exceeds the data capacity, first some points will be removed
        ///</summary>
        public static readonly System.Windows.DependencyProperty CapacityProperty =
            System.Windows.DependencyProperty.Register(
            "Capacity", typeof(int), typeof(DataSeries),
            new System.Windows.PropertyMetadata(int.MaxValue));
        /// <summary>
        /// Get or set the number of data points
        /// If the number of points exceeds the data capacity, first some points will be removed
        /// </summary>
        public int Capacity
        {
            // Defaults to int.MaxValue; this value is not pushed into Points here, so trimming
            // depends on whoever builds the collection.
            get { return (int)GetValue(CapacityProperty); }
            set { SetValue(CapacityProperty, value); }
        }

        /// <summary>
        /// Data series label
        /// </summary>
        public static readonly System.Windows.DependencyProperty LabelProperty =
            System.Windows.DependencyProperty.Register(
            "Label", typeof(string), typeof(DataSeries),
            new System.Windows.PropertyMetadata(string.Empty));
        /// <summary>
        /// Get or set the label of data series
        /// </summary>
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// Data series color
        /// </summary>
        public static readonly System.Windows.DependencyProperty ColorProperty
            = System.Windows.DependencyProperty.Register(
            "Color", typeof(System.Windows.Media.Color), typeof(DataSeries),
            new System.Windows.PropertyMetadata(System.Windows.Media.Colors.DarkGray));
        /// <summary>
        /// Get or set color of the data series. It is also used as tooltip color
        /// </summary>
        public System.Windows.Media.Color Color
        {
            get { return (System.Windows.Media.Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// Line thinkness
        /// </summary>
        public static readonly System.Windows.DependencyProperty ThinknessProperty =
            System.Windows.DependencyProperty.Register(
            "Thinkness", typeof(double), typeof(DataSeries),
            new System.Windows.PropertyMetadata(0.5));
        /// <summary>
        /// Get or set line thinkness
        /// </summary>
        public double Thinkness
        {
            get { return (double)GetValue(ThinknessProperty); }
            set { SetValue(ThinknessProperty, value); }
        }

        /// <summary>
        /// Fill
        /// </summary>
        public static readonly System.Windows.DependencyProperty FillProperty =
            System.Windows.DependencyProperty.Register(
            "Fill", typeof(System.Windows.Media.Brush), typeof(DataSeries),
            new System.Windows.PropertyMetadata(System.Windows.Media.Brushes.Transparent));
        /// <summary>
        /// Get or set fill
        /// </summary>
        public System.Windows.Media.Brush Fill
        {
            get { return (System.Windows.Media.Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        /// <summary>
        /// Chart type
        /// </summary>
        public static readonly System.Windows.DependencyProperty ChartTypeProperty =
           System.Windows.DependencyProperty.Register(
           "ChartType", typeof(ChartType), typeof(DataSeries),
           new System.Windows.PropertyMetadata(ChartType.Line));
        /// <summary>
        /// Get or set chart type
        /// </summary>
        public ChartType ChartType
        {
            get { return (ChartType)GetValue(ChartTypeProperty); }
            set { SetValue(ChartTypeProperty, value); }
        }

        /// <summary>
        /// Visible
        /// </summary>
        public static readonly System.Windows.DependencyProperty VisibleProperty =
            System.Windows.DependencyProperty.Register(
            "Visible", typeof(bool), typeof(DataSeries),
            new System.Windows.PropertyMetadata(true));
        /// <summary>
        /// Get or set whether data series is visible or not
        /// </summary>
        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        /// <summary>
        /// Points
        /// </summary>
        public static readonly System.Windows.DependencyProperty PointsProperty =
            System.Windows.DependencyProperty.Register(
            "Points", typeof(System.Collections.Generic.IList<IDataPoint>), typeof(DataSeries),
            new System.Windows.FrameworkPropertyMetadata(null,
                System.Windows.FrameworkPropertyMetadataOptions.Inherits));
        /// <summary>
        /// list of points
        /// </summary>
        public System.Collections.Generic.IList<IDataPoint> Points
        {
            get { return (System.Collections.Generic.IList<IDataPoint>)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        private System.Windows.Media.Pen pen;
        /// <summary>
        /// Line pen
        /// </summary>
        public System.Windows.Media.Pen Pen
        {
            get
            {
                // The pen is built once from Brush and Thinkness; later changes to Thinkness do
                // not reach an existing pen.
                if (pen == null)
                {
                    pen = new System.Windows.Media.Pen(Brush, Thinkness);
                }
                return pen;
            }
            private set { pen = value; }
        }

        private System.Windows.Media.Brush brush;
        public System.Windows.Media.Brush Brush
        {
            get
            {
                // Built once from Color; later changes to Color do not update an existing brush
                // unless Brush is set again.
                if (brush == null)
                {
                    brush = new System.Windows.Media.SolidColorBrush(Color);
                }
                return brush;
            }
            set { brush = value; }
        }


        /// <summary>
        /// Interface to regulate composite objects.
        /// This object should be the chart object which this data series belongs.
        /// </summary>
        public System.Windows.DependencyObject Owner { get; set; }

        /// <summary>
        /// Interface to owner chart object
        /// </summary>
        internal Chart Chart
        {
            get
            {
                // Null when the owner is not a Chart, which makes XAxis and YAxis null as well.
                return Owner as Chart;
            }
        }

        /// <summary>
        /// Interface for Algorithm
        /// </summary>
        public Axis XAxis { get { return this.Chart?.XAxis; } }

        /// <summary>
        /// Interface for Algorithm
        /// </summary>
        public Axis YAxis { get { return this.Chart?.GetAssociatedYAxis(this); } }

        public IDataFormat Format { get; set; }

        public string FormatParameter { get; set; }

        /// <summary>
        /// Order of precedence: Format object, then a composite format string, then the Y axis
        /// text; a format string expects a placeholder such as "{0:F2}".
        /// </summary>
        private string FormattedValue(IDataFormat format, string formatParameter, Axis yAxis, double value)
        {
            try
            {
                if (format != null)
                {
                    return format.Format(formatParameter, value);
                }

                if (!string.IsNullOrEmpty(formatParameter))
                {
                    return string.Format(formatParameter, value);
                }
                // Returns null when there is no Y axis, unlike the empty string returned after an
                // exception.
                return yAxis?.ToText(value);
            }
            catch (Exception ex)
            {
                // Formatting errors are traced and become an empty string so a tooltip row never
                // throws.
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }
            return string.Empty;
        }

        public string FormattedValue(double value)
        {
            return FormattedValue(this.Format, this.FormatParameter, this.YAxis, value);
        }

        public string FormattedValue(IDataPoint point)
        {
            var yaxis = this.YAxis;

            // Null rather than empty when the series has no owning chart or axis.
            if (yaxis == null)
            {
                return null;
            }

            return FormattedValue(this.Format, this.FormatParameter, yaxis, yaxis.ToDouble(point));
        }

        internal System.Collections.Generic.IList<System.Windows.Point> GetPixelPoints()
        {
            List<System.Windows.Point> result = new List<System.Windows.Point>();

            var yAxis = this.YAxis;

            if (this.XAxis == null || yAxis == null || Points == null) { return result; }
            // An axis with an unset NaN range cannot map values to pixels, so an empty list is
            // returned.
            if (double.IsNaN(this.XAxis.Maximum) || double.IsNaN(this.XAxis.Minimum)
                || double.IsNaN(yAxis.Maximum) || double.IsNaN(yAxis.Minimum)
                || Points.Count == 0)
            { return result; }

            double? x = 0, y = 0;
            foreach (IDataPoint pt in Points)
            {
                x = this.XAxis.ToPixel(pt);
                y = yAxis.ToPixel(pt);

                // Points the axis cannot place are skipped, so the result may hold fewer entries
                // than Points.
                if (x != null && y != null)
                {
                    result.Add(new System.Windows.Point(x.Value, y.Value));
                }
            }

            return result;
        }

        protected override System.Windows.Freezable CreateInstanceCore()
        {
            return new DataSeries();
        }
    }
}
