/*
 * Target calculator whose results come from a caller-supplied Calculate delegate, invoked with
 * this instance, the ear, the curve type and the input level for the eight listed curve types;
 * other types, or no delegate, give null.
 */
using System.Collections.Generic;

using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.TargetCalculator
{
	public class CustomTargetCalculator : BaseTargetCalculator, ICustomTargetCalculator
	{
		public CustomTargetCalculator( IList<FittingCurveType> supportedCurveTypes) : base( supportedCurveTypes )
		{
		}

		public override FittingPrescriptionType FittingType => FittingPrescriptionType.External;

		#region ICustomTargetCalculator implementation
		/// <summary>
		/// new hides the base Name: through a CustomTargetCalculator reference it is this settable
		/// value, and through a BaseTargetCalculator reference it is the localized FittingType
		/// name.
		/// </summary>
		public new string Name { get; set; }

		public ICustomTargetCalculator.CalculateDelegate Calculate { get; set; }

		/// <summary>
		/// Calculate the target of the given type
		/// </summary>
		/// <param name="earside">earside for which to calculate the target</param>
		/// <param name="fittingCurveType">Type of fitting curve</param>
		/// <param name="inputLevel">IR input level</param>
		/// <returns>Calculated target points</returns>
		public override IList<FittingPoint> CalculateTarget( Earside earside, FittingCurveType fittingCurveType, int inputLevel = 0 )
		{
			switch ( fittingCurveType )
			{
				case FittingCurveType.REOG:
				case FittingCurveType.Reig:
				case FittingCurveType.Reag:
				case FittingCurveType.RECD:
				case FittingCurveType.Reag2Ao:
				case FittingCurveType.RESS:
				case FittingCurveType.IRIG:
				case FittingCurveType.IRSS:
					return Calculate?.Invoke( this, earside, fittingCurveType, inputLevel );
			
				default:
					return null;
			}
		}
		
		/// <summary>
		/// Plain auto-property, so the base setter never runs: no settings handlers are attached
		/// and assigning does not call UpdateTargets, while FittingSettings still reads this value.
		/// </summary>
		public override Interfaces.Setup.ISettings Settings { get; set; }

		protected override void UpdateHearingAidSetting()
		{
		}
		#endregion
	}
}
