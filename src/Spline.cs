/*
 * Reduces calibration levels to one averaged point per level for interpolating curves. Included
 * replicates are grouped while their base amount stays the same, and each group's mean amount and
 * mean response become one X, Y entry. With Origin.AmountOffsetZero a (0, 0) point comes first.
 * Fewer than two points leave the curve not Ok.
 */
using System;
using System.Collections.ObjectModel;
using ThermoFisher.CommonCore.Data;

namespace ThermoFisher.CommonCore.Regression
{
    [Serializable]
    public abstract class Spline : CalibrationCurve
    {
        protected Spline()
        {

        }

        internal Spline(ReadOnlyCollection<ILevelReplicates> calibrationLevels, Origin origin)
                         : base(calibrationLevels)
        {
            if (!Ok) return;
            Count = 0;
            if (origin == Origin.AmountOffsetZero)
            {
                X[0] = Y[0] = 0.0;
                Count++;
            }
            double baseAmount;
            double amount;
            double responseRatio;
            var amountHold = -1.0;
            var amountSum = 0.0;
            var responseSum = 0.0;
            var count = 0;
            var levelIndex = 0;
            var replicateIndex = 0;
            while (Regression.CalGetIncluded(calibrationLevels,
                ref levelIndex, ref replicateIndex,
                out baseAmount, out amount, out responseRatio))
            {
                // Example: replicates (4.9, 1.0) and (5.1, 1.2) sharing base amount 5 become the
                // point (5.0, 1.1).
                if (baseAmount == amountHold)
                {
                    amountSum += amount;
                    responseSum += responseRatio;
                    count++;
                    continue;
                }
                // amountHold starts at -1, so nothing is written when the first replicate opens
                // the first group.
                if (amountHold >= 0.0)
                {
                    X[Count] = amountSum / count;
                    Y[Count] = responseSum / count;
                    Count++;
                }
                amountHold = baseAmount;
                amountSum = amount;
                responseSum = responseRatio;
                count = 1;
            }
            // The last group is written here, since no later replicate closes it.
            if (count != 0)
            {
                X[Count] = amountSum / count;
                Y[Count] = responseSum / count;
                Count++;
            }
            if (Count < 2)
            {
                Ok = false;
            }
        }
    }
}
