/*
 * Fits a natural cubic spline through the calibration points in X and Y, keeping one
 * second-derivative value per point in Z with both end values zero. PredictedResponseRatio
 * evaluates the spline between points and extrapolates linearly along the end segments outside
 * them. PredictedAmount inverts it, with the same linear extrapolation outside the Y range and an
 * iterative secant-style search inside. Build errors throw AnalysisException; evaluation failures
 * set Ok to false and return 0.
 */
namespace ThermoFisher.CommonCore.Regression
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    using ThermoFisher.CommonCore.Data;
    using ThermoFisher.CommonCore.Data.Interfaces;

    [Serializable]
    [DataContract]
    public class CubicSpline : Spline, IRegression, ICloneable
    {
        private double[] _z;

        protected CubicSpline()
        {
        }

        [DataMember]
        public int Intervals { get; set; }

        [DataMember]
        public double[] Z
        {
            get
            {
                return this._z;
            }

            set
            {
                this._z = value;
            }
        }

        public CubicSpline(ReadOnlyCollection<ILevelReplicates> calibrationLevels, Origin origin)
            : base(calibrationLevels, origin)
        {
            if (!this.Ok)
            {
                return;
            }

            // Z has one entry per point, and there is one interval between each pair of
            // neighbouring points, so four points give Intervals 3.
            Array.Resize(ref this._z, this.Count);
            this.Intervals = this.Count - 1;

            var h = new double[this.Intervals];
            var u = new double[this.Intervals];
            var t = new double[this.Intervals];
            var v = new double[this.Intervals];

            for (var i = 0; i < this.Intervals; i++)
            {
                h[i] = this.X[i + 1] - this.X[i];
                // Two points with practically the same amount would make the segment slope below
                // divide by zero, so construction stops with an exception.
                if (Math.Abs(h[i]) < Smidge)
                {
                    this.CreateException(Properties.Resources.CalibrationLevelsTooClose);
                }

                u[i] = (this.Y[i + 1] - this.Y[i]) / h[i];
            }

            // These lines set up the tridiagonal system for the interior second derivatives: t
            // holds diagonal terms and v right-hand sides. Index 0 is unused because the first
            // point's value is fixed at zero.
            t[0] = v[0] = 0;
            if (this.Intervals > 1)
            {
                t[1] = 2 * (h[0] + h[1]);
                v[1] = 6 * (u[1] - u[0]);
            }

            // Forward elimination folds each row into the next, so t[i-1] must be nonzero before
            // dividing by it.
            for (var i = 2; i < this.Intervals; i++)
            {
                if (Math.Abs(t[i - 1]) < Smidge)
                {
                    this.CreateException(Properties.Resources.CannotCreateCurveExceptionMessage);
                }

                t[i] = (2 * (h[i] + h[i - 1])) - (h[i - 1] * h[i - 1] / t[i - 1]);
                v[i] = (6 * (u[i] - u[i - 1])) - (h[i - 1] * v[i - 1] / t[i - 1]);
            }

            // Natural end condition: the spline is straight at the last point, as at the first;
            // with two points every Z is 0 and the curve is a straight line.
            this._z[this.Intervals] = 0;
            for (var i = this.Intervals - 1; i >= 1; i--)
            {
                if (Math.Abs(t[i]) < Smidge)
                {
                    this.CreateException(Properties.Resources.CannotCreateCurveExceptionMessage);
                }

                this._z[i] = (v[i] - (h[i] * this._z[i + 1])) / t[i];
            }

            this._z[0] = 0;
        }

        private void CreateException(string message)
        {
            this.Ok = false; // For polymorphic behavior
            throw new AnalysisException(message);
        }

        /// <summary>
        /// Prediction methods return this value, so a failed evaluation yields 0 and leaves Ok
        /// false for the caller to check.
        /// </summary>
        private double Failure()
        {
            this.Ok = false; // For polymorphic behavior
            return 0;
        }

        /// <summary>
        /// Between points the cubic is evaluated in nested form in the offset amount - X[i]. With
        /// both Z values 0 it reduces to linear interpolation, so X 0 and 10 with Y 0 and 20 give
        /// 10 at amount 5.
        /// </summary>
        public override double PredictedResponseRatio(double amount)
        {
            // Outside the calibrated range, extrapolate linearly from the end segments.
            if (amount < this.X[0])
            {
                if (Math.Abs(this.X[1] - this.X[0]) > Smidge)
                {
                    var a = (this.Y[1] - this.Y[0]) / (this.X[1] - this.X[0]);
                    return this.Y[0] - ((this.X[0] - amount) * a);
                }
            }
            else if (amount > this.X[this.Intervals])
            {
                if (Math.Abs(this.X[this.Intervals] - this.X[this.Intervals - 1]) > Smidge)
                {
                    var a = (this.Y[this.Intervals] - this.Y[this.Intervals - 1]) / (this.X[this.Intervals] - this.X[this.Intervals - 1]);
                    return this.Y[this.Intervals] + ((amount - this.X[this.Intervals]) * a);
                }
            }
            else
            {
                // Amounts equal to X[0] or X[Intervals] land here, and the returned index always
                // has a next point.
                var i = this.GetInterval(this.X, amount);

                var d = this.X[i + 1] - this.X[i];
                if (Math.Abs(d) > Smidge)
                {
                    var a = this._z[i] / 2 + ((amount - this.X[i]) * (this._z[i + 1] - this._z[i]) / (6 * d));
                    a = -(d / 6) * (this._z[i + 1] + (2 * this._z[i])) + ((this.Y[i + 1] - this.Y[i]) / d) + (amount - this.X[i]) * a;
                    return this.Y[i] + ((amount - this.X[i]) * a);
                }
            }

            // Reached when an end segment or interval has near-zero width.
            return this.Failure();
        }

        /// <summary>
        /// Expects values in ascending order and search within their range, which callers ensure by
        /// handling outside values first. Starting at the middle, it walks up past smaller values,
        /// steps back, then walks down until values[i] &lt;= search; for values 0, 10, 20, 30 both
        /// 25 and 30 return 2.
        /// </summary>
        private int GetInterval(double[] values, double search)
        {
            var i = this.Count / 2;
            for (; search > values[i]; i++)
            {
            }

            i--;
            for (; search < values[i]; i--)
            {
            }

            return i;
        }

        public double PredictedAmount(double responseRatio)
        {
            int interval;
            double v0;
            double x0;
            double v1;
            double x1;
            double minDev;
            double newAmount;
            double newResponse;
            double devNew;

            // check for values outside the range and handle as linear
            if (responseRatio < this.Y[0])
            {
                // Below the first response, the amount is projected back along the first segment's
                // inverse slope; a flat first segment gives Failure.
                if (Math.Abs(this.Y[1] - this.Y[0]) > Smidge)
                {
                    var inverseSlope = (this.X[1] - this.X[0]) / (this.Y[1] - this.Y[0]);
                    return this.X[0] - ((this.Y[0] - responseRatio) * inverseSlope);
                }

                return this.Failure();
            }

            if (responseRatio > this.Y[this.Intervals])
            {
                if (Math.Abs(this.Y[this.Intervals] - this.Y[this.Intervals - 1]) > Smidge)
                {
                    var inverseSlope = (this.X[this.Intervals] - this.X[this.Intervals - 1]) / (this.Y[this.Intervals] - this.Y[this.Intervals - 1]);
                    return this.X[this.Intervals] + ((responseRatio - this.Y[this.Intervals]) * inverseSlope);
                }

                return this.Failure();
            }

            // find the interval containing the value.
            interval = this.GetInterval(this.Y, responseRatio);

            // use x0, y0
            x0 = this.X[interval];
            v0 = this.Y[interval];
            minDev = Math.Abs(responseRatio - v0);
            // A response matching an interval end within Smidge returns that point's amount
            // directly, with no iteration.
            if (minDev < Smidge)
            {
                return x0;
            }

            // use x1, y1
            x1 = this.X[interval + 1];
            v1 = this.Y[interval + 1];
            var minDev1 = Math.Abs(responseRatio - v1);
            if (minDev1 < Smidge)
            {
                return x1;
            }

            newAmount = 0.0;
            newResponse = 0.0;
            devNew = 0.0;

            // The first pass uses the interval ends as they are. Later passes replace whichever
            // end deviates more from the target with the latest estimate, or bisect toward x0 when
            // both deviate equally.
            bool first = true;
            int iterations = 0;
            do
            {
                if (first)
                {
                    first = false;
                }
                else if (minDev < minDev1)
                {
                    x1 = newAmount;
                    v1 = newResponse;
                    minDev1 = devNew;
                }
                else if (minDev1 < minDev)
                {
                    x0 = newAmount;
                    v0 = newResponse;
                    minDev = devNew;
                }
                else
                {
                    // deviations the same, bisect again
                    x1 = 0.5 * (x0 + x1);
                    v1 = this.PredictedResponseRatio(x1);
                    minDev1 = Math.Abs(responseRatio - v1);
                }

                // Preset so that a break on a collapsed pair returns x0.
                newAmount = x0;

                // if the respective values are equal to extremely small
                if (Math.Abs(x0 - x1) < CalibrationCurve.Smidge1M || Math.Abs(v0 - v1) < CalibrationCurve.Smidge1M)
                {
                    break;
                }

                // Secant step between the current pair: with X 0 and 10, Y 0 and 20 and target 5,
                // the first step gives 2.5, whose response is exactly 5, so the loop ends.
                newAmount = x0 + (responseRatio - v0) * (x1 - x0) / (v1 - v0);
                newResponse = this.PredictedResponseRatio(newAmount);
                devNew = Math.Abs(responseRatio - newResponse);

                // More than 100 steps without getting within Smidge marks the curve failed and
                // returns 0.
                if (++iterations > 100)
                {
                    this.Ok = false;
                    newAmount = 0;
                    break;
                }
            }
            while (devNew > Smidge);

            return newAmount;
        }

        public double RSquared => -1;

        public string Equation => Properties.Resources.CubicSplineEquationMessage;

        /// <summary>
        /// MemberwiseClone alone would share arrays; CopyTo copies X and Y and Z is copied here, so
        /// the clone shares none of them with this instance.
        /// </summary>
        public virtual object Clone()
        {
            var clone = (CubicSpline)this.MemberwiseClone();
            this.CopyTo(clone);
            clone._z = this._z?.Clone() as double[];
            return clone;
        }
    }
}
