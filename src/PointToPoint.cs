/*
 * Interpolates a calibration along straight segments joining the per-level points that Spline
 * collects in X and Y, both from amount to response ratio and back. Each lookup picks a segment by
 * scanning for the first stored point at or above the input. Inputs beyond the ends are
 * extrapolated along the first or last segment.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Interfaces;
using ThermoFisher.CommonCore.Regression.Properties;

namespace ThermoFisher.CommonCore.Regression
{
    [Serializable]
    [DataContract]
    public class PointToPoint : Spline, IRegression, ICloneable
    {
        public PointToPoint() { }

        internal PointToPoint(ReadOnlyCollection<ILevelReplicates> calibrationLevels, Origin origin) : base(calibrationLevels, origin) { }

        public override double PredictedResponseRatio(double amount)
        {
            var i = 0;
            if (Count > 1)
            {
                // The scan stops at Count - 1, so i always ends in 1..Count-1 and names a valid
                // segment; e.g. X = {1, 2, 4}, Y = {10, 20, 40} and amount 3 give i = 2 and a
                // ratio of 20 + 20 * 1 / 2 = 30.
                for (i = 1; i < Count - 1; i++)
                {
                    if (X[i] >= amount)
                    {
                        break;
                    }
                }
            }
            else
            {
                Ok = false;
                return 0.0;
            }
            var i1 = i - 1;
            var x1 = X[i1];
            var y1 = Y[i1];
            var x2 = X[i];
            var y2 = Y[i];
            var run = x2 - x1;
            var responseRatio = 0.0;
            // A segment with a near-zero run yields 0.0 instead of dividing by it.
            if (Math.Abs(run) > Smidge)
            {
                responseRatio = y1 + (y2 - y1) * (amount - x1) / run;
            }
            return responseRatio;
        }


        public double PredictedAmount(double responseRatio)
        {
            var i = 0;
            if (Count > 1)
            {
                // Same segment search as PredictedResponseRatio, but over Y; a near-zero rise
                // yields 0.0.
                for (i = 1; i < Count - 1; i++)
                {
                    if (Y[i] >= responseRatio)
                    {
                        break;
                    }
                }
            }
            else
            {
                Ok = false;
                return 0.0;
            }
            var i1 = i - 1;
            var x1 = X[i1];
            var y1 = Y[i1];
            var x2 = X[i];
            var y2 = Y[i];
            var rise = y2 - y1;
            var amount = 0.0;
            if (Math.Abs(rise) > Smidge)
            {
                amount = x1 + (x2 - x1) * (responseRatio - y1) / rise;
            }
            return amount;
        }


        public double RSquared
        {
            // No goodness of fit is computed for this curve, so -1 is reported.
            get { return -1; }
        }

        public string Equation
        {
            get
            {
                return Resources.PointToPointEquationMessage;
            }
        }

        public virtual object Clone()
        {
            // MemberwiseClone gives a shallow copy, which is then passed to the inherited CopyTo.
            PointToPoint that = (PointToPoint)MemberwiseClone();
            CopyTo(that);
            return that;

        }
    }
}
