namespace Common.Interfaces.Setup
{
    /// <summary>Marker of a settings object handed to a calculator or a module.</summary>
    public interface ISettings
    {
    }
}
