/*
 * Checks each fitting method against data whose curve is known, so every expected value can be
 * worked by hand. The cases cover exact linear, quadratic and power-law data, weighted linear
 * fits, and locally weighted, average response factor, point-to-point and natural cubic spline
 * curves. Plot data is checked too, along with the inputs that leave a curve not Ok or make the
 * factory throw.
 */
namespace ThermoFisher.CommonCore.Regression.Tests
{
    using System.Linq;

    using ThermoFisher.CommonCore.Data;
    using ThermoFisher.CommonCore.Data.Business;
    using ThermoFisher.CommonCore.Data.Interfaces;
    using ThermoFisher.CommonCore.Regression.Properties;
    using Xunit;

    public class CurveTests
    {
        [Theory]
        [InlineData(RegressionMethod.Linear, Origin.Nonzero)]
        [InlineData(RegressionMethod.Linear, Origin.Zero)]
        [InlineData(RegressionMethod.Linear, Origin.AmountOffsetZero)]
        [InlineData(RegressionMethod.Quadratic, Origin.Nonzero)]
        [InlineData(RegressionMethod.Quadratic, Origin.Zero)]
        [InlineData(RegressionMethod.Quadratic, Origin.AmountOffsetZero)]
        public void LeastSquaresFitsExactDataAndSkipsExcludedReplicates(RegressionMethod method, Origin origin)
        {
            // y = 2x, or y = 2x + x^2 for the quadratic, whose other root at y = 15 is -5.
            var quadratic = method == RegressionMethod.Quadratic;
            // Both curves pass through the origin, so forcing it with Origin.Zero or adding a (0,
            // 0) point with AmountOffsetZero keeps the fit exact.
            var levels = Levels.Of(
                new[] { 1.0, quadratic ? 3 : 2 },
                new[] { 2.0, quadratic ? 8 : 4 },
                new[] { 4.0, quadratic ? 24 : 8 },
                new[] { 5.0, quadratic ? 35 : 10 });
            // The excluded replicate at response 100 would pull the fit far off, so an R squared
            // of 1 shows it was left out.
            levels[1].Add(new Replicate { Amount = 2, Response = 100, ExcludeFromCalibration = true });
            var expected = quadratic ? 15 : 6;

            var curve = Calibration.CreateCalibrationCurve(levels, method, origin, Weighting.None);

            Assert.True(curve.Ok);
            Assert.Equal(1, curve.RSquared, 9);
            Assert.Equal(expected, curve.PredictedResponseRatio(3), 9);
            // For the quadratic, PredictedAmount must return the root at 3.
            Assert.Equal(3, curve.PredictedAmount(expected), 9);
        }

        /// <summary>
        /// With no weights the six replicates have mean amount 7/3 and mean response 4.7333. A
        /// cross-deviation sum of 18.3333 over a squared-deviation sum of 9.3333 gives slope
        /// 1.964286, and 4.7333 minus that times 7/3 leaves intercept 0.15.
        /// </summary>
        [Theory]
        [InlineData(Weighting.None, 0.15, 1.964286)]
        [InlineData(Weighting.OneOverX, 0.138462, 1.969231)]
        [InlineData(Weighting.OneOverXSquared, 0.128571, 1.975)]
        [InlineData(Weighting.OneOverY, 0.137163, 1.963103)]
        [InlineData(Weighting.OneOverY2, 0.132812, 1.958749)]
        [InlineData(Weighting.OneOverSigma2, 0.130693, 1.971287)]
        [InlineData(Weighting.OneOverSigma2, 0.126292, 1.973938, Origin.Zero)]
        public void WeightingChangesTheLinearFit(Weighting weighting, double intercept, double slope, Origin origin = Origin.Nonzero)
        {
            // Level variances are 0.02, 0.18 and 0.32 for 1/sigma^2; the (0, 0) point of Origin.Zero keeps weight 1.
            var levels = Levels.Of(new[] { 1.0, 2.0, 2.2 }, new[] { 2.0, 3.8, 4.4 }, new[] { 4.0, 8.4, 7.6 });

            var curve = Calibration.CreateCalibrationCurve(levels, RegressionMethod.Linear, origin, weighting);

            Assert.True(curve.Ok);
            // Intercept and slope are read back through predictions at amounts 0 and 1, since
            // IRegression offers no coefficient members.
            Assert.Equal(intercept, curve.PredictedResponseRatio(0), 6);
            Assert.Equal(slope, curve.PredictedResponseRatio(1) - curve.PredictedResponseRatio(0), 6);
        }

