/*
 * Builds a weighted linear or quadratic calibration on top of Regression. The base constructor
 * collects the points. Unless weighting is None, per-point weights are then built (1/σ² per level,
 * or 1/x, 1/x², 1/y or 1/y² per point) and scaled by NormalizeWeights to average 1, after which
 * Fit computes the coefficients. An AnalysisException from weighting or fitting becomes Ok = false
 * instead of escaping the constructor. Predictions evaluate A0 + A1*x + A2*x² forward and use
 * FindXGivenY backward.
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
    public class SimpleRegression : Regression, IRegression, ICloneable
    {
        public SimpleRegression() { }

        private Weighting WeightingScheme { get; set; }

        public SimpleRegression(ReadOnlyCollection<ILevelReplicates> calibrationLevels, RegressionMethod curve, Origin origin, Weighting weighting)
                                 : base(calibrationLevels, curve, origin)
        {
            WeightingScheme = weighting;
            // The base constructor clears Ok when too few points are included, and the fit is then
            // skipped.
            if (!Ok) return;
            try
            {
                if (WeightingScheme != Weighting.None)
                {
                    if (WeightingScheme == Weighting.OneOverSigma2)
                    {
                        BuildOneOverSigma2Weights(calibrationLevels, origin);
                    }
                    else
                    {
                        BuildOneOverXTypeWeights();
                    }
                    NormalizeWeights();
                }
                Fit(curve, origin);
            }
            catch (AnalysisException)
            {
                Ok = false;
            }
        }

        public override double PredictedResponseRatio(double amount)
        {
            // A2 is zero for linear fits and A0 is zero for fits without an intercept, so one
            // formula covers every case.
            return A0 + A1 * amount + A2 * amount * amount;
        }


        public double PredictedAmount(double responseRatio)
        {
            // MaximumBaseAmount bounds the range used to choose between two quadratic roots.
            return FindXGivenY(responseRatio, MaximumBaseAmount);
        }


        /// <summary>
        /// Points with an amount or response near zero, such as the (0, 0) origin point, keep the
        /// weight 1 set by the base constructor. An unrecognised scheme clears Ok.
        /// </summary>
        private void BuildOneOverXTypeWeights()
        {
            for (var i = 0; i < Count; i++)
            {
                var amount = X[i];
                var responseRatio = Y[i];
                switch (WeightingScheme)
                {
                    case Weighting.OneOverX:
                        if (Math.Abs(amount) > Smidge)
                        {
                            Weights[i] = 1.0 / amount;
                        }
                        // continue leaves the switch and moves on to the next point.
                        continue;
                    case Weighting.OneOverXSquared:
                        if (Math.Abs(amount) > Smidge)
                        {
                            Weights[i] = 1.0 / (amount * amount);
                        }
                        continue;
                    case Weighting.OneOverY:
                        if (Math.Abs(responseRatio) > Smidge)
                        {
                            Weights[i] = 1.0 / responseRatio;
                        }
                        continue;
                    case Weighting.OneOverY2:
                        if (Math.Abs(responseRatio) > Smidge)
                        {
                            Weights[i] = 1.0 / (responseRatio * responseRatio);
                        }
                        continue;
                    default: Ok = false; continue;
                }
            }
        }

        /// <summary>
        /// Gives each level the weight 1/variance of its replicate responses, so every level needs
        /// at least two included replicates that differ. Example: responses 2 and 4 give variance
        /// 2, so weight 0.5.
        /// </summary>
        private void BuildOneOverSigma2Weights(ReadOnlyCollection<ILevelReplicates> calibrationLevels, Origin origin)
        {
            var first = true;
            double baseAmount, amount, responseRatio;

            var amountHold = -1.0;
            var responseSum = 0.0;
            var count = 0;
            var at = origin == Origin.Zero ? 1 : 0;
            var levelIndex = 0;
            var replicateIndex = 0;
            // Primes the loop with the first included replicate, whose base amount opens the first
            // group.
            Regression.CalGetIncluded(calibrationLevels,
                ref levelIndex, ref replicateIndex,
                out baseAmount, out amount, out responseRatio);

            // Entries are read one beyond the last, and the fetch uses -1 as a base amount that
            // never matches, so the final group is closed. Y[i] holds the included replicates in
            // order, after the (0, 0) point that Origin.Zero puts first, which keeps its weight of 1.
            do
            {
                if (first)
                {
                    first = false;
                    amountHold = baseAmount;
                    responseSum = responseRatio;
                    count = 1;
                }
                else if (baseAmount == amountHold)
                {
                    responseSum += responseRatio;
                    count++;
                }
                else
                {
                    // A level with only one included replicate has no variance.
                    if (count <= 1)
                    {
                        throw new AnalysisException(Resources.WeightingExceptionMessage);
                    }
                    var responseMean = responseSum / count;
                    var residualsSquared = 0.0;
                    // The group's entries are the count positions just before at; e.g. at = 2 and
                    // count = 2 cover Y[0] and Y[1].
                    for (var i = at - count; i < at; i++)
                    {
                        var residual = Y[i] - responseMean;
                        residualsSquared += residual * residual;
                    }
                    // Identical responses give zero variance and so no finite weight.
                    if (residualsSquared == 0.0)
                    {
                        throw new AnalysisException(Resources.WeightingExceptionMessage);
                    }
                    // (count - 1) / Σ residual² is the reciprocal of the sample variance.
                    var weight = (count - 1) / residualsSquared;
                    for (var i = at - count; i < at; i++)
                    {
                        Weights[i] = weight;
                    }
                    amountHold = baseAmount;
                    responseSum = responseRatio;
                    count = 1;
                }
                if (!Regression.CalGetIncluded(calibrationLevels,
                    ref levelIndex, ref replicateIndex,
                    out baseAmount, out amount, out responseRatio))
                {
                    baseAmount = -1.0;
                }
            } while (at++ < Count);
        }

        /// <summary>
        /// Rescales the weights to sum to Count; e.g. weights 1, 0.5 and 0.25 (sum 1.75) over 3
        /// points are each multiplied by 3 / 1.75. A near-zero sum leaves them unchanged. The
        /// rescaling keeps the Count term in Fit's normal matrix consistent with the weights.
        /// </summary>
        private void NormalizeWeights()
        {
            var sum = 0.0;
            for (var i = 0; i < Count; i++)
            {
                sum += Weights[i];
            }
            if (Math.Abs(sum) > Smidge)
            {
                var scale = Count / sum;
                for (var i = 0; i < Count; i++)
                {
                    Weights[i] *= scale;
                }
            }
        }

        /// <summary>
        /// Formats the coefficients to six significant digits in the current culture. A0 and A2 are
        /// left out when exactly 0, while A1 always appears. A "+" is added only before positive
        /// terms, since negative numbers carry their own sign. Example: A0 = 1.5, A1 = 2, A2 = -0.1
        /// give "Y = 1.5+2*X-0.1*X^2".
        /// </summary>
        public string Equation
        {
            get
            {
                var msg = new System.Text.StringBuilder(100);
                msg.Append("Y = ");
                if (A0 != 0.0)
                {
                    msg.Append(A0.ToString("g6", System.Globalization.CultureInfo.CurrentCulture));
                    if (A1 > 0.0)
                    {
                        msg.Append("+");
                    }
                }
                msg.Append(A1.ToString("g6", System.Globalization.CultureInfo.CurrentCulture));
                msg.Append("*X");
                if (A2 != 0.0)
                {
                    if (A2 > 0.0)
                    {
                        msg.Append("+");
                    }
                    msg.Append(A2.ToString("g6", System.Globalization.CultureInfo.CurrentCulture));
                    msg.Append("*X^2");
                }
                return msg.ToString();
            }
        }

        public virtual object Clone()
        {
            // MemberwiseClone gives a shallow copy, and Regression.CopyTo then gives the copy its
            // own arrays.
            SimpleRegression that = (SimpleRegression)MemberwiseClone();
            CopyTo(that);
            return that;

        }
    }
}
