/*
 * Backs the patient audiogram window. Curves from the assigned AudiometryDataSet flow through a
 * filtered collection and then a converter collection, which wraps each curve in an
 * AudiogramCurveViewModel for binding. Three graph view models cover the left, right and binaural
 * sides. Overlay sessions come from an AudiometrySessionOverlayController, whose property changes
 * are re-raised as this object's own. ShowAudiograms pushes a hide flag to every graph, and
 * Dispose detaches the data set and disposes the controller and graphs.
 */
namespace Modules.AudModule.ViewModels.Tone
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media;
    using BaseModule.ViewModels.Aud;
    using Common.Config.TestSettings;
    using Common.Config.TestSettings.Aud;
    using Common.Config.TestSettings.Aud.ToneAudiometry;
    using Common.Data.Aud.Audiometry;
    using Common.Data.Tinnitus;
    using Common.Interfaces.Data;
    using Common.Interfaces.Data.Aud.Audiometry;
    using Common.Interfaces.Enums;
    using Common.Interfaces.ModuleInterface;
    using Common.SelviTixUiElements.Module.ViewModels.Aud;
    using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
    using Seldavex.MvvmTools.Collections;
    using Seldavex.MvvmTools.Collections.Interfaces;
    using Seldavex.MvvmTools.Helpers.Implementations;
    using Seldavex.MvvmTools.Helpers.Interfaces;
    using Views.Tone;
    using AudiometryCurveData = Common.Data.Aud.Audiometry.AudiometryCurveData;
    using ISession = Common.Interfaces.Data.ISession;
    using IDataSet = Common.Interfaces.Data.IDataSet;

    public class PatientAudiogramViewModel : SimpleBaseViewModel, IWindowViewModel, IAudiometryDataViewModel
    {
        /// <summary>
        /// Order fixed in the constructor: index 0 is left, 1 is right and 2 is binaural;
        /// LeftAudiogram, RightAudiogram and BothAudiogram read these indexes.
        /// </summary>
        private readonly AudiogramGraphViewModel[] m_audiogramGraphViewModels;

        /// <summary>
        /// Its base collection is whatever DataSet currently holds, and it feeds the converter
        /// collection below.
        /// </summary>
        private readonly FilteredObservableCollection<AudiometryCurveData> m_filteredAudiogramCurveData;

        /// <summary>
        /// Maps each curve of the filtered collection through CreateAudiogramCurveViewModel.
        /// </summary>
        private readonly ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel>
            m_audiogramCurveViewModels;

        public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels { get { return m_audiogramCurveViewModels; } }

        private AudiometrySessionOverlayController m_sessionOverlayController;

        /// <summary>
        /// Delegates to the overlay controller; change notifications from the controller are
        /// forwarded under the same names, so bindings on these properties refresh.
        /// </summary>
        public IList<AudiometrySessionOverlayViewModel> OverlaySessionViewModels
        {
            get { return m_sessionOverlayController.OverlaySessionViewModels; }
        }

        public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels
        {
            get { return m_sessionOverlayController.OverlayAudiogramCurveViewModels; }
        }

        private readonly AudioSymbolsViewModel m_audioSymbolsViewModel;

        public IObservableCollection<TinnitusPoint> TinnitusPoints { get; }

        public AudSettings AudSettings { get; }

        public GeneralSettings GeneralSettings { get; }

        public AudiometryViewSettings AudiometryViewSettings { get { return AudSettings.PatientViewSettings; } }

        public AudiogramGraphViewModel LeftAudiogram { get { return m_audiogramGraphViewModels[0]; } }

        public AudiogramGraphViewModel RightAudiogram { get { return m_audiogramGraphViewModels[1]; } }

        public AudiogramGraphViewModel BothAudiogram { get { return m_audiogramGraphViewModels[2]; } }

        public AudioSymbolsViewModel AudioSymbolsViewModel { get { return m_audioSymbolsViewModel; } }

        private AudiometryDataSet m_dataSet;
        public AudiometryDataSet DataSet
        {
            get { return m_dataSet; }
            set
            {
                // Only a real change rewires the filtered collection and the overlay controller to
                // the new data set.
                if (SetProperty(value, ref m_dataSet))
                {
                    m_filteredAudiogramCurveData.BaseObservableCollection = m_dataSet;

                    if (m_sessionOverlayController != null) m_sessionOverlayController.DataSet = m_dataSet;
                }
            }
        }

        protected readonly IModuleController m_moduleController;

        private readonly List<Color> m_overlayColors;

        public PatientAudiogramViewModel(IModuleController moduleController)
        {
            m_moduleController = moduleController;
            // Both settings objects are fetched once here and held for the view model's lifetime.
            AudSettings = moduleController.SettingsManager.GetSetting<AudSettings>();
            GeneralSettings = moduleController.SettingsManager.GetSetting<GeneralSettings>();
            TinnitusPoints = new AsyncObservableCollection<TinnitusPoint>();
            m_audioSymbolsViewModel = new AudioSymbolsViewModel();
            m_filteredAudiogramCurveData = new FilteredObservableCollection<AudiometryCurveData>();
            // Built on the filtered collection before any data set is assigned, so it stays empty
            // until DataSet is set.
            m_audiogramCurveViewModels = new ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel>(m_filteredAudiogramCurveData, CreateAudiogramCurveViewModel);
            m_sessionOverlayController = new AudiometrySessionOverlayController(moduleController);
            // Re-raises each controller property change under the same name on this view model.
            m_sessionOverlayController.PropertyChanged += (sender, args) => OnPropertyChanged(args.PropertyName);
            // Each graph receives this view model; the order matches the indexes used by the side
            // properties.
            m_audiogramGraphViewModels = new[] { new AudiogramGraphViewModel(Earside.Left, this), new AudiogramGraphViewModel(Earside.Right, this), new AudiogramGraphViewModel(Earside.Binaural, this) };
            // Runs after the graphs exist. Because the field starts false, setting true counts as
            // a change, so each graph gets HideAudiogramCurves = false.
            ShowAudiograms = true;
        }

        private bool m_showAudiograms;

        private void UpdateShowAudiograms()
        {
            foreach (var viewModel in m_audiogramGraphViewModels)
            {
                // Entries are null after Dispose, so later changes to ShowAudiograms skip them.
                if (viewModel == null) continue;

                viewModel.HideAudiogramCurves = !ShowAudiograms;
            }
        }

        public bool ShowAudiograms
        {
            get { return m_showAudiograms; }
            set
            {
                if (SetProperty(value, ref m_showAudiograms))
                {
                    UpdateShowAudiograms();
                }
            }
        }

        public Type WindowsType { get { return typeof(PatientAudiogramView); } }
        public override void Dispose()
        {
            // Detaches the data set from the filtered collection.
            if (m_filteredAudiogramCurveData != null) m_filteredAudiogramCurveData.BaseObservableCollection = null;

            if (m_sessionOverlayController != null) m_sessionOverlayController.Dispose();

            // Each graph is disposed and its slot cleared; the null-conditional call lets a second
            // Dispose pass over cleared slots.
            for (int i = 0; i < m_audiogramGraphViewModels.Length; i++)
            {
                m_audiogramGraphViewModels[i]?.Dispose();
                m_audiogramGraphViewModels[i] = null;
            }
        }

        AudiogramCurveViewModel CreateAudiogramCurveViewModel(AudiometryCurveData curve)
        {
            // Each curve view model gets the audiology settings and the patient view settings
            // taken from them.
            return new AudiogramCurveViewModel(curve, AudSettings, AudiometryViewSettings);
        }
    }
}
