/*
 * Tests chart logic that needs no WPF: the capped point collection, the linear axis mapping, date
 * formatting chosen by step, and the date value of a point.
 */
using System;
using Horizon.Controls.Chart;
using Horizon.Controls.Chart.AxisAlgorithms;
using Horizon.Controls.Chart.Models.DataFormats;
using Xunit;

namespace Horizon.Tests
{
    /// <summary>
    /// The chart's logic that loads without WPF. Axis and its kin need PresentationCore, and Mono aborts
    /// when it compiles a call into DataSourceExtension, whose nearest-point search takes an Axis.
    /// </summary>
    public class ChartTests
    {
        [Fact]
        public void DataPointCollectionDropsTheOldestPointsPastItsCapacity()
        {
            Assert.Equal(new[] { 1 }, new DataPointCollection<int> { 1 });

            var points = new DataPointCollection<int> { DataCapacity = 3 };
            points.Add(1);
            points.Add(2);
            points.Add(3);
            points.Add(4);
            Assert.Equal(new[] { 2, 3, 4 }, points);

            // Insert adds the point and then drops from the front. Inserting 9 at index 1 into
            // [2,3,4] gives [2,9,3,4], which trims to [9,3,4]. An 8 inserted at index 0 is itself
            // the oldest point, so it is dropped at once.
            points.Insert(1, 9);
            Assert.Equal(new[] { 9, 3, 4 }, points);

            points.Insert(0, 8);
            Assert.Equal(new[] { 9, 3, 4 }, points);

            // After a lower capacity, the next Add leaves only the newest points that fit; a
            // capacity of 0 keeps nothing.
            points.DataCapacity = 1;
            points.Add(5);
            Assert.Equal(new[] { 5 }, points);

            points.DataCapacity = 0;
            points.Add(6);
            Assert.Empty(points);
        }

        [Fact]
        public void LinearAlgorithmMapsToAFractionAndNotAZeroRange()
        {
            var linear = new LinearAlgorithm();

            // The mapping is not clamped: 15 in 0..10 maps to 1.5. A zero-width range has no
            // fraction and gives null.
            Assert.Equal(1.5, linear.Calculate(15, 0, 10));
            Assert.Null(linear.Calculate(5, 3, 3));
        }

        [Fact]
        public void DateTimeFormatPicksThePatternFromTheSpan()
        {
            var format = new DateTimeFormat();
            var time = new DateTime(2024, 3, 5, 14, 7, 9).ToOADate();

            // refValue is the major step in days. A step of 30 seconds (30/86400) picks minutes
            // and seconds, while 0.01 day (14.4 minutes) adds hours. An explicit pattern overrides
            // both, and double.MaxValue, which is not a valid OLE date, reads as N/A.
            Assert.Equal("07:09", format.Format(null, time, 30.0 / 86400));
            Assert.Equal("14:07:09", format.Format(null, time, 0.01));
            Assert.Equal("2024-03-05", format.Format("yyyy-MM-dd", time, 0.01));
            Assert.Equal("N/A", format.Format(null, double.MaxValue, 0.01));
        }

        [Fact]
        public void DataPointsGiveDatesAsOleDays()
        {
            IDataPoint point = new DataPoint<DateTime, float>(new DateTime(1899, 12, 31), 2.5f);

            // The date is the day after OLE Automation day zero, so its XValue is 1.0.
            Assert.Equal(1.0, point.XValue);
            Assert.Equal(2.5, point.YValue);
        }
    }
}
