// Stand-in for the DSL v5/v6 prescription library (DSLmio.dll and its wrapper): the members DslTargetCalculator calls.
// Targets are real-ear SPL at the audiogram frequencies from plain rules: NAL-R insertion gain + REUG = aided gain;
// aided speech = long-term average speech spectrum + aided gain; thresholds in SPL = dB HL + earphone RETSPL + RECD.
// A measured RECD/REUG, when given, replaces the average one. Bone thresholds are kept and not used.
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.Fitting
{
    public class DslWrapper
    {
        public string ApplicationInstallPath { get; set; }

        public FittingSettings PrescriptionSetting { get; set; }

        public IList<GainPoint> ACAudiogram { get; set; }

        public IList<GainPoint> BCAudiogram { get; set; }

        public IList<GainPoint> UCLAudiogram { get; set; }

        public IList<GainPoint> RECDValues { get; set; }

        public IList<GainPoint> REUGValues { get; set; }

        public IList<GainPoint> PredictedRECDValues => EarTables.Frequencies19.Select(f => new GainPoint(f, EarTables.Recd(f))).ToList();

        public IList<GainPoint> PredictedREUGValues => EarTables.Frequencies19.Select(f => new GainPoint(f, EarTables.Reur(f))).ToList();

        public IList<GainPoint> ACAudiogramInSPL => InSpl(ACAudiogram);

        public IList<GainPoint> UCLAudiogramInSPL => InSpl(UCLAudiogram);

        /// <returns>dB SPL at the frequencies of the air conduction audiogram; null without one</returns>
        public IList<FittingPoint> GetTargetCurve(Earside earside, FittingCurveType curveType, int inputLevel)
        {
            if (ACAudiogram == null || ACAudiogram.Count == 0)
                return null;
            double h500 = EarTables.At(ACAudiogram, 500), h1000 = EarTables.At(ACAudiogram, 1000), h2000 = EarTables.At(ACAudiogram, 2000);
            return ACAudiogram.Select(p =>
            {
                double reug = Reug(p.Frequency);
                double reag = EarTables.NalR(h500, h1000, h2000, p.Gain, p.Frequency) + reug;
                switch (curveType)
                {
                    case FittingCurveType.DslSoftTarget:
                        return new FittingPoint(p.Frequency, EarTables.Speech(p.Frequency, 55) + reag);
                    case FittingCurveType.DslNormalTarget:
                        return new FittingPoint(p.Frequency, EarTables.Speech(p.Frequency, 65) + reag);
                    case FittingCurveType.RECD:
                        return new FittingPoint(p.Frequency, Recd(p.Frequency));
                    case FittingCurveType.REUG:
                        return new FittingPoint(p.Frequency, reug);
                    case FittingCurveType.OpenEar:
                        return new FittingPoint(p.Frequency, EarTables.Speech(p.Frequency, inputLevel) + reug);
                    case FittingCurveType.HalfGain:
                        return new FittingPoint(p.Frequency, EarTables.Speech(p.Frequency, inputLevel) + p.Gain / 2 + reug);
                    case FittingCurveType.HL90:
                        return new FittingPoint(p.Frequency, 90 + reag);
                    default:
                        return new FittingPoint(p.Frequency, EarTables.Speech(p.Frequency, inputLevel) + reag);
                }
            }).ToList();
        }

        private double Recd(double frequency) => RECDValues?.Count > 0 ? EarTables.At(RECDValues, frequency) : EarTables.Recd(frequency);

        private double Reug(double frequency) => REUGValues?.Count > 0 ? EarTables.At(REUGValues, frequency) : EarTables.Reur(frequency);

        private IList<GainPoint> InSpl(IList<GainPoint> audiogram)
        {
            return audiogram?.Count > 0 ? audiogram.Select(p => new GainPoint(p.Frequency, p.Gain + EarTables.Retspl(p.Frequency) + Recd(p.Frequency))).ToList() : null;
        }
    }
}
