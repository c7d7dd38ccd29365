namespace ThermoFisher.CommonCore.Regression
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    using ThermoFisher.CommonCore.Data;
    using ThermoFisher.CommonCore.Data.Business;
    using ThermoFisher.CommonCore.Data.Interfaces;

    /// <summary>
    /// Base for every fit. Holds the points actually used in X and Y, with only the first Count
    /// entries valid.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class CalibrationCurve
    {
        /// <summary>
        /// Threshold below which amounts, slopes and denominators are treated as zero.
        /// </summary>
        internal const double Smidge = 1e-20;

        internal const double Smidge1M = 1e-14; // Used to compare X and Y values to avoid divide by zero

        /// <summary>
        /// Used to store the data points of calibration levels for curve fitting and plotting.
        /// </summary>
        private double[] _x;

        private double[] _y;

        [DataMember]
        public bool Ok { get; set; }

        [DataMember]
        public double MinimumBaseAmount { get; set; }

        [DataMember]
        public double MaximumBaseAmount { get; set; }

        [DataMember]
        public int Count { get; set; }

        public double MaxXValue
        {
            get
            {
                if (this.Count > 0)
                {
                    // Assumes the points are stored in ascending order, so the last valid one is
                    // the maximum. Returns 0 when there are no points.
                    return this._x[this.Count - 1];
                }

                return 0;
            }
        }

        public double MaxYValue
        {
            get
            {
                if (this.Count > 0)
                {
                    return this._y[this.Count - 1];
                }

                return 0;
            }
        }

        [DataMember]
        public double[] X
        {
            get
            {
                return this._x;
            }

            set
            {
                this._x = value;
            }
        }

        [DataMember]
        public double[] Y
        {
            get
            {
                return this._y;
            }

            set
            {
                this._y = value;
            }
        }

        protected CalibrationCurve()
        {
        }

        /// <summary>
        /// Create a new regression object.
        /// </summary>
        /// <param name="calibrationLevels">The calibration levels and replicates to use in the curve fit.</param>
        internal CalibrationCurve(ReadOnlyCollection<ILevelReplicates> calibrationLevels)
        {
            // Ok starts true, and each early return below clears it before the arrays are sized.
            this.Ok = true;

            // Determine which cal levels have replicates
            int numLevels = calibrationLevels.Count;
            if (numLevels <= 0)
            {
                this.Ok = false;
                return;
            }

            // The first and last levels are taken as the minimum and maximum base amounts, so the
            // levels must be sorted by amount.
            var level = calibrationLevels[0];
            this.MinimumBaseAmount = level.BaseAmount;
            level = calibrationLevels[numLevels - 1];
            this.MaximumBaseAmount = level.BaseAmount;

            // The last data point must be positive else there is no curve to fit.
            if (this.MaximumBaseAmount < Smidge)
            {
                this.Ok = false;
                return;
            }

            // Find the total number of replicates we will use for calibration
            CountCalReplicates(calibrationLevels, out int numCalReplicates, out int numExcludedReplicates);
            // Excluded replicates still count toward the array size, so the arrays hold every
            // replicate whether or not it is used.
            if (numCalReplicates + numExcludedReplicates == 0)
            {
                this.Ok = false;
                return;
            }

            // total number of data points we will use for calibration; these will be indices x[1]..x[numCalPoints]
            // plus one for the origin x[0] if one is required, and for PTP an end point.
            Array.Resize(ref this._x, numCalReplicates + numExcludedReplicates + 1);
            Array.Resize(ref this._y, numCalReplicates + numExcludedReplicates + 1);
        }

        internal void CopyTo(CalibrationCurve other)
        {
            other.Count = this.Count;
            other.MaximumBaseAmount = this.MaximumBaseAmount;
            other.MinimumBaseAmount = this.MinimumBaseAmount;
            other.Ok = this.Ok;
            // Deep-copies the arrays so a clone and its source never share point storage.
            other._x = this._x?.Clone() as double[];
            other._y = this._y?.Clone() as double[];
        }

        /// <summary>
        /// Consolidates information on a number of calibration levels.
        /// </summary>
        /// <param name="calibrationLevels">The set of calibration levels to consolidate.</param>
        /// <param name="included">The number of levels and replicates included in calibrations.</param>
        /// <param name="excluded">The number of levels and replicates excluded from calibrations.</param>
        private static void CountCalReplicates(IEnumerable<ILevelReplicates> calibrationLevels, out int included, out int excluded)
        {
            included = excluded = 0;
            foreach (var level in calibrationLevels)
            {
                // Each level adds its own replicate counts onto the running totals.
                level.CountReplicates(ref included, ref excluded);
            }
        }

        /// <summary>
        /// Gets the response ratio for the specified base amount.
        /// </summary>
        /// <param name="amount">The base amount to convert to a response ratio.</param>
        /// <returns>The response ratio for the analyte amount.</returns>
        public abstract double PredictedResponseRatio(double amount);

        /// <summary>
        /// Calculates a set of points to use in plotting by evaluating the curve using this regression.
        /// </summary>
        /// <param name="requiredPoints">
        /// The number of (x,y) pairs to generate.
        /// </param>
        /// <param name="useMaxValue">
        ///   True to use the maximum base amount else false. 
        /// </param>
        /// <param name="maxValue">
        /// Maximum base amount displayed on plot by user.
        /// </param>
        /// <returns>
        /// The calibration curve points that represent the curve for this coefficients.
        /// </returns>
        public CalibrationCurvePoint[] PreparePlotData(int requiredPoints, bool useMaxValue, double maxValue)
        {
            // A request for 0 or 1 points returns null.
            if (requiredPoints > 1)
            {
                var numPointsGen = requiredPoints - 1;
                // Points are evenly spaced from 0. For 5 points up to 100, amounts are 0, 25, 50,
                // 75, 100.
                var delta = this.MaximumBaseAmount / numPointsGen;
                if (useMaxValue)
                {
                    delta = maxValue / numPointsGen;
                }

                var list = new CalibrationCurvePoint[requiredPoints];
                for (var i = 0; i < numPointsGen; i++)
                {
                    var amount = i * delta;
                    list[i] = new CalibrationCurvePoint
                    {
                        Amount = amount,
                        Response = this.PredictedResponseRatio(amount)
                    };
                }

                // Add last point on curve, just at the maximum value of amount.
                list[numPointsGen] = useMaxValue ? new CalibrationCurvePoint
                {
                    Amount = maxValue,
                    Response = this.PredictedResponseRatio(maxValue)
                } : new CalibrationCurvePoint
                {
                    Amount = this.MaximumBaseAmount,
                    Response = this.PredictedResponseRatio(this.MaximumBaseAmount)
                };

                return list;
            }

            return null;
        }
    }
}
