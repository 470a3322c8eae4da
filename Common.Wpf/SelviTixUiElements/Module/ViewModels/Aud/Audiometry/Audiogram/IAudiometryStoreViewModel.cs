using Common.Interfaces.Enums;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram
{
    /// <summary>A test that stores the current signal as an audiogram point.</summary>
    public interface IAudiometryStoreViewModel
    {
        void StorePoint(AudStatus status);
    }
}
