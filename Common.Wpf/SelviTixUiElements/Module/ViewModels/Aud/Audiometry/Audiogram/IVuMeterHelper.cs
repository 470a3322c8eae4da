namespace Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram
{
    /// <summary>What a graph's input meter needs of its test.</summary>
    public interface IVuMeterHelper
    {
        bool IsDeviceConnected { get; }
    }
}
