/*
 * Maps each fitting prescription type to its calculator and returns a fresh instance on every
 * call.
 */
using System;

using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.TargetCalculator
{
	/// <summary>
	/// Creates the calculator of a prescription. External rules use a CustomTargetCalculator.
	/// </summary>
	public static class TargetCalculatorFactory
	{
		/// <summary>
		/// Only six values are mapped. Any other value, including an undefined cast, throws
		/// ArgumentOutOfRangeException naming fittingType.
		/// </summary>
		public static ITargetCalculator Create( FittingPrescriptionType fittingType ) => fittingType switch
		{
			FittingPrescriptionType.HalfGain => new HalfGainTargetCalculator(),
			FittingPrescriptionType.Pogo1 => new Pogo1TargetCalculator(),
			FittingPrescriptionType.Pogo2 => new Pogo2TargetCalculator(),
			FittingPrescriptionType.Berger => new BergerTargetCalculator(),
			FittingPrescriptionType.NalNl2 => new NalNl2TargetCalculator(),
			FittingPrescriptionType.Dsl => new DslTargetCalculator(),
			_ => throw new ArgumentOutOfRangeException( nameof( fittingType ) )
		};
	}
}
