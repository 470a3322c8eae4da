using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Interfaces.Data.Aud.Audiometry
{
    /// <summary>The curves an audiogram graph draws: the current ones and those of overlaid earlier sessions.</summary>
    public interface IAudiometryDataViewModel
    {
        IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels { get; }

        IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels { get; }
    }
}
