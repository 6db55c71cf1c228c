/*
 * Compares doubles with a tolerance that grows with their size, and builds strict and loose
 * ordering tests on AreClose.
 */
using System;

namespace Brarozo.Shell.Infrastructure.Utilities
{
    /// <summary>
    /// Compares doubles allowing for rounding: values within a relative 1e-10 (absolute near 0)
    /// count as equal.
    /// </summary>
    public static class DoubleUtils
    {
        private const double Epsilon = 1e-10;

        public static bool AreClose(double value1, double value2)
        {
            // Exact equality first, which also covers equal infinities whose difference would be
            // NaN.
            if (value1 == value2) return true;
            // E.g. 1.0 against 1.0000000001: tolerance is about 1.2e-9, above the 1e-10 gap, so
            // they count as close; the added 10 keeps the tolerance at 1e-9 or more near zero.
            double tolerance = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * Epsilon;
            double delta = value1 - value2;
            return -tolerance < delta && tolerance > delta;
        }

        public static bool LessThan(double value1, double value2)
        {
            return value1 < value2 && !AreClose(value1, value2);
        }

        public static bool GreaterThan(double value1, double value2)
        {
            return value1 > value2 && !AreClose(value1, value2);
        }

        public static bool LessThanOrClose(double value1, double value2)
        {
            return value1 < value2 || AreClose(value1, value2);
        }

        public static bool GreaterThanOrClose(double value1, double value2)
        {
            return value1 > value2 || AreClose(value1, value2);
        }
    }
}
