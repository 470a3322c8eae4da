/*
 * Tests for the fitting target calculators. Prescription calculators come from
 * TargetCalculatorFactory, receive default FittingSettings and then a left-ear AudiometryDataSet,
 * and their CalculateTarget results are compared after rounding to two decimals. The protected
 * helpers of BaseTargetCalculator are reached through the Probe subclass: point and threshold
 * filling, SPL conversion, crossover frequencies and update suppression. Probe's Updates field
 * counts calls to UpdateTargets. No right-ear data is ever given, so several tests use right-ear
 * requests to check null results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Config.TestSettings.Rem.Fitting.Enum;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Common.TargetCalculator;

namespace Tests
{
    public class TargetTests
    {
        /// <summary>
        /// Audiogram frequencies: each test curve places its levels on these in order, and the bone
        /// transducer reports them as its frequency list.
        /// </summary>
        private static readonly int[] s_frequencies = { 250, 500, 1000, 2000, 4000 };

        private class BoneTransducer : ITransducer
        {
            public string Id => "bone";
            public TransducerType Type => TransducerType.Bone;
            public IList<int> Frequencies => s_frequencies;
        }

        /// <summary>
        /// Exposes the protected helpers publicly; its own CalculateTarget returns null, and
        /// UpdateTargets only counts calls.
        /// </summary>
        private class Probe : BaseTargetCalculator
        {
            public int Updates;

            /// <summary>
            /// An empty curve list is passed to the base.
            /// </summary>
            public Probe() : base(new List<FittingCurveType>()) { }

            public override IList<FittingPoint> CalculateTarget(Earside earside, FittingCurveType fittingCurveType, int inputLevel = 0) => null;

            protected override void UpdateTargets(IList<FittingCurveType> changedCurves = null) => Updates++;

            public IList<(int freq, double level)> Points(IList<(int freq, double level)> points, params int[] required) => EnsureRequiredPoints(points, required);

            public AudiometryCurveData Thresholds(AudiometryCurveData curve, params int[] required) => EnsureRequiredThresholds(curve, required);

            public IList<FittingPoint> Spl(AudiometryCurveData curve, IList<GainPoint> redd) => MakeSplAudiogram(curve, redd);

            public IList<double> XOver(int? channels, bool includeZero = false) => CalcXOverFrequencies(Earside.Left, channels, includeZero);
        }

        /// <summary>
        /// Levels map by position onto s_frequencies, so there must be at most five of them; bone
        /// curves get a BoneTransducer, and air curves get no transducer data.
        /// </summary>
        private static AudiometryCurveData Curve(ThresholdType type, AudioMode mode, bool bone, params double[] levels)
        {
            var curve = new AudiometryCurveData { Earside = Earside.Left, ThresholdType = type, AudioMode = mode, TransducerData = bone ? new TransducerData(new BoneTransducer()) : null };
            for (int i = 0; i < levels.Length; i++)
                curve.Add(new AudiometryDataPoint(s_frequencies[i], levels[i], AudStatus.OK));
            return curve;
        }

        /// <summary>Left ear 40..80 dB HL air (corrected and uncorrected), optionally bone 20..50.</summary>
        private static AudiometryDataSet DataSet(bool bone = false, params double[] air)
        {
            // Without explicit levels the air audiogram is 40, 50, 60, 70 and 80 dB HL.
            air = air.Length > 0 ? air : new double[] { 40, 50, 60, 70, 80 };
            // The same air levels go in twice, as a corrected Conventional curve and as an
            // uncorrected Monaural curve.
            var dataSet = new AudiometryDataSet { Curve(ThresholdType.Threshold, AudioMode.Conventional, false, air), Curve(ThresholdType.Uncort, AudioMode.Monaural, false, air) };
            if (bone)
                dataSet.Add(Curve(ThresholdType.Threshold, AudioMode.Conventional, true, 20, 30, 40, 60, 50));
            return dataSet;
        }

        private static ITargetCalculator Create(FittingPrescriptionType type, AudiometryDataSet dataSet)
        {
            ITargetCalculator calculator = TargetCalculatorFactory.Create(type);
            // Settings are assigned before DataSet, the order used by every test here.
            calculator.Settings = new FittingSettings();
            calculator.DataSet = dataSet;
            return calculator;
        }

        /// <summary>
        /// Rounded to two decimals to match the InlineData values.
        /// </summary>
        private static double[] Values(IList<FittingPoint> points) => points.Select(p => Math.Round(p.Value, 2)).ToArray();

        /// <summary>
        /// Expected gains for air levels 40..80: half gain halves each threshold; Pogo1 takes 10 dB
        /// off at 250 Hz and 5 dB at 500 Hz; Pogo2 also adds half the excess over 65, e.g. 80 at
        /// 4000 Hz gives 40 + 7.5; Berger's values equal the thresholds divided by 2, 2, 1.6, 1.5
        /// and 1.9, and the bone curve raises them by 4 where the gap is 20, by 6 where it is 30,
        /// and not at 2000 Hz where it is 10.
        /// </summary>
        [Theory]
        [InlineData(FittingPrescriptionType.HalfGain, false, new double[] { 20, 25, 30, 35, 40 })]
        [InlineData(FittingPrescriptionType.Pogo1, false, new double[] { 10, 20, 30, 35, 40 })]
        [InlineData(FittingPrescriptionType.Pogo2, false, new double[] { 10, 20, 30, 37.5, 47.5 })]
        [InlineData(FittingPrescriptionType.Berger, false, new double[] { 20, 25, 37.5, 46.67, 42.11 })]
        [InlineData(FittingPrescriptionType.Berger, true, new double[] { 24, 29, 41.5, 46.67, 48.11 })]
        public void InsertionGainRules(FittingPrescriptionType type, bool bone, double[] expected)
        {
            // Every rule is checked on the left ear's REIG curve.
            IList<FittingPoint> target = Create(type, DataSet(bone)).CalculateTarget(Earside.Left, FittingCurveType.Reig);

            // Results stay on the audiogram's own five frequencies.
            Assert.Equal(s_frequencies, target.Select(p => p.Frequency));
            Assert.Equal(expected, Values(target));
        }

        [Fact]
        public void NalNl2TargetsNeedThresholds()
        {
            ITargetCalculator calculator = Create(FittingPrescriptionType.NalNl2, DataSet());

            // 19 bands, kept within the audiogram's 250..4000 Hz
            Assert.Equal(new[] { 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000 }, calculator.CalculateTarget(Earside.Left, FittingCurveType.Reig, 65).Select(p => p.Frequency));
            // The right ear has no thresholds, so no target is returned.
            Assert.Null(calculator.CalculateTarget(Earside.Right, FittingCurveType.Reig, 65));
            // With only a 250 Hz threshold the Tcc2ccGain target also comes back null.
            calculator.DataSet = DataSet(false, 40);
            Assert.Null(calculator.CalculateTarget(Earside.Left, FittingCurveType.Tcc2ccGain, 65));
            // A DSL curve type is outside what the NAL-NL2 calculator serves and throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => calculator.CalculateTarget(Earside.Left, FittingCurveType.DslNormalTarget, 65));
        }

        [Fact]
        public void NalNl2MeasuredCurvesReplacePredictedOnes()
        {
            ITargetCalculator calculator = Create(FittingPrescriptionType.NalNl2, DataSet());
            var updates = new List<IList<FittingCurveType>>();
            // Each TargetsUpdated event appends its changed-curve list, so updates.Count counts
            // events.
            calculator.TargetsUpdated += updates.Add;
            double[] Difference(FittingCurveType a, FittingCurveType b) => Values(calculator.CalculateTarget(Earside.Left, a, 65).Zip(calculator.CalculateTarget(Earside.Left, b, 65), (x, y) => new FittingPoint(x.Frequency, x.Value - y.Value)).ToList());
            // Predicted REUG requested without an input level and cut to 250..4000 Hz so that it
            // lines up with the REIG bands.
            double[] predictedReug = calculator.CalculateTarget(Earside.Left, FittingCurveType.PredictedReug).Where(p => p.Frequency >= 250 && p.Frequency <= 4000).Select(p => Math.Round(p.Value, 2)).ToArray();
            // Before any measurement, REAG minus REIG equals the predicted REUG.
            Assert.Equal(predictedReug, Difference(FittingCurveType.Reag, FittingCurveType.Reig));

            var reug = new List<GainPoint> { new GainPoint(250, 5), new GainPoint(1000, 5), new GainPoint(4000, 5) };
            var recd = new List<GainPoint> { new GainPoint(500, 8), new GainPoint(2000, 8), new GainPoint(8000, 8) };
            Assert.True(calculator.SetReug(Earside.Left, reug));
            Assert.True(calculator.SetRecd(Earside.Left, recd));
            // Setting an equal copy of the REUG already in place returns false and raises no
            // event, leaving two updates from the two real changes.
            Assert.False(calculator.SetReug(Earside.Left, reug.ToList()));
            Assert.Equal(2, updates.Count);

            // Flat measured values given at only three frequencies still give a constant 5 dB
            // REAG-minus-REIG difference at every band, and the 8 dB RECD sets the
            // REAG-minus-Tcc2ccGain difference.
            Assert.All(Difference(FittingCurveType.Reag, FittingCurveType.Reig), d => Assert.Equal(5, d));
            Assert.All(Difference(FittingCurveType.Reag, FittingCurveType.Tcc2ccGain), d => Assert.Equal(8, d));
        }

        [Fact]
        public void DslTargetsNeedThresholdsAndUseMeasuredRecd()
        {
            ITargetCalculator calculator = Create(FittingPrescriptionType.Dsl, DataSet());

            // DSL targets fall on the audiogram's five frequencies.
            Assert.Equal(s_frequencies, calculator.CalculateTarget(Earside.Left, FittingCurveType.DslNormalTarget, 65).Select(p => p.Frequency));
            Assert.Null(calculator.CalculateTarget(Earside.Right, FittingCurveType.DslNormalTarget, 65));
            // A measured RECD given only at 250 and 4000 Hz is reported as 6 dB at every target
            // point.
            Assert.True(calculator.SetRecd(Earside.Left, new List<GainPoint> { new GainPoint(250, 6), new GainPoint(4000, 6) }));
            Assert.All(calculator.CalculateTarget(Earside.Left, FittingCurveType.RECD, 65), p => Assert.Equal(6, p.Value, 6));
            // REIG is not a DSL curve and throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => calculator.CalculateTarget(Earside.Left, FittingCurveType.Reig, 65));
        }

        [Fact]
        public void CustomForwardsListedCurvesToItsDelegate()
        {
            var calculator = new CustomTargetCalculator(new List<FittingCurveType> { FittingCurveType.Reig });
            var settings = new FittingSettings();
            calculator.Settings = settings;
            // Before Calculate is assigned there is nothing to forward to, so the result is null.
            Assert.Null(calculator.CalculateTarget(Earside.Right, FittingCurveType.Reig, 50));
            // The delegate receives earside and level; the 51 below shows that Earside.Right
            // converts to 1.
            calculator.Calculate = (sender, earside, type, level) => new List<FittingPoint> { new FittingPoint(1000, level + (int)earside) };

            Assert.Equal(51, calculator.CalculateTarget(Earside.Right, FittingCurveType.Reig, 50).Single().Value);
            // Curve types missing from the constructor's list are not forwarded and return null.
            Assert.Null(calculator.CalculateTarget(Earside.Right, FittingCurveType.DslNormalTarget, 50));
            // FittingSettings returns the same object that was given to Settings.
            Assert.Same(settings, calculator.FittingSettings);
        }

        [Fact]
        public void EnsureRequiredPointsInterpolatesOnLogFrequency()
        {
            var probe = new Probe();
            var points = new List<(int freq, double level)> { (500, 10), (2000, 30), (8000, 50) };

            // Two points give null even though both required frequencies are present.
            Assert.Null(probe.Points(points.Take(2).ToList(), 500, 2000));
            // When every required frequency is already present, the same list instance is
            // returned.
            Assert.Same(points, probe.Points(points, 500, 2000, 8000));
            // Values are linear in log frequency at 10 dB per octave here: 1000 Hz sits between 10
            // and 30 at 20, 4000 Hz between 30 and 50 at 40, and 250 Hz, one octave below the
            // first point, is extended to 0.
            Assert.Equal(new[] { (250, 0d), (1000, 20d), (4000, 40d) }, probe.Points(points, 250, 1000, 4000).Select(p => (p.freq, Math.Round(p.level, 6))));
        }

        [Fact]
        public void EnsureRequiredThresholdsFillsMissingOnACopy()
        {
            var probe = new Probe();
            var curve = new AudiometryCurveData { new AudiometryDataPoint(500, 10, AudStatus.OK), new AudiometryDataPoint(2000, 30, AudStatus.OK) };

            // A curve that already holds all required frequencies comes back as the same instance.
            Assert.Same(curve, probe.Thresholds(curve, 500, 2000));
            // The missing 1000 Hz is filled at 20 dB, halfway on a log scale between 500 and 2000
            // Hz, in a copy; the original keeps its two points.
            AudiometryCurveData filled = probe.Thresholds(curve, 500, 1000, 2000);
            Assert.Equal(20, filled.Single(p => p.Frequency == 1000).Level, 6);
            Assert.Equal(2, curve.Count);
            curve.RemoveAt(1);
            // With the 2000 Hz point removed, one point remains and the result is null.
            Assert.Null(probe.Thresholds(curve, 500, 1000));
        }

        [Fact]
        public void MakeSplAudiogramAddsReddWithinItsRange()
        {
            var probe = new Probe();
            var curve = new AudiometryCurveData { new AudiometryDataPoint(250, 10, AudStatus.OK), new AudiometryDataPoint(1000, 20, AudStatus.OK), new AudiometryDataPoint(8000, 30, AudStatus.OK) };
            var redd = new List<GainPoint> { new GainPoint(500, 5), new GainPoint(2000, 15) };

            // Only curve frequencies inside the REDD range 500..2000 Hz are kept: 250 and 8000
            // drop out, and 1000 Hz gets 20 plus 10, the REDD value interpolated halfway between 5
            // and 15.
            Assert.Equal(new[] { (1000, 30d) }, probe.Spl(curve, redd).Select(p => (p.Frequency, Math.Round(p.Value, 6))));
            // An empty REDD list yields null.
            Assert.Null(probe.Spl(curve, new List<GainPoint>()));
        }

        [Fact]
        public void CalcXOverFrequenciesSplitsLogEvenly()
        {
            var probe = new Probe();
            var settings = new FittingSettings();
            // The left aid's two channels are used when no channel count is passed.
            settings.LeftHearingAidSettings.NumberOfChannels = 2;
            probe.Settings = settings;

            // Four channels give three crossovers, each about 2.82 times the one before, so the
            // bands are equal on a log scale.
            Assert.Equal(new[] { 398.8, 1124.7, 3171.7 }, probe.XOver(4).Select(f => Math.Round(f, 1)));
            // With null, the two-channel setting gives one crossover at 1124.7 Hz, the middle one
            // of the four-channel split, and includeZero puts 0 in front.
            Assert.Equal(new[] { 0, 1124.7 }, probe.XOver(null, true).Select(f => Math.Round(f, 1)));
            // Zero channels give no crossovers.
            Assert.Empty(probe.XOver(0));
        }

        [Fact]
        public void NestedSuppressUpdatesOnLastRelease()
        {
            var probe = new Probe();
            // Suppression nests: two holds need two releases before targets are updated.
            probe.Suppress(true);
            probe.Suppress(true);
            probe.Suppress(false);
            Assert.True(probe.IsSuppressed);
            Assert.Equal(0, probe.Updates);
            probe.Suppress(false);
            // An extra release adds no further update.
            probe.Suppress(false);
            Assert.Equal(1, probe.Updates);
            probe.Suppress(true);
            // Releasing with false as the second argument ends suppression without an update.
            probe.Suppress(false, false);
            Assert.False(probe.IsSuppressed);
            Assert.Equal(1, probe.Updates);
        }

        [Fact]
        public void HearingAidChangesUpdateTargetsUntilDisposed()
        {
            var probe = new Probe();
            var settings = new FittingSettings();
            // Assigning Settings updates once, and changing the left aid's vent updates again,
            // giving two.
            probe.Settings = settings;
            HearingAidSettings first = settings.LeftHearingAidSettings;
            first.VentSize = HiVentTypes.Ventout3;
            Assert.Equal(2, probe.Updates);

            // Replacing the left aid, then changing both the detached first object and the new
            // one, adds only one update in total.
            settings.LeftHearingAidSettings = new HearingAidSettings();
            first.VentSize = HiVentTypes.Ventout4;
            settings.LeftHearingAidSettings.Tubing = HiTubing.Slim_T_HA;
            Assert.Equal(3, probe.Updates);

            // After Dispose, changes to the settings no longer update targets.
            probe.Dispose();
            settings.LeftHearingAidSettings.Tubing = HiTubing.UltraSlim;
            Assert.Equal(3, probe.Updates);
        }
    }
}
