/*
 * Shows a client's earlier sessions as overlays on an audiogram. It builds one overlay view model
 * for each past session that holds non-empty data for the test, gives each a colour in turn, and
 * gathers the curves of visible overlays into one shared collection for drawing. The overlay list
 * is built lazily by LoadOverlaySessions and rebuilt by UpdateSessions, which also runs when
 * DataSet changes to a new value. Overlays report visibility and highlight changes through
 * PropertyChanged, and the controller applies them to the shared curves. Each overlay's copy
 * command calls back into CopyToCurrent, which writes cloned curves into DataSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Common.Config;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.BaseModule.ViewModels.Aud
{
    public class AudiometrySessionOverlayController : PropertyChangeHelper, IDisposable
    {
        protected readonly ModuleId m_moduleId;
        protected readonly TestId m_testId;
        protected readonly IModuleController m_moduleController;
        protected readonly AudSettings m_audSettings;
        protected AudiometryDataSet m_dataSet;
        protected IList<AudiometrySessionOverlayViewModel> m_overlaySessionViewModels;
        /// <summary>
        /// Palette used in order by LoadOverlaySessions; with six colours the seventh session gets
        /// the first colour again.
        /// </summary>
        protected readonly List<Color> m_overlayColors = new List<Color> {
            Colors.LightSeaGreen,
Colors.DarkSalmon,
Colors.LightCoral,
Colors.CornflowerBlue,
Colors.MediumTurquoise,
Colors.Peru
        };

        #region Constructors

        public AudiometrySessionOverlayController(ModuleId moduleId, TestId testId, IModuleController moduleController)
        {
            m_moduleId = moduleId;
            m_testId = testId;
            m_moduleController = moduleController;
            m_audSettings = moduleController.SettingsManager.GetSetting<AudSettings>();
        }

        public AudiometrySessionOverlayController(IModuleController moduleController) : this(ModuleId.Aud, TestId.Aud, moduleController)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Null until LoadOverlaySessions first runs, and null again after Dispose.
        /// </summary>
        public IList<AudiometrySessionOverlayViewModel> OverlaySessionViewModels => m_overlaySessionViewModels;

        /// <summary>
        /// Holds the curves of every overlay whose IsVisible is true; only the PropertyChanged
        /// handler adds or removes entries, and it is cleared on each reload.
        /// </summary>
        protected readonly IObservableCollection<AudiogramCurveViewModel> m_overlayAudiogramCurveViewModels = new AsyncObservableCollection<AudiogramCurveViewModel>();
        public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels => m_overlayAudiogramCurveViewModels;

        public AudSettings AudSettings => m_audSettings;

        public AudiometryViewSettings AudiometryViewSettings => AudSettings.AudiometryViewSettings;

        public AudiometryDataSet DataSet
        {
            get => m_dataSet;
            set
            {
                // SetProperty returns true only on a real change, so assigning the same data set
                // again does not rebuild the overlays.
                if (SetProperty(value, ref m_dataSet)) UpdateSessions();
            }
        }
        #endregion

        #region Public Methods
        public void ToggleSession(int index)
        {
            // Loading first lets a toggle work before anything else has built the list; an index
            // at or past Count is ignored.
            LoadOverlaySessions();
            // Flipping IsShown makes the overlay recompute IsVisible, and that change notice
            // reaches the handler below, which adds or removes the overlay's curves.
            if (m_overlaySessionViewModels.Count > index) m_overlaySessionViewModels[index].IsShown = !m_overlaySessionViewModels[index].IsShown;
        }

        public void UpdateSessions()
        {
            m_overlayAudiogramCurveViewModels.Clear();
            // Setting the list to null is what makes LoadOverlaySessions rebuild it; while it is
            // not null, loading returns at once. The old overlays are disposed first.
            m_overlaySessionViewModels?.ToList().ForEach(viewModel => viewModel.Dispose());
            m_overlaySessionViewModels = null;
            LoadOverlaySessions();
            OnPropertyChanged(nameof(OverlaySessionViewModels));
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Subclasses override this to supply their own overlay type; the base version takes the
        /// test id and settings from the controller's fields and passes CopyToCurrent as the copy
        /// callback.
        /// </summary>
        protected virtual AudiometrySessionOverlayViewModel CreateAudiometrySessionOverlayViewModel(ISession session, TestId testId, AudSettings audSettings)
        {
            return new AudiometrySessionOverlayViewModel(session, m_testId, m_audSettings, CopyToCurrent);
        }

        protected virtual void LoadOverlaySessions()
        {
            // The null check and the new empty list are both set under the lock, so only one
            // caller fills the list; other callers return at once, even while it is still being
            // filled.
            lock (this)
            {
                if (m_overlaySessionViewModels != null) return;

                m_overlaySessionViewModels = new List<AudiometrySessionOverlayViewModel>();
            }

            m_overlayAudiogramCurveViewModels.Clear();
            // With no selected client the list stays empty but not null, so nothing more is loaded
            // until UpdateSessions resets it.
            if (m_moduleController.Database.SelectedClient == null) return;

            var colorIndex = 0;
            // The session open now for this module is left out of the overlays; First throws if
            // the controller has no session for this module.
            var currentAudSession = m_moduleController.Sessions.First(s => s.ModuleId == m_moduleId);
            // Keeps past sessions of this module whose first data set for the test has at least
            // one curve, newest first, so the most recent session gets the first colour.
            foreach (var session in m_moduleController.Database.SelectedClient.Sessions.Where(s => s.ModuleId == m_moduleId && s != currentAudSession && s.Any(d => d.TestId == m_testId) && ((AudiometryDataSet)s.First(d => d.TestId == m_testId)).Any()).OrderByDescending(n => n.CreationDate))
            {
                var audiometrySessionOverlayViewModel = CreateAudiometrySessionOverlayViewModel(session, m_testId, m_audSettings);
                audiometrySessionOverlayViewModel.OverrideColor = m_overlayColors[colorIndex];
                // This subscription is what ties an overlay's visibility and highlight to the
                // shared curve collection.
                audiometrySessionOverlayViewModel.PropertyChanged += OnOverlayAudiometrySessionViewModelPropertyChanged;

                m_overlaySessionViewModels.Add(audiometrySessionOverlayViewModel);

                colorIndex = (colorIndex + 1) % m_overlayColors.Count;
            }
        }

        private void OnOverlayAudiometrySessionViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (sender is AudiometrySessionOverlayViewModel audiometrySessionOverlayViewModel)
            {
                switch (args.PropertyName)
                {
                    case nameof(AudiometrySessionOverlayViewModel.IsVisible):
                    {
                        // Becoming visible adds each legend entry's curve; becoming hidden removes
                        // the same curve objects, so a hide followed by a show leaves no
                        // duplicates.
                        if (audiometrySessionOverlayViewModel.IsVisible)
                        {
                            foreach (var curveViewModel in audiometrySessionOverlayViewModel.Curves)
                            {
                                m_overlayAudiogramCurveViewModels.Add(curveViewModel.AudiogramCurveViewModel);
                            }
                        }
                        else
                        {
                            foreach (var curveViewModel in audiometrySessionOverlayViewModel.Curves)
                            {
                                m_overlayAudiogramCurveViewModels.Remove(curveViewModel.AudiogramCurveViewModel);
                            }
                        }

                        break;
                    }

                    case nameof(AudiometrySessionOverlayViewModel.IsHighlighted):
                    {
                        // The highlight is pushed onto every curve of the session; IsPreview turns
                        // it on and off.
                        foreach (var curveViewModel in audiometrySessionOverlayViewModel.Curves)
                        {
                            curveViewModel.AudiogramCurveViewModel.IsHighlighted = audiometrySessionOverlayViewModel.IsHighlighted;
                        }

                        break;
                    }
                }
            }
        }

        protected void CopyToCurrent(ISession session)
        {
            // Only the first data set for the test is copied, which is the same data set
            // LoadOverlaySessions checks for being non-empty.
            var sourceDataSet = (AudiometryDataSet)session.First(n => n.TestId == m_testId);

            // A curve matches when ear side, threshold type and transducer type are all equal; for
            // example, a left-ear curve of the same threshold type and transducer in both sets
            // triggers the question, and answering no cancels the whole copy.
            if (sourceDataSet.Any(d1 => m_dataSet.Any(d2 => d1.Earside == d2.Earside && d1.ThresholdType == d2.ThresholdType && d1.TransducerData?.Transducer?.Type == d2.TransducerData?.Transducer?.Type)) && !SuiteProps.QuestionMessageBox(Resources.DataAlreadyExists))
            {
                return;
            }

            foreach (var newData in sourceDataSet)
            {
                // Any matching current curve is removed first, so each match is replaced and no
                // two curves share ear, threshold type and transducer.
                var existingData = m_dataSet.FirstOrDefault(d => d.Earside == newData.Earside && d.ThresholdType == newData.ThresholdType && d.TransducerData?.Transducer?.Type == newData.TransducerData?.Transducer?.Type);
                if (existingData != null)
                {
                    m_dataSet.Remove(existingData);
                }

                // Adds a clone rather than the source curve object itself.
                m_dataSet.Add((AudiometryCurveData)newData.Clone());
            }
        }
        #endregion

        /// <summary>
        /// Disposing the overlays stops them listening to their sessions; with the list set to
        /// null, a later LoadOverlaySessions would build it again.
        /// </summary>
        public virtual void Dispose()
        {
            if (m_overlaySessionViewModels != null)
            {
                foreach (var viewModel in m_overlaySessionViewModels)
                {
                    viewModel.Dispose();
                }
                m_overlaySessionViewModels = null;
            }
        }
    }
}