        [Theory]
        [InlineData(RegressionMethod.LogLogLinear)]
        [InlineData(RegressionMethod.LogLogQuadratic)]
        public void LogLogFitsAPowerLaw(RegressionMethod method)
        {
            // y = 3x^2 is the line log y = 0.477 + 2 log x.
            var levels = Levels.Of(new[] { 1.0, 3 }, new[] { 2.0, 12 }, new[] { 5.0, 75 }, new[] { 10.0, 300 }, new[] { 20.0, 1200 });

            var curve = Calibration.CreateCalibrationCurve(levels, method, Origin.Nonzero, Weighting.None);

            Assert.True(curve.Ok);
            Assert.Equal(1, curve.RSquared, 9);
            // 3 times 7 squared is 147, and the inverse is checked only for the log-log linear
            // case.
            Assert.Equal(147, curve.PredictedResponseRatio(7), 6);
            if (method == RegressionMethod.LogLogLinear)
            {
                Assert.Equal(7, curve.PredictedAmount(147), 6);
            }
        }

        [Fact]
        public void LogLogQuadraticEquationShowsTheSquareTerm()
        {
            // log y = log x + 0.5 (log x)^2 at log x = 0, 1, 2, 3.
            var levels = Levels.Of(new[] { 1.0, 1 }, new[] { 10.0, 31.6227766016838 }, new[] { 100.0, 1e4 }, new[] { 1000.0, 31622776.6016838 });

            var curve = Calibration.CreateCalibrationCurve(levels, RegressionMethod.LogLogQuadratic, Origin.Nonzero, Weighting.None);

            // The square-term coefficient is 0.5 for this data, so the equation text ends with it,
            // followed by the log x resource text and ^2.
            Assert.EndsWith("+0.5" + Resources.LogXMessage + "^2", curve.Equation);
        }

        [Fact]
        public void LocallyWeightedFollowsALine()
        {
            var levels = Levels.Of(new[] { 1.0, 3 }, new[] { 2.0, 5 }, new[] { 3.0, 7 }, new[] { 4.0, 9 });

            var curve = Calibration.CreateCalibrationCurve(levels, RegressionMethod.LocallyWeighted, Origin.Nonzero, Weighting.None);

            Assert.True(curve.Ok);
            // The points lie on y = 2x + 1, so halfway between the levels at 2 and 3 the fit gives
            // 6, which inverts back to 2.5.
            Assert.Equal(6, curve.PredictedResponseRatio(2.5), 9);
            Assert.Equal(2.5, curve.PredictedAmount(6), 9);
        }

        [Fact]
        public void AverageResponseFactorIsTheMeanRatio()
        {
            var levels = Levels.Of(new[] { 2.0, 10 }, new[] { 4.0, 24 });

            var curve = Calibration.CreateCalibrationCurve(levels, RegressionMethod.Average, Origin.Nonzero, Weighting.None);

            Assert.True(curve.Ok);
            // The ratios are 10/2 = 5 and 24/4 = 6, so the factor is 5.5 and amount 2 predicts 11.
            Assert.Equal(Resources.AverageResponseFactorEquationMessage + "5.5", curve.Equation);
            Assert.Equal(11, curve.PredictedResponseRatio(2), 9);
            Assert.Equal(2, curve.PredictedAmount(11), 9);
        }

        [Theory]
        [InlineData(Origin.Nonzero, 7.5)]
        [InlineData(Origin.AmountOffsetZero, 5)]
        public void PointToPointInterpolatesLevelMeans(Origin origin, double responseAtHalf)
        {
            // The first level's replicates average to 10; AmountOffsetZero adds a point at (0, 0).
            var levels = Levels.Of(new[] { 1.0, 9, 11 }, new[] { 3.0, 20 });

            var curve = Calibration.CreateCalibrationCurve(levels, RegressionMethod.PointToPoint, origin, Weighting.None);

            Assert.True(curve.Ok);
            // Level means are (1, 10) and (3, 20), giving slope 5. Amount 5 lies past the last
            // level and gives 30 by continuing that segment. Amount 0.5 gives 7.5 by continuing it
            // backward, or 5 on the segment from (0, 0).
            Assert.Equal(15, curve.PredictedResponseRatio(2), 9);
            Assert.Equal(2, curve.PredictedAmount(15), 9);
            Assert.Equal(30, curve.PredictedResponseRatio(5), 9);
            Assert.Equal(responseAtHalf, curve.PredictedResponseRatio(0.5), 9);
        }

