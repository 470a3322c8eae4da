/*
 * Pairs a legend entry with the curve view model it labels, and that reference is fixed at
 * construction.
 */
namespace Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram
{
    /// <summary>One legend entry: the curve it names.</summary>
    public class AudiogramLegendViewModel
    {
        public AudiogramLegendViewModel(AudiogramCurveViewModel audiogramCurveViewModel)
        {
            AudiogramCurveViewModel = audiogramCurveViewModel;
        }

        public AudiogramCurveViewModel AudiogramCurveViewModel { get; }
    }
}
