namespace Common.Interfaces.Enums
{
    /// <summary>Stored by name.</summary>
    public enum ModuleId
    {
        Aud,
        VROA,
    }
}
