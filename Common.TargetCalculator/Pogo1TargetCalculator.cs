using System.Collections.Generic;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.TargetCalculator
{
    /// <summary>
    /// Target calculator for the POGO I prescriptive fitting method
    /// </summary>
    internal class Pogo1TargetCalculator : BaseReigTargetCalculator
    {
        public override FittingPrescriptionType FittingType => FittingPrescriptionType.Pogo1;

        /// <summary>
        /// Calculate the 'REIG' values
        /// </summary>
        protected override IList<FittingPoint> CalculateTargetREIG(Earside earside)
        {
            var audiometryCurveData = GetCommonAudiogram(earside);
            if (audiometryCurveData == null) { return null; }

            var result = new List<FittingPoint>();
            foreach (var item in audiometryCurveData)
            {
                if (item.Status.CanUseForFitting() && item.Frequency <= 8000)
                {
                    var gain = item.Level / 2;
                    switch (item.Frequency)
                    {
                        case 250:
                            gain -= 10; // 250 Hz – 10 dB
                            break;

                        case 500:
                            gain -= 5; // 500 Hz – 5 dB
                            break;
                    }

                    // Low thresholds can go negative after the correction: 10 dB at 250 Hz gives 5
                    // - 10 = -5, which is clamped to 0.
                    if (gain < 0)
                    {
                        gain = 0;
                    }

                    result.Add(new FittingPoint(item.Frequency, gain));
                }
            }
            return result;
        }
    }
}
