// Stand-in for the maker's data-model assembly: the level, replicate and collection classes.
namespace ThermoFisher.CommonCore.Data.Business
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// One point on a plotted curve.
    /// </summary>
    public class CalibrationCurvePoint
    {
        public double Amount { get; set; }

        public double Response { get; set; }
    }

    public class Replicate : IReplicate
    {
        public double Amount { get; set; }

        public double Response { get; set; }

        public bool ExcludeFromCalibration { get; set; }
    }

    /// <summary>
    /// A calibration level that holds its replicates in a list.
    /// </summary>
    public class LevelReplicates : ILevelReplicates, ICloneable
    {
        private List<IReplicate> _replicates = new List<IReplicate>();

        public double BaseAmount { get; set; }

        public int Replicates => this._replicates.Count;

        public IReplicate this[int index] => this._replicates[index];

        public void Add(IReplicate replicate)
        {
            this._replicates.Add(replicate);
        }

        /// <summary>
        /// Takes the other level's replicates when both have the same base amount.
        /// </summary>
        /// <returns>True when the replicates were taken, else false and nothing changes.</returns>
        public bool AddReplicates(LevelReplicates other)
        {
            if (other.BaseAmount != this.BaseAmount)
            {
                return false;
            }

            this._replicates.AddRange(other._replicates);
            return true;
        }

        public void CountReplicates(ref int included, ref int excluded)
        {
            foreach (var replicate in this._replicates)
            {
                if (replicate.ExcludeFromCalibration)
                {
                    excluded++;
                }
                else
                {
                    included++;
                }
            }
        }

        public object Clone()
        {
            var clone = (LevelReplicates)this.MemberwiseClone();
            clone._replicates = new List<IReplicate>(this._replicates);
            return clone;
        }
    }

    /// <summary>
    /// A list whose Clone also clones each item that is ICloneable.
    /// </summary>
    public class ItemCollection<T> : List<T>, ICloneable
    {
        public object Clone()
        {
            var clone = new ItemCollection<T>();
            foreach (var item in this)
            {
                clone.Add(item is ICloneable cloneable ? (T)cloneable.Clone() : item);
            }

            return clone;
        }
    }
}
