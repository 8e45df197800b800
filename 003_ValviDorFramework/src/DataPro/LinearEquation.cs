using System;

namespace ValviDor.Framework.DataPro
{
    /// <summary>
    /// A straight line y = Slope * x + Intercept, given by two points or by its slope and intercept.
    /// </summary>
    [Serializable]
    public class LinearEquation
    {
        private double _x1, _y1, _x2, _y2;

        public LinearEquation(double x1, double y1, double x2, double y2)
        {
            SetPoints(x1, y1, x2, y2);
        }

        public LinearEquation(double slope, double intercept)
        {
            Slope = slope;
            Intercept = intercept;
            _x1 = _x2 = 0;
            _y1 = _y2 = intercept;
        }

        public double Slope { get; private set; }

        public double Intercept { get; private set; }

        /// <summary>
        /// Defines the line through two points. Two points with the same x give a flat line through
        /// the first point.
        /// </summary>
        public void SetPoints(double x1, double y1, double x2, double y2)
        {
            _x1 = x1;
            _y1 = y1;
            _x2 = x2;
            _y2 = y2;
            Slope = (x2 == x1) ? 0.0 : (y2 - y1) / (x2 - x1);
            Intercept = y1 - Slope * x1;
        }

        public double GetY(double x)
        {
            return Slope * x + Intercept;
        }

        /// <summary>
        /// A flat line gives its first point's x.
        /// </summary>
        public double GetX(double y)
        {
            return (Slope == 0.0) ? _x1 : (y - Intercept) / Slope;
        }

        /// <summary>
        /// True when x lies between the two defining x values, inclusive.
        /// </summary>
        public bool InRange(double x)
        {
            return x >= Math.Min(_x1, _x2) && x <= Math.Max(_x1, _x2);
        }

        /// <summary>
        /// True when y lies between the two defining y values, inclusive.
        /// </summary>
        public bool OutRange(double y)
        {
            return y >= Math.Min(_y1, _y2) && y <= Math.Max(_y1, _y2);
        }

        /// <summary>
        /// Least-squares line through the first n points. Returns true when every point lies on
        /// that line; slope and intercept are left unchanged when the x values do not differ.
        /// </summary>
        public static bool Regression(double[] x, double[] y, int n, ref double slope, ref double intercept)
        {
            if (n < 2)
                return false;
            double mx = 0, my = 0, sxx = 0, sxy = 0;
            for (int i = 0; i < n; i++)
            {
                mx += x[i] / n;
                my += y[i] / n;
            }
            for (int i = 0; i < n; i++)
            {
                sxx += (x[i] - mx) * (x[i] - mx);
                sxy += (x[i] - mx) * (y[i] - my);
            }
            if (sxx == 0.0)
                return false;
            slope = sxy / sxx;
            intercept = my - slope * mx;
            for (int i = 0; i < n; i++)
            {
                if (Math.Abs(y[i] - (slope * x[i] + intercept)) > 1e-6 * Math.Max(1.0, Math.Abs(y[i])))
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// A pair of limits.
    /// </summary>
    [Serializable]
    public class Range<T>
    {
        public Range()
        {
        }

        public Range(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; set; }

        public T Max { get; set; }
    }
}
