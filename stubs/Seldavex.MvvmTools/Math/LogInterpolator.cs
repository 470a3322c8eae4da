// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): called members only.
using System;
using System.Linq;

namespace Seldavex.MvvmTools.Math
{
    /// <summary>Linear interpolation over log(x), e.g. levels over frequency; extrapolates along the end segments.</summary>
    public class LogInterpolator
    {
        private readonly double[] m_logX;
        private readonly double[] m_y;

        public LogInterpolator(int[] x, double[] y)
            : this(x.Select(v => (double)v).ToArray(), y)
        {
        }

        public LogInterpolator(double[] x, double[] y)
        {
            m_logX = x.Select(v => System.Math.Log(v)).ToArray();
            m_y = y.ToArray();
            Array.Sort(m_logX, m_y);
        }

        public double this[double x] => Interpolate(System.Math.Log(x), m_logX.Length, i => m_logX[i], i => m_y[i]);

        /// <summary>Interpolates at x over count() points given in ascending x order.</summary>
        public static double CalculateY(int x, Func<int> count, Func<int, int> xAt, Func<int, double> yAt)
        {
            return Interpolate(System.Math.Log(x), count(), i => System.Math.Log(xAt(i)), yAt);
        }

        private static double Interpolate(double logX, int count, Func<int, double> logXAt, Func<int, double> yAt)
        {
            if (count == 1)
                return yAt(0);
            int i = 1;
            while (i < count - 1 && logXAt(i) < logX)
                i++;
            double x0 = logXAt(i - 1);
            return yAt(i - 1) + (yAt(i) - yAt(i - 1)) * (logX - x0) / (logXAt(i) - x0);
        }
    }
}
