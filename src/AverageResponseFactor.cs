namespace ThermoFisher.CommonCore.Regression
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Runtime.Serialization;
    using System.Text;

    using ThermoFisher.CommonCore.Data;
    using ThermoFisher.CommonCore.Data.Interfaces;

    /// <summary>
    /// Plain average response factor calibration.
    /// </summary>
    [Serializable]
    [DataContract]
    public class AverageResponseFactor : CalibrationCurve, IRegression, ICloneable
    {
        /// <summary>
        /// Gets or sets the average slope calculted from the actual data.
        /// </summary>
        [DataMember]
        public double AverageSlope { get; set; }

        /// <summary>
        /// Always -1, since no goodness of fit is computed for this curve type.
        /// </summary>
        public double RSquared => -1;

        public AverageResponseFactor()
        {
        }

        /// <summary>
        /// Fits response = slope * amount, using the mean of response/amount over the included
        /// replicates.
        /// </summary>
        internal AverageResponseFactor(ReadOnlyCollection<ILevelReplicates> calibrationLevels)
          : base(calibrationLevels)
        {
            double sumOfFractions = 0;
            int levelIndex = 0;
            int replicateIndex = 0;
            // Walks every included replicate; the two counters carry the position between calls.
            while (Regression.CalGetIncluded(calibrationLevels, ref levelIndex, ref replicateIndex, out _, out var amount, out var response))
            {
                // Reject to prevent divide by zero.
                if (amount < CalibrationCurve.Smidge)
                {
                    // A single near-zero amount fails the whole curve rather than skipping that
                    // point.
                    this.Ok = false;
                    return;
                }

                // X and Y were sized by the base constructor to hold every replicate plus one.
                this.X[this.Count] = amount;
                this.Y[this.Count] = response;
                this.Count++;
                // Levels (2, 10) and (4, 24) give ratios 5 and 6, so the average slope is 5.5.
                sumOfFractions += response / amount;
            }

            if (this.Count == 0)
            {
                // With no included replicates, AverageSlope stays 0 and the curve is marked not
                // ok.
                this.Ok = false;
                return;
            }

            this.AverageSlope = sumOfFractions / this.Count;
        }

        public string Equation
        {
            get
            {
                var equation = new StringBuilder(100);
                equation.Append(Properties.Resources.AverageResponseFactorEquationMessage);
                equation.Append(this.AverageSlope.ToString("g6", CultureInfo.CurrentCulture));
                return equation.ToString();
            }
        }

        /// <summary>
        /// Gets the predicted response ratio for the given amount of analyte using this calibration curve.
        /// </summary>
        /// <param name="amount">The base amount to convert to a response ratio.</param>
        /// <returns>
        /// The response.
        /// </returns>
        public override double PredictedResponseRatio(double amount)
        {
            return this.AverageSlope * amount;
        }

        /// <summary>
        /// Gets the predicted base amount of analyte for the given response ratio.
        /// </summary>
        /// <param name="responseRatio">The response ratio to convert to an amount.</param>
        /// <returns>
        /// The calculated base amount for the response ratio.
        /// </returns>
        public double PredictedAmount(double responseRatio)
        {
            // Avoid dividing by a zero slope.
            if (Math.Abs(this.AverageSlope) < Smidge)
            {
                // A zero slope returns 0 and leaves Ok unchanged.
                return 0;
            }

            return responseRatio / this.AverageSlope;
        }

        public virtual object Clone()
        {
            // MemberwiseClone would share the X and Y arrays, so CopyTo replaces them with copies.
            var clone = (AverageResponseFactor)this.MemberwiseClone();
            this.CopyTo(clone);
            return clone;
        }
    }
}
