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
    /// Standard regression that performs a log/log linear or quadratic curve fit on the data.
    /// </summary>
    /// <remarks>
    /// The ResponseRatio of 0 data points are set to CalibrationCurve.Smidge.
    /// </remarks>
    [Serializable]
    [DataContract]
    public class LogLogRegression : Regression, IRegression, ICloneable
    {
        public LogLogRegression()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogLogRegression"/> class. Constructor requires a full set of parameters to 
        /// calibrate a curve, and may not succeed if an unworkable curve cannot be produced. 
        /// </summary>
        /// <param name="calibrationLevels">The list of calibration levels to use in this curve.</param>
        /// <param name="curve">The shape of the curve to use. If this parameter is not a supported curve type,
        /// a linear curve shape will be used.</param>
        /// <param name="origin">Whether to locate the curve through 0.0 or not.</param>
        internal LogLogRegression(ReadOnlyCollection<ILevelReplicates> calibrationLevels, RegressionMethod curve, Origin origin)
            : base(calibrationLevels, curve, origin)
        {
            // Check original fit.
            if (!this.Ok)
            {
                return;
            }

            // Need to try a 2nd fit in a log-log plot.
            try
            {
                for (var i = 0; i < this.Count; i++)
                {
                    // Non-positive amounts and responses are clamped to Smidge so that Log10 stays
                    // finite; they become -20.
                    if (this.X[i] < CalibrationCurve.Smidge)
                    {
                        this.X[i] = CalibrationCurve.Smidge;
                    }

                    // X and Y are overwritten in place, so after construction they hold log values
                    // and MaxXValue and MaxYValue report logs.
                    this.X[i] = Math.Log10(this.X[i]);
                    if (this.Y[i] < CalibrationCurve.Smidge)
                    {
                        this.Y[i] = CalibrationCurve.Smidge;
                    }

                    this.Y[i] = Math.Log10(this.Y[i]);
                }

                this.Fit(curve, origin);
            }
            catch (AnalysisException)
            {
                // A failure in the log fit marks the curve not ok instead of passing the exception
                // on.
                this.Ok = false;
            }
        }

        public string Equation
        {
            get
            {
                var equation = new StringBuilder(100);
                equation.Append(Properties.Resources.LogYMessage);
                equation.Append(this.A0.ToString("g6", CultureInfo.CurrentCulture));
                // A negative A1 already prints its own minus sign.
                if (this.A1 >= 0)
                {
                    equation.Append("+");
                }

                equation.Append(this.A1.ToString("g6", CultureInfo.CurrentCulture));
                equation.Append(Properties.Resources.LogXMessage);
                if (this.A2 != 0)
                {
                    if (this.A2 > 0)
                    {
                        equation.Append("+");
                    }

                    equation.Append(this.A2.ToString("g6", CultureInfo.CurrentCulture));
                    equation.Append(Properties.Resources.LogXMessage);
                    equation.Append("^2");
                }
                return equation.ToString();
            }
        }

        public override double PredictedResponseRatio(double amount)
        {
            if (amount > Smidge)
            {
                var x = Math.Log10(amount);
                var logResponse = this.A0 + (this.A1 * x) + (this.A2 * x * x);
                // log10 y = A0 + A1·log x + A2·log² x. With A0=1, A1=1, A2=0 and amount 10, this
                // gives 100.
                return Math.Pow(10.0, logResponse);
            }

            // Amounts at or below Smidge have no logarithm; they return 0 and clear Ok.
            this.Ok = false;
            return 0.0;
        }

        public double PredictedAmount(double responseRatio)
        {
            if (responseRatio > Smidge)
            {
                // Solves in log space. The log of the maximum base amount is passed to
                // FindXGivenY.
                var logAmount = this.FindXGivenY(Math.Log10(responseRatio), Math.Log10(this.MaximumBaseAmount));
                if (logAmount == 0)
                {
                    // A result of 0 from FindXGivenY is returned as 0 rather than as 10^0 = 1.
                    return 0;
                }

                return Math.Pow(10.0, logAmount);
            }

            this.Ok = false;
            return 0.0;
        }

        public virtual object Clone()
        {
            var clone = (LogLogRegression)this.MemberwiseClone();
            this.CopyTo(clone);
            return clone;
        }
    }
}
