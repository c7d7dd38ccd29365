namespace ThermoFisher.CommonCore.Regression
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    using ThermoFisher.CommonCore.Data;
    using ThermoFisher.CommonCore.Data.Interfaces;

    /// <summary>
    /// LOESS-style fit: at each amount, a weighted straight-line fit using tricube weights over the
    /// stored points.
    /// </summary>
    [Serializable]
    [DataContract]
    public class LocallyWeightedRegression : Regression, IRegression, ICloneable
    {
        public LocallyWeightedRegression()
        {
        }

        [DataMember]
        public double Slope { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocallyWeightedRegression"/> class.
        /// </summary>
        /// <param name="calibrationLevels">The list of calibration levels to use in this curve.</param>
        /// <param name="curve">The shape of the curve to use. If this parameter is not a supported curve type,
        /// a linear curve shape will be used.</param>
        /// <param name="origin">Regression origin of curve fit.</param>
        internal LocallyWeightedRegression(ReadOnlyCollection<ILevelReplicates> calibrationLevels, RegressionMethod curve, Origin origin)
            : base(calibrationLevels, curve, origin)
        {
            // Fewer than four levels marks the curve not ok, but the base fit stays in place.
            if (calibrationLevels.Count < 4)
            {
                this.Ok = false;
            }
        }

        /// <summary>
        /// Method that evaluates this curve for an arbitrary amount to calculate the response
        /// ratio for this analyte amount.        
        /// </summary>
        /// <param name="amount">The amount of analyte to translate into a response ratio.</param>
        /// <returns>
        /// The response ratio.
        /// </returns>
        public override double PredictedResponseRatio(double amount)
        {
            // Distances are scaled by the full amount range, so a point at the far end of the
            // range gets weight 0.
            var xRange = this.MaximumBaseAmount - this.MinimumBaseAmount;
            double weightSum, xsum, x2sum, ysum, xysum, x;

            // fails when all X values are the same
            if (Math.Abs(xRange) > Smidge)
            {
                weightSum = xsum = x2sum = ysum = xysum = 0.0;
                for (var i = 0; i < this.Count; i++)
                {
                    x = this.X[i];

                    // calculate weighting factor
                    double termXDistFraction = Math.Abs((amount - x) / xRange);
                    // Tricube weight (1 - d³)³. A point a quarter of the range away gets (1 -
                    // 1/64)³ ≈ 0.954.
                    double termDensityAdjust = 1.0 - (termXDistFraction * termXDistFraction * termXDistFraction);
                    var weightingFactor = termDensityAdjust * termDensityAdjust * termDensityAdjust;

                    // add tot he summation values
                    if (weightingFactor > 0.0)
                    {
                        weightSum += weightingFactor;
                        var weightedX = weightingFactor * x;
                        xsum += weightedX;
                        x2sum += weightedX * x;
                        var y = this.Y[i];
                        ysum += weightingFactor * y;
                        xysum += weightedX * y;
                    }
                }

                // calclate linear factors using weights as limits and predict
                if (Math.Abs(weightSum) > Smidge)
                {
                    var xMean = xsum / weightSum;
                    var yMean = ysum / weightSum;
                    if (Math.Abs(x2sum - (xsum * xsum / weightSum)) > Smidge)
                    {
                        // Slope is stored on the object as a side effect, and PredictedAmount
                        // reads it as the Newton derivative.
                        this.Slope = (xysum - (xsum * ysum / weightSum)) / (x2sum - (xsum * xsum / weightSum));
                        return yMean + (this.Slope * (amount - xMean));
                    }
                }
            }

            return this.Failure();
        }

        public double PredictedAmount(double responseRatio)
        {
            var iterations = 0;
            // A first guess comes from linear interpolation between the first and last stored
            // responses.
            if (Math.Abs(this.Y[this.Count - 1] - this.Y[0]) > Smidge)
            {
                var fraction = (responseRatio - this.Y[0]) / (this.Y[this.Count - 1] - this.Y[0]);
                var guess = this.MinimumBaseAmount + (fraction * (this.MaximumBaseAmount - this.MinimumBaseAmount));
                var correction = 0.0;
                // The first correction is 0, so this starting slope only matters after the first
                // step. Each call to PredictedResponseRatio then overwrites Slope with the local
                // slope.
                this.Slope = 1.0;

                do
                {
                    // Gives up after 100 Newton steps, or when the local slope is near zero.
                    if (++iterations > 100 || Math.Abs(this.Slope) <= Smidge)
                    {
                        return this.Failure();
                    }

                    guess -= correction / this.Slope;
                    correction = this.PredictedResponseRatio(guess) - responseRatio;
                }
                while (Math.Abs(correction) > 1.0e-10);

                return guess;
            }

            return this.Failure();
        }

        public string Equation => Properties.Resources.LocallyWeightedRegressionEquationMessage;

        public virtual object Clone()
        {
            var clone = (LocallyWeightedRegression)this.MemberwiseClone();
            this.CopyTo(clone);
            return clone;
        }
    }
}
