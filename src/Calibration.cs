namespace ThermoFisher.CommonCore.Regression
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;

    using ThermoFisher.CommonCore.Data;
    using ThermoFisher.CommonCore.Data.Business;
    using ThermoFisher.CommonCore.Data.Interfaces;

    /// <summary>
    /// Wraps one concrete curve and passes the IRegression calls on to it. Only the typed property
    /// for the chosen method is set, and that one is serialized.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class Calibration : IRegression, ICloneable
    {
        /// <summary>
        /// Linear and Quadratic are the only methods that use the weighting; every other method
        /// ignores it.
        /// </summary>
        public Calibration(ReadOnlyCollection<ILevelReplicates> calibrationLevels, RegressionMethod curve, Origin origin, Weighting weighting)
        {
            switch (curve)
            {
                case RegressionMethod.Linear:
                case RegressionMethod.Quadratic:
                    // The private field and the typed property must point at the same object.
                    // After deserialization only the property is set, which is why FixRegression
                    // exists.
                    this._regression = this.Simple = new SimpleRegression(calibrationLevels, curve, origin, weighting);
                    break;
                case RegressionMethod.LogLogLinear:
                case RegressionMethod.LogLogQuadratic:
                    this._regression = this.LogLog = new LogLogRegression(calibrationLevels, curve, origin);
                    break;
                case RegressionMethod.LocallyWeighted:
                    this._regression = this.LocallyWeighted = new LocallyWeightedRegression(calibrationLevels, curve, origin);
                    break;
                case RegressionMethod.Average:
                    this._regression = this.AverageData = new AverageResponseFactor(calibrationLevels);
                    break;
                case RegressionMethod.PointToPoint:
                    this._regression = this.PointToPointData = new PointToPoint(calibrationLevels, origin);
                    break;
                case RegressionMethod.CubicSpline:
                    this._regression = this.CubicSplineData = new CubicSpline(calibrationLevels, origin);
                    break;
                default:
                    // Any other method value throws and no curve is built.
                    throw new AnalysisException(Properties.Resources.CannotCreateCurveExceptionMessage);
            }
        }

        private Calibration()
        {
        }

        /// <summary>
        /// Creates an appropriate type of regression curve based on the parameters provided.
        /// </summary>
        /// <param name="calibrationLevels">A collection of calibration level data to use in the curve.</param>
        /// <param name="curve">Type of regression curve to fit.</param>
        /// <param name="origin">Whether to force the curve through 0,0.</param>
        /// <param name="weighting">How to weight the points in the fit.</param>
        /// <returns>An IRegression compatible object of the appropriate type.</returns>
        public static IRegression CreateCalibrationCurve(ItemCollection<LevelReplicates> calibrationLevels, RegressionMethod curve, Origin origin, Weighting weighting)
        {
            // The items are copied into an array, so later edits to the source collection do not
            // reach the curve.
            return Calibration.CreateCalibrationCurve(new ReadOnlyCollection<ILevelReplicates>(calibrationLevels.ToArray()), curve, origin, weighting);
        }

        /// <summary>
        /// Creates an appropriate type of regression curve based on the parameters provided.
        /// </summary>
        /// <param name="calibrationLevels">The collection of calibration levels to use in the curve fit.</param>
        /// <param name="curve">Type of regression curve to fit.</param>
        /// <param name="origin">Whether to force the curve through 0,0.</param>
        /// <param name="weighting">How to weight the points in the fit.</param>
        /// <returns>An IRegression compatible object of the appropriate type.</returns>
        public static IRegression CreateCalibrationCurve(ItemCollection<ILevelReplicates> calibrationLevels, RegressionMethod curve, Origin origin, Weighting weighting)
        {
            return Calibration.CreateCalibrationCurve(new ReadOnlyCollection<ILevelReplicates>(calibrationLevels), curve, origin, weighting);
        }

        /// <summary>
        /// Creates an appropriate type of regression curve based on the parameters provided. 
        /// </summary>
        /// <param name="calibrationLevels">A collection of calibration level data to use in the curve fit.</param>
        /// <param name="curve">Type of regression curve to fit.</param>
        /// <param name="origin">Whether to force the curve through 0,0.</param>
        /// <param name="weighting">How to weight the points in the fit.</param>
        /// <returns>An IRegression compatible object of the appropriate type.</returns>
        public static IRegression CreateCalibrationCurve(ILevelReplicates[] calibrationLevels, RegressionMethod curve, Origin origin, Weighting weighting)
        {
            return Calibration.CreateCalibrationCurve(new ReadOnlyCollection<ILevelReplicates>(calibrationLevels), curve, origin, weighting);
        }

        /// <summary>
        /// Creates an appropriate type of regression curve based on the parameters provided. 
        /// </summary>
        /// <param name="calibrationLevels">A collection of calibration level data to use in the curve fit.</param>
        /// <param name="curve">Type of regression curve to fit.</param>
        /// <param name="origin">Whether to force the curve through 0,0.</param>
        /// <param name="weighting">How to weight the points in the fit.</param>
        /// <returns>An IRegression compatible object of the appropriate type.</returns>
        /// <exception cref="AnalysisException">When a calibration curve cannot be created.</exception>
        public static IRegression CreateCalibrationCurve(ReadOnlyCollection<ILevelReplicates> calibrationLevels, RegressionMethod curve, Origin origin, Weighting weighting)
        {
            // Same method dispatch as the Calibration constructor, but it returns the bare curve
            // with no wrapper. Keep both switches in step.
            switch (curve)
            {
                case RegressionMethod.Linear:
                case RegressionMethod.Quadratic:
                    return new SimpleRegression(calibrationLevels, curve, origin, weighting);

                case RegressionMethod.LogLogLinear:
                case RegressionMethod.LogLogQuadratic:
                    return new LogLogRegression(calibrationLevels, curve, origin);

                case RegressionMethod.LocallyWeighted:
                    return new LocallyWeightedRegression(calibrationLevels, curve, origin);

                case RegressionMethod.Average:
                    return new AverageResponseFactor(calibrationLevels);

                case RegressionMethod.PointToPoint:
                    return new PointToPoint(calibrationLevels, origin);

                case RegressionMethod.CubicSpline:
                    return new CubicSpline(calibrationLevels, origin);

                default:
                    throw new AnalysisException(Properties.Resources.CannotCreateCurveExceptionMessage);
            }
        }

        /// <summary>
        /// Merge the replicates in external replicates with the replicates in allReplicates.
        /// </summary>
        /// <param name="replicates">The replicates to receive the externalReplicates.</param>
        /// <param name="externalReplicates">The replicates to be added.</param>
        /// <returns>The merged replicates.</returns>
        public static ItemCollection<LevelReplicates> CreateMergedReplicates(ItemCollection<LevelReplicates> replicates, ItemCollection<LevelReplicates> externalReplicates)
        {
            // Do NOT modify the original collections. 
            var allReplicates = new ItemCollection<LevelReplicates>();
            // The collection is cloned so the caller's replicates are not changed by the merge.
            // Whether the LevelReplicates items themselves are copied depends on
            // ItemCollection.Clone.
            allReplicates.AddRange(replicates.Clone() as ItemCollection<LevelReplicates>);
            MergeReplicates(allReplicates, externalReplicates);

            return allReplicates;
        }

        [DataMember]
        public AverageResponseFactor AverageData { get; set; }

        [DataMember]
        public CubicSpline CubicSplineData { get; set; }

        [DataMember]
        public LocallyWeightedRegression LocallyWeighted { get; set; }

        [DataMember]
        public LogLogRegression LogLog { get; set; }

        [DataMember]
        public PointToPoint PointToPointData { get; set; }

        [DataMember]
        public SimpleRegression Simple { get; set; }

        string IRegression.Equation
        {
            get
            {
                // _regression is not a DataMember, so it is null after deserialization and gets
                // rebuilt lazily from the typed properties.
                var r = this._regression;
                if (r == null)
                {
                    r = this.FixRegression();
                }

                return r.Equation;
            }
        }

        double IRegression.MaxXValue
        {
            get
            {
                var r = this._regression;
                if (r == null)
                {
                    r = this.FixRegression();
                }

                return r.MaxXValue;
            }
        }

        double IRegression.MaxYValue
        {
            get
            {
                var r = this._regression;
                if (r == null)
                {
                    r = this.FixRegression();
                }

                return r.MaxYValue;
            }
        }

        bool IRegression.Ok
        {
            get
            {
                var r = this._regression;
                if (r == null)
                {
                    r = this.FixRegression();
                }

                return r.Ok;
            }
        }

        double IRegression.RSquared
        {
            get
            {
                var r = this._regression;
                if (r == null)
                {
                    r = this.FixRegression();
                }

                return r.RSquared;
            }
        }

        /// <summary>
        /// Each non-null curve is cloned. If more than one is set, _regression ends up pointing at
        /// the last one cloned in this order.
        /// </summary>
        public object Clone()
        {
            var clone = new Calibration();
            if (this.Simple != null)
            {
                clone._regression = clone.Simple = this.Simple.Clone() as SimpleRegression;
            }

            if (this.LogLog != null)
            {
                clone._regression = clone.LogLog = this.LogLog.Clone() as LogLogRegression;
            }

            if (this.LocallyWeighted != null)
            {
                clone._regression = clone.LocallyWeighted = this.LocallyWeighted.Clone() as LocallyWeightedRegression;
            }

            if (this.AverageData != null)
            {
                clone._regression = clone.AverageData = this.AverageData.Clone() as AverageResponseFactor;
            }

            if (this.PointToPointData != null)
            {
                clone._regression = clone.PointToPointData = this.PointToPointData.Clone() as PointToPoint;
            }

            if (this.CubicSplineData != null)
            {
                clone._regression = clone.CubicSplineData = this.CubicSplineData.Clone() as CubicSpline;
            }

            return clone;
        }

        double IRegression.PredictedAmount(double responseRatio)
        {
            var r = this._regression;
            if (r == null)
            {
                r = this.FixRegression();
            }

            return r.PredictedAmount(responseRatio);
        }

        double IRegression.PredictedResponseRatio(double amount)
        {
            var r = this._regression;
            if (r == null)
            {
                r = this.FixRegression();
            }

            return r.PredictedResponseRatio(amount);
        }

        /// <summary>
        /// The same lazy lookup is done before every member forwards its call.
        /// </summary>
        CalibrationCurvePoint[] IRegression.PreparePlotData(int requiredPoints, bool useMaxValue, double maxValue)
        {
            var r = this._regression;
            if (r == null)
            {
                r = this.FixRegression();
            }

            return r.PreparePlotData(requiredPoints, useMaxValue, maxValue);
        }

        /// <summary>
        /// Merge the replicates in external replicates with the replicates in allReplicates.
        /// </summary>
        /// <param name="allReplicates">The replicates to receive the externalReplicates.</param>
        /// <param name="externalReplicates">The replicates to be added.</param>
        private static void MergeReplicates(ItemCollection<LevelReplicates> allReplicates, ItemCollection<LevelReplicates> externalReplicates)
        {
            // Each external level goes into the first existing level that accepts it through
            // AddReplicates. If none accepts it, it is appended as a new level.
            foreach (var replicate in externalReplicates)
            {
                LevelReplicates levelReplicates = null;
                foreach (var addReplicate in allReplicates)
                {
                    if (addReplicate.AddReplicates(replicate))
                    {
                        levelReplicates = addReplicate;
                        break;
                    }
                }

                if (levelReplicates == null)
                {
                    // The external instance is added by reference, not copied.
                    allReplicates.Add(replicate);
                }
            }
        }

        /// <summary>
        /// Takes the first non-null curve in this order and caches it. It throws when none is set,
        /// so the interface members can throw on an empty instance.
        /// </summary>
        private IRegression FixRegression()
        {
            if (this.Simple != null)
            {
                return this._regression = this.Simple;
            }

            if (this.LogLog != null)
            {
                return this._regression = this.LogLog;
            }

            if (this.LocallyWeighted != null)
            {
                return this._regression = this.LocallyWeighted;
            }

            if (this.AverageData != null)
            {
                return this._regression = this.AverageData;
            }

            if (this.PointToPointData != null)
            {
                return this._regression = this.PointToPointData;
            }

            if (this.CubicSplineData != null)
            {
                return this._regression = this.CubicSplineData;
            }

            throw new AnalysisException(Properties.Resources.NoCalibrationCurve);
        }

        private IRegression _regression;
    }
}
