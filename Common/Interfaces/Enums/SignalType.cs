namespace Common.Interfaces.Enums
{
    /// <summary>Tone sorts before Narrowband.</summary>
    public enum SignalType
    {
        Tone,
        Narrowband,
        Wave,
    }
}
