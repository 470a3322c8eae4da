namespace Modules.VROAModule.ViewModels.Setup
{
    /// <summary>Settings of one VRA test.</summary>
    public interface IVRASettings
    {
    }
}
