/*
 * Fits linear or quadratic least-squares calibration curves to the included replicates of a set of
 * calibration levels. The constructor reads every included replicate into X and Y, after a (0, 0)
 * point for Origin.Zero, checks the point count against the curve type and gives each point weight
 * 1. A derived class may then change Weights before calling Fit. Fit builds weighted sums, inverts
 * the normal matrix X'X in closed form into InvertedXPrimeX, multiplies it by XPrimeY to get A0,
 * A1 and A2, and sets RSquared. FindXGivenY solves the fitted polynomial back for an amount;
 * failures either clear Ok or raise AnalysisException.
 */
using System;
using System.Collections.ObjectModel;
using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Regression.Properties;

namespace ThermoFisher.CommonCore.Regression
{
    [Serializable]
    public abstract class Regression : CalibrationCurve
    {
        /// <summary>
        /// Shared 3 by 3 workspace: the Invert methods write into it and MatrixMultiply reads from
        /// it, with smaller fits using only its leading block.
        /// </summary>
        private double[][] _invertedXPrimeX = new double[][] { new double[3], new double[3], new double[3] };
        /// <summary>
        /// Right-hand side of the normal equations, filled by FillXPrimeY and reused by Fit for the
        /// residual sum.
        /// </summary>
        private double[] _xPrimeY = new double[3];
        /// <summary>
        /// Per-point weights, sized to Count by the constructor and null until then.
        /// </summary>
        private double[] _w;

        public double RSquared { get; set; }

        public double[][] InvertedXPrimeX { get { return _invertedXPrimeX; } }

        public double[] XPrimeY { get { return _xPrimeY; } }

        public double[] Weights { get { return _w; } }

        public double A0 { get; set; }

        public double A1 { get; set; }

        public double A2 { get; set; }

        protected Regression(ReadOnlyCollection<ILevelReplicates> calibrationLevels, RegressionMethod curve, Origin origin)
            : base(calibrationLevels)
        {
            if (!Ok) return;
            Count = 0;
            // Origin.Zero pins the curve through (0, 0) by adding it as a real data point ahead of
            // the replicates.
            if (origin == Origin.Zero)
            {
                X[0] = Y[0] = 0.0;
                Count++;
            }
            double baseAmount;
            double amount;
            double responseRatio;
            // Cursor for CalGetIncluded; both indices advance across calls.
            int levelIndex = 0;
            var replicateIndex = 0;
            while (CalGetIncluded(calibrationLevels, ref levelIndex, ref replicateIndex, out baseAmount,
                out amount, out responseRatio))
            {
                X[Count] = amount;
                Y[Count] = responseRatio;
                Count++;
            }
            // If insufficient data points to construct curve, we're not ok
            var minCount = 0;
            // Count here includes the (0, 0) point added for Origin.Zero.
            switch (curve)
            {
                case RegressionMethod.Linear:
                case RegressionMethod.LinearLogLog:
                case RegressionMethod.LogLogLinear:
                    minCount = 2;
                    break;
                case RegressionMethod.Quadratic:
                case RegressionMethod.ConstrainedCurve:
                case RegressionMethod.LogLogQuadratic:
                    minCount = 3;
                    break;
                case RegressionMethod.Cubic:
                    minCount = 4;
                    break;
            }
            // AmountOffsetZero fits no intercept, so one fewer coefficient needs one fewer point;
            // a quadratic then needs 2 points, for example.
            if (origin == Origin.AmountOffsetZero)
            {
                minCount -= 1;
            }
            if (Count < minCount)
            {
                Ok = false;
                return;
            }
            // With unit weights the sums in Fit reduce to plain least squares.
            Array.Resize(ref _w, Count);
            for (var i = 0; i < Count; i++)
            {
                _w[i] = 1;
            }
            InvertedXPrimeX.Initialize();
        }

        /// <summary>
        /// Note that *not* calling the default ctor is by *design*, no weights
        /// are specified in that case so we have to punt elsewhere.
        /// </summary>
        protected Regression() { }

