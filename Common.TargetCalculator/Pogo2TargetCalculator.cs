using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.TargetCalculator
{
    /// <summary>
    /// Target calculator for the POGO II prescriptive fitting method
    /// </summary>
    internal class Pogo2TargetCalculator : BaseReigTargetCalculator
    {
        public override FittingPrescriptionType FittingType => FittingPrescriptionType.Pogo2;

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
                    // At or below 65 dB the extra term is zero, so 60 dB at 500 Hz gives 30 - 5 =
                    // 25. Above 65 dB, each further decibel raises the gain by about one decibel
                    // rather than half.
                    var gain = (item.Level / 2) + (Math.Max(0, item.Level - 65) / 2);
                    switch (item.Frequency)
                    {
                        case 250:
                            gain -= 10; // 250 Hz - 10 dB
                            break;

                        case 500:
                            gain -= 5; // 500 Hz - 5 dB
                            break;
                    }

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
