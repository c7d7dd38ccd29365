// Stand-in for the maker's data-model assembly: the enums and level interfaces that src/ reads.
namespace ThermoFisher.CommonCore.Data
{
    public enum RegressionMethod
    {
        Linear,
        Quadratic,
        LogLogLinear,
        LogLogQuadratic,
        LocallyWeighted,
        Average,
        PointToPoint,
        CubicSpline,
        LinearLogLog,
        ConstrainedCurve,
        Cubic
    }

    public enum Origin
    {
        Nonzero,
        Zero,
        AmountOffsetZero
    }

    public enum Weighting
    {
        None,
        OneOverX,
        OneOverXSquared,
        OneOverY,
        OneOverY2,
        OneOverSigma2
    }

    /// <summary>
    /// One measurement of a calibration level.
    /// </summary>
    public interface IReplicate
    {
        double Amount { get; }

        double Response { get; }

        bool ExcludeFromCalibration { get; }
    }

    /// <summary>
    /// A calibration level: a base amount and its replicates.
    /// </summary>
    public interface ILevelReplicates
    {
        double BaseAmount { get; }

        /// <summary>
        /// Gets the number of replicates.
        /// </summary>
        int Replicates { get; }

        IReplicate this[int index] { get; }

        /// <summary>
        /// Adds this level's included and excluded replicates onto the two totals.
        /// </summary>
        void CountReplicates(ref int included, ref int excluded);
    }
}