        /// <summary>
        /// Returns the next replicate not flagged ExcludeFromCalibration, or false once all levels
        /// are used up; the outs are zero on false.
        /// </summary>
        internal static bool CalGetIncluded(ReadOnlyCollection<ILevelReplicates> calibrationLevels,
            ref int levelIndex, ref int replicateIndex, out double baseAmount, out double amount,
            out double responseRatio)
        {
            bool isExcluded;
            do
            {
                if (!CalGet(calibrationLevels, ref levelIndex, ref replicateIndex, out baseAmount, out amount,
                    out responseRatio, out isExcluded))
                {
                    return false;
                }
            } while (isExcluded);
            return true;
        }

        /// <summary>
        /// Walks the levels and their replicates in order. replicateIndex is left pointing past the
        /// replicate returned. When it reaches a level's Replicates it resets to 0 and the next
        /// level is tried, so levels with no replicates are skipped. Example: levels holding 2 and
        /// 1 replicates yield (0,0), (0,1), (1,0), then false.
        /// </summary>
        internal static bool CalGet(ReadOnlyCollection<ILevelReplicates> calibrationLevels,
            ref int levelIndex, ref int replicateIndex, out double baseAmount, out double amount,
            out double responseRatio, out bool isExcluded)
        {
            IReplicate replicate;
            for (; ; )
            {
                if (levelIndex < calibrationLevels.Count &&
                    replicateIndex < calibrationLevels[levelIndex].Replicates)
                {
                    replicate = calibrationLevels[levelIndex][replicateIndex];
                    replicateIndex++;
                    break;
                }
                replicateIndex = 0;
                if (++levelIndex >= calibrationLevels.Count)
                {
                    baseAmount = 0.0;
                    amount = 0.0;
                    responseRatio = 0.0;
                    isExcluded = false;
                    return false;
                }
            }
            baseAmount = calibrationLevels[levelIndex].BaseAmount;
            amount = replicate.Amount;
            responseRatio = replicate.Response;
            isExcluded = replicate.ExcludeFromCalibration;
            return true;
        }

        /// <summary>
        /// Inverts [[a, b], [c, d]] as [[d, -b], [-c, a]] / det. A near-singular matrix, such as
        /// every point at the same amount, throws AnalysisException. Example: amounts 1 and 3 with
        /// unit weights give a = 2, b = c = 4, d = 10, det = 4.
        /// </summary>
        private void Invert2By2XPrimeX(double a, double b, double c, double d)
        {
            var det = a * d - b * c;
            if (Math.Abs(det) < Smidge)
            {
                throw new AnalysisException(Resources.CannotCreateCurveExceptionMessage);
            }
            _invertedXPrimeX[0][0] = d / det;
            _invertedXPrimeX[0][1] = -b / det;
            _invertedXPrimeX[1][0] = -c / det;
            _invertedXPrimeX[1][1] = a / det;
        }

        /// <summary>
        /// Inverse via the adjugate divided by the determinant, which is expanded along the first
        /// row; a near-singular matrix throws as in the 2 by 2 case.
        /// </summary>
        private void Invert3By3XPrimeX(double a, double b, double c, double d, double e, double f, double g, double h, double k)
        {
            var det = a * (e * k - f * h) - b * (d * k - f * g) + c * (d * h - e * g);
            if (Math.Abs(det) < Smidge)
            {
                throw new AnalysisException(Resources.CannotCreateCurveExceptionMessage);
            }
            _invertedXPrimeX[0][0] = (e * k - f * h) / det;
            _invertedXPrimeX[0][1] = -(b * k - c * h) / det;
            _invertedXPrimeX[0][2] = (b * f - c * e) / det;
            _invertedXPrimeX[1][0] = -(d * k - f * g) / det;
            _invertedXPrimeX[1][1] = (a * k - c * g) / det;
            _invertedXPrimeX[1][2] = -(a * f - c * d) / det;
            _invertedXPrimeX[2][0] = (d * h - e * g) / det;
            _invertedXPrimeX[2][1] = -(a * h - b * g) / det;
            _invertedXPrimeX[2][2] = (a * e - b * d) / det;
        }

        private void FillXPrimeY(double a, double b, double c)
        {
            _xPrimeY[0] = a;
            _xPrimeY[1] = b;
            _xPrimeY[2] = c;
        }

