namespace Common.Interfaces.Enums
{
    /// <summary>Left and Right are used as channel and array indexes (0 and 1).</summary>
    public enum Earside
    {
        Left = 0,
        Right = 1,
        Binaural = 2,
        Other = 3,
        Undefined = 4,
    }
}
