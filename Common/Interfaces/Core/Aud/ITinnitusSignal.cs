using System;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
    public interface ITinnitusSignal : IDisposable
    {
        int Frequency { get; set; }

        double Level { get; set; }

        double GetMaxLevel(Earside earside);

        /// <summary>The signal's level relative to the channel level (0 or below).</summary>
        double GetLevelOffset(Earside earside);
    }
}