        /// <summary>
        /// Adds m times v into b using only the leading b.Length rows and columns, so b must start
        /// at zero, as the freshly allocated coefficient arrays do.
        /// </summary>
        private static void MatrixMultiply(double[][] m, double[] v, double[] b)
        {
            for (var i = 0; i < b.Length; i++)
            {
                var mi = m[i];
                for (var j = 0; j < b.Length; j++)
                {
                    b[i] += mi[j] * v[j];
                }
            }
        }

        internal void Fit(RegressionMethod curve, Origin origin)
        {
            var sumX = 0.0;
            var sumX2 = 0.0;
            var sumX3 = 0.0;
            var sumX4 = 0.0;
            var sumY = 0.0;
            var sumXY = 0.0;
            var sumX2Y = 0.0;
            var sumY2 = 0.0;
            double[] coefficients;
            // Sum the most common terms in the XPrimeY and XPrimeX matrices
            for (var i = 0; i < Count; i++)
            {
                var x = X[i];
                var y = Y[i];
                var wy = _w[i] * y;
                sumY += wy;
                sumY2 += wy * y;
                var wx = _w[i] * x;
                sumX += wx;
                sumXY += wx * y;
                wx *= x;
                sumX2 += wx;
                sumX2Y += wx * y;
                wx *= x;
                sumX3 += wx;
                wx *= x;
                sumX4 += wx;
            }

            coefficients = null;
            A1 = A2 = A0 = 0.0;
            switch (curve)
            {
                case RegressionMethod.Linear:
                case RegressionMethod.LinearLogLog:
                case RegressionMethod.LogLogLinear:
                    switch (origin)
                    {
                        default:
                        case Origin.Nonzero:
                            // Count stands in for the sum of weights in the top-left entry; this
                            // matches weights of 1 and weights rescaled by NormalizeWeights to sum
                            // to Count.
                            Invert2By2XPrimeX(Count, sumX, sumX, sumX2);
                            FillXPrimeY(sumY, sumXY, 0.0);
                            coefficients = new double[2];
                            MatrixMultiply(_invertedXPrimeX, _xPrimeY, coefficients);
                            A0 = coefficients[0];
                            A1 = coefficients[1];
                            break;
                        // Without an intercept the model is y = A1*x, so A1 = Σwxy / Σwx².
                        case Origin.AmountOffsetZero:
                            // XPrimeX now a 1 by 1
                            if (Math.Abs(sumX2) > Smidge)
                            {
                                _invertedXPrimeX[0][0] = 1.0 / sumX2;
                            }
                            else
                            {
                                Ok = false;
                            }
                            FillXPrimeY(sumXY, 0.0, 0.0);
                            coefficients = new double[1];
                            MatrixMultiply(_invertedXPrimeX, _xPrimeY, coefficients);
                            A1 = coefficients[0];
                            break;
                    }
                    break;
                case RegressionMethod.Quadratic:
                case RegressionMethod.ConstrainedCurve:
                case RegressionMethod.LogLogQuadratic:
                    switch (origin)
                    {
                        default:
                        case Origin.Nonzero:
                            // Normal matrix for y = A0 + A1*x + A2*x², with rows (n, Σx, Σx²),
                            // (Σx, Σx², Σx³) and (Σx², Σx³, Σx⁴).
                            Invert3By3XPrimeX(Count, sumX, sumX2, sumX, sumX2, sumX3, sumX2, sumX3, sumX4);
                            FillXPrimeY(sumY, sumXY, sumX2Y);
                            coefficients = new double[3];
                            MatrixMultiply(_invertedXPrimeX, _xPrimeY, coefficients);
                            A0 = coefficients[0];
                            A1 = coefficients[1];
                            A2 = coefficients[2];
                            break;
                        case Origin.AmountOffsetZero:
                            // XPrimeX now a 2 by 2 
                            Invert2By2XPrimeX(sumX2, sumX3, sumX3, sumX4);
                            FillXPrimeY(sumXY, sumX2Y, 0.0);
                            coefficients = new double[2];
                            MatrixMultiply(_invertedXPrimeX, _xPrimeY, coefficients);
                            A1 = coefficients[0];
                            A2 = coefficients[1];
                            break;
                    }
                    break;
            }
            if (Count > 0)
            {
                var meanY = sumY / Count;
                // Total sum of squares about the mean sumY / Count.
                var sSum = sumY2 - Count * meanY * meanY;

                // Starting from Σwy² and subtracting each coefficient times its XPrimeY term
                // leaves the residual sum of squares of the least-squares solution.
                var eSum = sumY2;

                if (coefficients != null)
                {
                    for (var i = 0; i < coefficients.Length; i++)
                    {
                        eSum -= coefficients[i] * XPrimeY[i];
                    }
                    // Rounding can leave a tiny or negative residual, so it is clamped to zero.
                    if (eSum < 1e-10)
                    {
                        eSum = 0.0;
                    }
                }

                // When all responses are equal, a perfect fit reports 1. A leftover residual
                // throws, except for a single point fitted by a line with no intercept.
                if (Math.Abs(sSum) < Smidge)
                {
                    if (coefficients != null && Math.Abs(eSum) > Smidge)
                    {
                        if (coefficients.Length > 1 || Count > 1 || origin != Origin.AmountOffsetZero)
                        {
                            throw new AnalysisException(Resources.CannotCreateCurveExceptionMessage);
                        }
                    }
                    RSquared = 1.0;
                    return;
                }
                // Example: sSum 10 and eSum 0.5 give RSquared 0.95.
                RSquared = 1.0 - (eSum / sSum);
                return;
            }
            Ok = false;
        }

