using System.Collections.Generic;

namespace Common.Interfaces.Enums
{
    /// <summary>Orders ears as the graphs show them: Left, Right (Right first if switchDualGraphs), then the rest.</summary>
    public class EarsideComparer : IComparer<Earside>
    {
        private readonly bool m_switchDualGraphs;

        public EarsideComparer(bool switchDualGraphs)
        {
            m_switchDualGraphs = switchDualGraphs;
        }

        public int Compare(Earside x, Earside y)
        {
            return Rank(x).CompareTo(Rank(y));
        }

        private int Rank(Earside earside)
        {
            return earside.IsSingleSide() && m_switchDualGraphs ? 1 - (int)earside : (int)earside;
        }
    }
}
