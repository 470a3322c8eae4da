/*
 * Computes a Berger Reig target. Each usable threshold in the ear's common audiogram at a listed
 * frequency is divided by a per-frequency factor. It is then raised by a fifth of the air-bone gap
 * when a usable bone-conduction threshold shows a gap larger than 15 dB, and clamped at 0.
 * Frequencies outside the table are skipped, and a missing data set or audiogram yields null.
 */
using System.Collections.Generic;
using System.Linq;
using Seldavex.MvvmTools.Converters;

using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

using Common.Data.Aud.Audiometry;

namespace Common.TargetCalculator
{
	class BergerTargetCalculator : BaseReigTargetCalculator
	{
		public override FittingPrescriptionType FittingType => FittingPrescriptionType.Berger;

		protected override IList<FittingPoint> CalculateTargetREIG( Earside earside )
		{
			if ( m_dataSet == null )
			{
				return null;
			}

			// The bone curve is the first Threshold curve for this ear with a bone transducer; it
			// is optional, and without it no gap term is added.
			AudiometryCurveData commonBoneConductionCurve = m_dataSet.FirstOrDefault( n => n.TransducerData?.Transducer?.Type == TransducerType.Bone &&
																						   n.Earside == earside &&
																						   n.ThresholdType == ThresholdType.Threshold );

			AudiometryCurveData audiogram = GetCommonAudiogram( earside );

			if ( audiogram == null )
			{
				return null;
			}

			List<FittingPoint> result = new();

			foreach ( AudiometryDataPoint dataPoint in audiogram )
			{
				if ( !dataPoint.Status.CanUseForFitting() )
				{
					continue;
				}

				double gain = dataPoint.Level;

				// For example, 50 dB at 500 Hz gives 25, and 50 dB at 1000 Hz gives 31.25; 2500 Hz
				// shares the 1.6 divisor with 1000 and 1500 Hz.
				switch ( dataPoint.Frequency )
				{
					case 125:
					case 250:
					case 500:
						gain /= 2;
						break;
					case 750:
						gain /= 1.8;
						break;
					case 1000:
					case 1500:
						gain /= 1.6;
						break;
					case 2000:
						gain /= 1.5;
						break;
					case 2500:
						gain /= 1.6;
						break;
					case 3000:
						gain /= 1.7;
						break;
					case 4000:
					case 5000:
						gain /= 1.9;
						break;
					case 6000:
					case 8000:
						gain /= 2;
						break;

					default:
						// Skips the point, so a frequency without a divisor produces no target
						// point.
						continue;
				}

				AudiometryDataPoint boneConductionDataPoint = commonBoneConductionCurve?.FirstOrDefault( n => n.Frequency == dataPoint.Frequency );

				if ( boneConductionDataPoint != null && boneConductionDataPoint.Status.CanUseForFitting() )
				{
					// Example: air 60, bone 20 gives (60 - 20) / 5 = 8 (> 3), added to gain 60/1.5 = 40
					// at 2000 Hz for 48.
					double airBoneGapTerm = ( dataPoint.Level - boneConductionDataPoint.Level ) / 5;
					if ( airBoneGapTerm > 3 )
					{
						gain += airBoneGapTerm;
					}
				}

				// Only a negative threshold can fall below 0 here; for example, -10 dB at 1000 Hz
				// gives -6.25, which is stored as 0.
				if ( gain < 0 )
				{
					gain = 0;
				}

				result.Add( new FittingPoint( dataPoint.Frequency, gain ) );
			}

			return result;
		}
	}
}
