/*
 * Computes the percent relative standard deviation, or coefficient of variation, of a set of
 * values.
 */
using System;
using System.Collections.Generic;

namespace ThermoFisher.CommonCore.Regression
{
    public static class Statistics
    {
        public static double PercentRelativeStandardDeviation(ICollection<double> data)
        {
            var n = data.Count;
            double sum = 0;
            double sumOfSquares = 0;
            var s = 0.0;
            var cv = 0.0;
            foreach (var d in data)
            {
                sum += d;
                sumOfSquares += d * d;
            }
            if (n > 1)
            {
                // Sample standard deviation from the running sums, clamped at zero against
                // rounding; fewer than two values leave it at 0.
                s = Math.Sqrt(Math.Max(0.0, (n * sumOfSquares - sum * sum) / (n * (n - 1.0))));
            }
            if (Math.Abs(sum) > 0.001)
            {
                // s * n / sum is s divided by the mean; e.g. {1, 3} gives s ≈ 1.414 and 70.7%. A
                // sum near zero returns 0.
                cv = 100.0 * s * n / sum;
            }
            return cv;
        }
    }
}
