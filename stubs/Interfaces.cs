// Stand-in for the maker's data-model assembly: the curve interface that src/ implements.
namespace ThermoFisher.CommonCore.Data.Interfaces
{
    using ThermoFisher.CommonCore.Data.Business;

    /// <summary>
    /// A fitted calibration curve.
    /// </summary>
    public interface IRegression
    {
        bool Ok { get; }

        string Equation { get; }

        double RSquared { get; }

        double MaxXValue { get; }

        double MaxYValue { get; }

        double PredictedResponseRatio(double amount);

        double PredictedAmount(double responseRatio);

        CalibrationCurvePoint[] PreparePlotData(int requiredPoints, bool useMaxValue, double maxValue);
    }
}
