/*
 * A target calculator whose name and calculation are supplied at run time through a settable
 * delegate, which receives the calculator itself.
 */
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Targets
{
    public interface ICustomTargetCalculator : ITargetCalculator
    {
        delegate IList<FittingPoint> CalculateDelegate(ICustomTargetCalculator sender, Earside earside, FittingCurveType fittingCurveType, int inputLevel);

        new string Name { get; set; }

        CalculateDelegate Calculate { get; set; }
    }
}
