/*
 * Builds five calibration levels and fits them with eight regression methods in turn. For each
 * curve it prints whether the curve is usable, its R squared, the amount it predicts for a
 * response of 30, and its equation.
 */
using System;
using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Regression;

// Five levels with two replicates each, fitted with every method that Calibration handles.
var levels = new ItemCollection<LevelReplicates>();
foreach (var amount in new[] { 1.0, 2.0, 5.0, 10.0, 20.0 })
{
    var level = new LevelReplicates { BaseAmount = amount };
    level.Add(new Replicate { Amount = amount, Response = 3 * amount + 0.1 });
    // This replicate bends upward by 0.01 times the amount squared, so at amount 10 the pair is
    // 30.1 and 30.9.
    level.Add(new Replicate { Amount = amount, Response = 3 * amount - 0.1 + 0.01 * amount * amount });
    levels.Add(level);
}

var methods = new[]
{
    RegressionMethod.Linear, RegressionMethod.Quadratic, RegressionMethod.LogLogLinear,
    RegressionMethod.LogLogQuadratic, RegressionMethod.LocallyWeighted, RegressionMethod.Average,
    RegressionMethod.PointToPoint, RegressionMethod.CubicSpline
};
const double response = 30.0;
foreach (var method in methods)
{
    var curve = Calibration.CreateCalibrationCurve(levels, method, Origin.Nonzero, Weighting.None);
    Console.WriteLine($"{method}: Ok={curve.Ok} R²={curve.RSquared:g6} amount at {response}={curve.PredictedAmount(response):g6} {curve.Equation}");
}