        /// <summary>
        /// Solves A2*x² + A1*x + A0 = y. With A2 near zero the equation is linear, and a near-zero
        /// A1 then clears Ok. Otherwise the method picks whichever of the two roots lies nearer the
        /// range 0..maximumReasonable, taking the smaller root on a tie. Example: A0 = 0, A1 = 1,
        /// A2 = 1, y = 2 give roots -2 and 1; with maximumReasonable 10 their distances are 2 and
        /// 0, so 1 is returned.
        /// </summary>
        internal double FindXGivenY(double y, double maximumReasonable)
        {
            if (Math.Abs(A2) < Smidge)
            {
                if (Math.Abs(A1) < Smidge)
                {
                    Ok = false;
                    return 0.0;
                }
                return (y - A0) / A1;
            }
            // Now solve the quadratic
            var radicand = A1 * A1 - 4 * A2 * (A0 - y);
            // With no real root, Failure clears Ok and returns 0.
            if (radicand < 0)
            {
                return Failure();
            }
            // now check for closest in distance from maximumReasonable
            var s = Math.Sqrt(radicand);
            var root1 = (-A1 - s) / (2 * A2);
            var root2 = (-A1 + s) / (2 * A2);
            double distanceFromReasonable1;
            if (root1 < 0)
            {
                distanceFromReasonable1 = -root1;
            }
            else if (root1 > maximumReasonable)
            {
                distanceFromReasonable1 = root1 - maximumReasonable;
            }
            else
            {
                distanceFromReasonable1 = 0.0;
            }
            double distanceFromReasonable2;
            if (root2 < 0)
            {
                distanceFromReasonable2 = -root2;
            }
            else if (root2 > maximumReasonable)
            {
                distanceFromReasonable2 = root2 - maximumReasonable;
            }
            else
            {
                distanceFromReasonable2 = 0.0;
            }
            if (distanceFromReasonable1 < distanceFromReasonable2)
            {
                return root1;
            }
            if (distanceFromReasonable1 > distanceFromReasonable2)
            {
                return root2;
            }
            return root1 < root2 ? root1 : root2;
        }

        /// <summary>
        /// Shared failure path: marks the curve not Ok and returns 0.0 as the result.
        /// </summary>
        protected double Failure()
        {
            Ok = false;
            return 0.0;
        }

        /// <summary>
        /// Copies the fitted state into another instance after the base copy. Weights are cloned
        /// only when present, because they stay null for a regression whose constructor stopped
        /// early or that used the parameterless one.
        /// </summary>
        internal void CopyTo(Regression that)
        {
            base.CopyTo(that);
            that.A0 = A0;
            that.A1 = A1;
            that.A2 = A2;
            // Each row is copied too, so a refit of one copy leaves the other's matrix alone.
            that._invertedXPrimeX = Array.ConvertAll(_invertedXPrimeX, row => (double[])row.Clone());
            that.RSquared = RSquared;
            if (_w != null)
            {
                that._w = (double[])_w.Clone();
            }
            that._xPrimeY = (double[])_xPrimeY.Clone();
        }
    }
}
