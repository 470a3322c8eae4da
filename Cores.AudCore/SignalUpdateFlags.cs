using System;

namespace Cores.AudCore
{
    /// <summary>What changed since the audiometer last passed its state to the engine.</summary>
    [Flags]
    public enum SignalUpdateFlags
    {
        None = 0,
        SignalType = 1,
        Frequency = 2,
        Level = 4,
        Output = 8,
        Input = 16,
        Equalization = 32,
        Compression = 64,
        All = 127,
    }
}
