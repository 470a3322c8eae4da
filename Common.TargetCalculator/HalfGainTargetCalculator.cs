/*
 * Builds half-gain insertion gain targets by taking each usable audiogram point at or below 8000
 * Hz and halving its level, so a 50 dB threshold at 1000 Hz gives 25 dB of gain. Returns null when
 * no dataset or common audiogram is available and an empty list when no point qualifies. No
 * frequency corrections or lower bound are applied.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.TargetCalculator
{
    /// <summary>
    /// Target calculator for the 1/2 Gain (reig) prescription method
    /// </summary>
    internal class HalfGainTargetCalculator : BaseReigTargetCalculator
    {
        public override FittingPrescriptionType FittingType => FittingPrescriptionType.HalfGain;

        protected override IList<FittingPoint> CalculateTargetREIG(Earside earside)
        {
            if (m_dataSet == null) { return null; }

            var commonAudiogram = GetCommonAudiogram(earside);
            if (commonAudiogram == null) { return null; }

            var audioPoints = commonAudiogram.Where(point => point.Status.CanUseForFitting() && point.Frequency <= 8000);
            if (audioPoints == null) { return null; }
            var halfGainPoints = audioPoints.Select(point => new FittingPoint(point.Frequency, point.Level / 2));
            if (halfGainPoints == null) { return null; }

            return halfGainPoints.ToList();
        }
    }
}
