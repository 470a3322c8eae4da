using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Common.Interfaces.Data.Aud.Audiometry;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram
{
    /// <summary>
    /// One audiogram graph: the curves of its ear (the binaural graph takes every ear; binaural curves show on
    /// every graph), the current ones unless hidden, then the overlaid ones.
    /// </summary>
    public class AudiogramGraphViewModel : PropertyChangeHelper, IDisposable
    {
        private readonly IAudiometryDataViewModel m_dataViewModel;
        private bool m_hideAudiogramCurves;

        public AudiogramGraphViewModel(Earside earside, IAudiometryDataViewModel dataViewModel)
        {
            Earside = earside;
            m_dataViewModel = dataViewModel;
            m_dataViewModel.AudiogramCurveViewModels.CollectionChanged += OnCurvesChanged;
            m_dataViewModel.OverlayAudiogramCurveViewModels.CollectionChanged += OnCurvesChanged;
        }

        /// <summary>A test's graph: the same curves; the test stores its points and reads its input itself.</summary>
        public AudiogramGraphViewModel(Earside earside, IAudiometryDataViewModel dataViewModel, IAudiometryStoreViewModel storeViewModel, IVuMeterHelper vuMeterHelper) : this(earside, dataViewModel)
        {
        }

        public Earside Earside { get; }

        public bool HideAudiogramCurves
        {
            get { return m_hideAudiogramCurves; }
            set { SetProperty(value, ref m_hideAudiogramCurves, () => OnPropertyChanged(nameof(Curves))); }
        }

        public IList<AudiogramCurveViewModel> Curves
        {
            get
            {
                var curves = HideAudiogramCurves ? Enumerable.Empty<AudiogramCurveViewModel>() : m_dataViewModel.AudiogramCurveViewModels;
                return curves.Concat(m_dataViewModel.OverlayAudiogramCurveViewModels)
                    .Where(c => Earside == Earside.Binaural || c.Earside == Earside || c.Earside == Earside.Binaural).ToList();
            }
        }

        private void OnCurvesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Curves));
        }

        public void Dispose()
        {
            m_dataViewModel.AudiogramCurveViewModels.CollectionChanged -= OnCurvesChanged;
            m_dataViewModel.OverlayAudiogramCurveViewModels.CollectionChanged -= OnCurvesChanged;
        }
    }
}
