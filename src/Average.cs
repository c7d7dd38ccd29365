/*
 * Keeps running averages of values added one at a time: an exact arithmetic mean rebuilt from the
 * previous mean and the point count, and a weighted average that favours recent values.
 */
namespace ThermoFisher.CommonCore.Regression
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class Average : ICloneable
    {
        public double SimpleAverage { get; set; }

        public double WeightedAverage { get; set; }

        public int PointsAveraged { get; set; }

        public void Add(double add)
        {
            this.SimpleAverage = (this.SimpleAverage * this.PointsAveraged + add) / (this.PointsAveraged + 1);
            if (this.PointsAveraged == 0)
            {
                this.WeightedAverage = add;
            }
            else
            {
                // Each new value takes half the weight, so adding 2, 4 and 6 gives 4.5 here
                // against a simple average of 4.
                this.WeightedAverage = (this.WeightedAverage + add) / 2;
            }

            this.PointsAveraged++;
        }

        public void Add(IEnumerable<double> add)
        {
            foreach (var value in add)
            {
                this.Add(value);
            }
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