        [Fact]
        public void CubicSplineIsNatural()
        {
            // Through (1, 0), (2, 1), (3, 4) the second derivative at 2 is 3, so on [1, 2]
            // y = s/2 + s^3/2 with s = x - 1.
            var levels = Levels.Of(new[] { 1.0, 0 }, new[] { 2.0, 1 }, new[] { 3.0, 4 });

            var curve = Calibration.CreateCalibrationCurve(levels, RegressionMethod.CubicSpline, Origin.Nonzero, Weighting.None);

            Assert.True(curve.Ok);
            Assert.Equal(1, curve.PredictedResponseRatio(2), 9);
            // At s = 0.5 the first piece gives 0.25 + 0.0625 = 0.3125. Past amount 3 the last
            // piece, y = 1 + 2t + 1.5t^2 - 0.5t^3 with t = x - 2, is continued, so amount 4 gives
            // 1 + 4 + 6 - 4 = 7.
            Assert.Equal(0.3125, curve.PredictedResponseRatio(1.5), 9);
            Assert.Equal(1.5, curve.PredictedAmount(0.3125), 9);
            Assert.Equal(7, curve.PredictedResponseRatio(4), 9);
        }

        [Fact]
        public void PlotDataRunsToTheLargestAmountOrTheGivenMaximum()
        {
            var levels = Levels.Of(new[] { 1.0, 2 }, new[] { 2.0, 4 }, new[] { 4.0, 8 });
            var curve = Calibration.CreateCalibrationCurve(levels, RegressionMethod.Linear, Origin.Nonzero, Weighting.None);

            // Without useMaxValue the five points run from 0 to the largest level amount, 4, in
            // steps of 1. With a maximum of 8 the step is 2, and y = 2x gives 16 at the end.
            // Asking for one point returns null.
            var toLargest = curve.PreparePlotData(5, false, 0);
            var toMaximum = curve.PreparePlotData(5, true, 8);

            Assert.Equal(new[] { 0.0, 1, 2, 3, 4 }, toLargest.Select(p => p.Amount));
            Assert.Equal(new[] { 0.0, 2, 4, 6, 8 }, toLargest.Select(p => System.Math.Round(p.Response, 9)));
            Assert.Equal(new[] { 0.0, 2, 4, 6, 8 }, toMaximum.Select(p => p.Amount));
            Assert.Equal(16, toMaximum[4].Response, 9);
            Assert.Null(curve.PreparePlotData(1, false, 0));
        }

        [Theory]
        [InlineData(RegressionMethod.Linear, new[] { 5.0 })]
        [InlineData(RegressionMethod.LocallyWeighted, new[] { 1.0, 2, 3 })]
        [InlineData(RegressionMethod.Average, new[] { 0.0, 1, 2 })]
        [InlineData(RegressionMethod.CubicSpline, new[] { 5.0 })]
        public void TooFewPointsLeaveTheCurveNotOk(RegressionMethod method, double[] amounts)
        {
            // Each level holds one replicate with response twice its amount, so only the level
            // count and the amounts differ between cases. There is one level for linear and
            // spline, three for locally weighted, and a set including amount 0 for average.
            var levels = Levels.Of(amounts.Select(a => new[] { a, 2 * a }).ToArray());

            var curve = Calibration.CreateCalibrationCurve(levels, method, Origin.Nonzero, Weighting.None);

            Assert.False(curve.Ok);
            // A clone of a not-Ok curve must also be not Ok.
            Assert.False(((IRegression)((System.ICloneable)curve).Clone()).Ok);
        }

        [Theory]
        [InlineData(new[] { 2.0 })]
        [InlineData(new[] { 2.0, 2 })]
        public void OneOverSigmaSquaredNeedsTwoDifferingReplicatesPerLevel(double[] firstResponses)
        {
            // The first level has no usable variance: one replicate gives none, and two equal ones
            // give zero, whose reciprocal is infinite.
            var levels = Levels.Of(new[] { 1.0 }.Concat(firstResponses).ToArray(), new[] { 2.0, 3.8, 4.4 }, new[] { 4.0, 8.4, 7.6 });

            var curve = Calibration.CreateCalibrationCurve(levels, RegressionMethod.Linear, Origin.Nonzero, Weighting.OneOverSigma2);

            Assert.False(curve.Ok);
        }

        [Fact]
        public void SplinePointsAtOneAmountThrow()
        {
            // AmountOffsetZero adds (0, 0) beside the level at amount 0.
            var levels = Levels.Of(new[] { 0.0, 1 }, new[] { 1.0, 2 });

            // Here two points share one amount, and the factory throws instead of returning a
            // not-Ok curve.
            var error = Assert.Throws<AnalysisException>(() =>
                Calibration.CreateCalibrationCurve(levels, RegressionMethod.CubicSpline, Origin.AmountOffsetZero, Weighting.None));

            Assert.Equal(Resources.CalibrationLevelsTooClose, error.Message);
        }
    }
}
