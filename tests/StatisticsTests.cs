/*
 * Checks the running Average, including that a clone keeps its own count. Also checks the percent
 * relative standard deviation for a spread pair, a single value, constant input and a long
 * alternating series.
 */
namespace ThermoFisher.CommonCore.Regression.Tests
{
    using System.Linq;

    using Xunit;

    public class StatisticsTests
    {
        [Fact]
        public void AverageKeepsPlainAndWeightedMeans()
        {
            var average = new Average();
            average.Add(2);
            var copy = (Average)average.Clone();
            average.Add(new[] { 4.0, 6 });

            Assert.Equal(4, average.SimpleAverage, 12);
            Assert.Equal(4.5, average.WeightedAverage, 12);
            Assert.Equal(3, average.PointsAveraged);
            Assert.Equal(1, copy.PointsAveraged);
        }

        [Fact]
        public void PercentRelativeStandardDeviationIsSdOverMean()
        {
            // 2 and 4 have mean 3 and sample deviation √2, and 100 × 1.4142 / 3 = 47.140452.
            Assert.Equal(47.140452, Statistics.PercentRelativeStandardDeviation(new[] { 2.0, 4 }), 6);
            Assert.Equal(0, Statistics.PercentRelativeStandardDeviation(new[] { 3.0 }));
            Assert.Equal(0, Statistics.PercentRelativeStandardDeviation(new[] { 1.3, 1.3, 1.3 }));
            // n * (n - 1) is past int.MaxValue here.
            var alternating = Enumerable.Range(0, 50000).Select(i => i % 2 == 0 ? 2.0 : 4).ToArray();
            // With the n − 1 divisor the deviation is √(50000/49999), so 100 times that over the
            // mean of 3 is 33.333667.
            Assert.Equal(33.333667, Statistics.PercentRelativeStandardDeviation(alternating), 6);
        }
    }
}
