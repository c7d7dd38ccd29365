/*
 * Checks that a Calibration wrapper, its clone and a copy restored from data contract XML all
 * answer like the curve the static factory returns. Merging must leave the caller's levels alone,
 * and an unfitted method or an empty restored object must throw AnalysisException with a resource
 * message.
 */
namespace ThermoFisher.CommonCore.Regression.Tests
{
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml;

    using ThermoFisher.CommonCore.Data;
    using ThermoFisher.CommonCore.Data.Business;
    using ThermoFisher.CommonCore.Data.Interfaces;
    using ThermoFisher.CommonCore.Regression.Properties;
    using Xunit;

    public class CalibrationTests
    {
        /// <summary>
        /// Expects a single root element in the data contract form that Save writes.
        /// </summary>
        private static Calibration Restore(string xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                return (Calibration)new DataContractSerializer(typeof(Calibration)).ReadObject(reader);
            }
        }

        private static string Save(Calibration calibration)
        {
            var stream = new MemoryStream();
            new DataContractSerializer(typeof(Calibration)).WriteObject(stream, calibration);
            // The serializer writes UTF-8 to the stream, so decoding as UTF-8 gives text that
            // Restore can parse.
            return System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }

        [Theory]
        [InlineData(RegressionMethod.Linear)]
        [InlineData(RegressionMethod.Quadratic)]
        [InlineData(RegressionMethod.LogLogLinear)]
        [InlineData(RegressionMethod.LogLogQuadratic)]
        [InlineData(RegressionMethod.LocallyWeighted)]
        [InlineData(RegressionMethod.Average)]
        [InlineData(RegressionMethod.PointToPoint)]
        [InlineData(RegressionMethod.CubicSpline)]
        public void WrapperClonesAndRestoredCopiesAnswerLikeTheCurve(RegressionMethod method)
        {
            var levels = Levels.Of(new[] { 1.0, 2.9, 3.1 }, new[] { 2.0, 5.2, 4.9 }, new[] { 4.0, 9.3, 8.8 }, new[] { 5.0, 10.9, 11.2 });
            // The factory and the constructor receive the same read-only collection of the
            // interface type, so both see identical input.
            var readOnly = new ReadOnlyCollection<ILevelReplicates>(levels.ToArray());
            var curve = Calibration.CreateCalibrationCurve(readOnly, method, Origin.Nonzero, Weighting.None);
            var calibration = new Calibration(readOnly, method, Origin.Nonzero, Weighting.None);
            var expected = curve.PredictedResponseRatio(3);

            // The wrapper, its clone and its XML round trip are each checked against the factory
            // curve, to 12 decimals except the inverse amount, which is held to 9.
            foreach (IRegression copy in new[] { calibration, (Calibration)calibration.Clone(), Restore(Save(calibration)) })
            {
                Assert.True(copy.Ok);
                Assert.Equal(curve.Equation, copy.Equation);
                Assert.Equal(curve.RSquared, copy.RSquared, 12);
                Assert.Equal(curve.MaxXValue, copy.MaxXValue, 12);
                Assert.Equal(curve.MaxYValue, copy.MaxYValue, 12);
                Assert.Equal(expected, copy.PredictedResponseRatio(3), 12);
                Assert.Equal(curve.PredictedAmount(expected), copy.PredictedAmount(expected), 9);
                // With useMaxValue true, a maximum of 6 and three points, the plot amounts are 0,
                // 3 and 6, so index 1 compares the responses at amount 3.
                Assert.Equal(curve.PreparePlotData(3, true, 6)[1].Response, copy.PreparePlotData(3, true, 6)[1].Response, 12);
            }
        }

        [Fact]
        public void MergingLeavesTheCallersLevelsAsTheyWere()
        {
            var levels = Levels.Of(new[] { 1.0, 2 }, new[] { 2.0, 4 });
            var external = Levels.Of(new[] { 2.0, 4.2 }, new[] { 3.0, 6 });

            var merged = Calibration.CreateMergedReplicates(levels, external);

            // Amount 2 is in both lists, so three levels result and that level gains the external
            // replicate 4.2 at index 1. levels[1] still having one replicate shows the caller's
            // level was copied, not extended.
            Assert.Equal(new[] { 1.0, 2, 3 }, merged.Select(l => l.BaseAmount));
            Assert.Equal(new[] { 1, 2, 1 }, merged.Select(l => l.Replicates));
            Assert.Equal(4.2, merged[1][1].Response);
            Assert.Equal(1, levels[1].Replicates);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AMethodNoCurveHandlesThrows(bool wrapped)
        {
            var levels = Levels.Of(new[] { 1.0, 2 }, new[] { 2.0, 4 });
            var readOnly = new ReadOnlyCollection<ILevelReplicates>(levels.ToArray());

            // Cubic is a member of RegressionMethod, but both the constructor and the factory are
            // expected to throw the same message for it.
            var error = Assert.Throws<AnalysisException>(() => wrapped
                ? new Calibration(readOnly, RegressionMethod.Cubic, Origin.Nonzero, Weighting.None)
                : Calibration.CreateCalibrationCurve(readOnly, RegressionMethod.Cubic, Origin.Nonzero, Weighting.None));

            Assert.Equal(Resources.CannotCreateCurveExceptionMessage, error.Message);
        }

        [Fact]
        public void ARestoredCalibrationWithNoCurveThrows()
        {
            // An empty root element in the type's data contract namespace yields a Calibration
            // with no curve inside, and reading Ok on it must throw.
            IRegression empty = Restore($"<Calibration xmlns=\"http://schemas.datacontract.org/2004/07/{typeof(Calibration).Namespace}\" />");

            var error = Assert.Throws<AnalysisException>(() => empty.Ok);

            Assert.Equal(Resources.NoCalibrationCurve, error.Message);
        }
    }
}
