namespace Common.Interfaces.Enums
{
    /// <summary>Stored by number and by name; Invalid must stay 0.</summary>
    public enum TestId
    {
        Invalid = 0,
        Aud = 1,
        TradVisualReinforcementAudiometry = 2,
        VraScreening = 3,
    }
}
