/*
 * Provides the shared dispatch for calculators that produce only a Reig target. The constructor
 * registers Reig as the sole supported curve type, and CalculateTarget forwards that type to the
 * subclass's CalculateTargetREIG.
 */
using System.Collections.Generic;

using Seldavex.MvvmTools.Math;

using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.TargetCalculator
{
	abstract class BaseReigTargetCalculator : BaseTargetCalculator
	{
		public BaseReigTargetCalculator() : base( new List<FittingCurveType>() { FittingCurveType.Reig } )
		{
		}

		public override IList<FittingPoint> CalculateTarget( Earside earside, FittingCurveType fittingCurveType, int inputLevel )
		{
			switch ( fittingCurveType )
			{
				case FittingCurveType.Reig:
					// inputLevel is not passed on, so a Reig target depends only on the earside
					// and the subclass's data; any other curve type gives null.
					return CalculateTargetREIG( earside );

				default:
					return null;
			}
		}

		protected abstract IList<FittingPoint> CalculateTargetREIG( Earside earside );
	}
}
