/*
 * A point with an X of any type and a value-type Y. It exposes the raw values as objects and
 * numeric values as doubles through IDataPoint.
 */
using System; 

namespace Horizon.Controls.Chart
{
    public sealed class DataPoint<TX, TY> : IDataPoint where TY : struct, IConvertible, IComparable
    {
        private TX x;
        private TY y;

        public DataPoint()
        {
        }

        public DataPoint(TX x, TY y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", this.X, this.Y);
        }

        public object X { get { return this.x; } }
        public object Y { get { return this.y; } }

        double IDataPoint.XValue
        {
            get
            {
                if (this.x is DateTime)
                {
                    return Convert.ToDateTime(this.x).ToOADate();
                }
                return Convert.ToDouble(this.x);
            }
        }

        double IDataPoint.YValue
        {
            get
            {
                if (this.y is DateTime)
                {
                    return Convert.ToDateTime(this.y).ToOADate();
                }
                return Convert.ToDouble(this.y);
            }
        }
    }
}
