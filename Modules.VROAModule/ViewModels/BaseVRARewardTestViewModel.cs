/*
 * Serves as the base view model of the VRA reward tests. Activate takes the audiometer from the
 * service provider, and the model then drives its channels: frequency and level go to every
 * channel, presentation follows the ear side per channel index, and an output type picks one
 * transducer for all channels. Test presses start tone or no-sound trials. Reward buttons show a
 * playlist clip on one screen for RewardTime. With auto-record, the first reward after a tone
 * trial stores a threshold point. Points go into an AudiometryDataSet that Activate adds to the
 * selected client's session and that feeds the curve view models. Subclasses supply the side
 * panels, setup and view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data.Aud.Audiometry;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Cores.AudCore;
using Modules.BaseModule.ViewModels.Aud;
using Modules.BaseModule.ViewModels.Common;
using Modules.VROAModule.ViewModels.Playlist;
using Modules.VROAModule.ViewModels.Setup;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;

namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// Base of the VRA tests: drives the audiometer's signal (ear, frequency, level, output), plays rewards, holds
    /// the test's audiogram data with its graphs and overlays, and the side panels of the test page.
    /// </summary>
    public abstract class BaseVRARewardTestViewModel : PropertyChangeHelper, IAudiometryDataViewModel
    {
        protected string m_name;
        /// <summary>
        /// Holds up to three graphs; slots left null are dropped by AudiogramGraphs.
        /// </summary>
        protected readonly AudiogramGraphViewModel[] m_audiogramGraph = new AudiogramGraphViewModel[3];
        protected readonly IList<BaseSidePanel> m_sidePanels = new ObservableCollection<BaseSidePanel>();
        protected readonly AudiometrySessionOverlayController m_vraSessionOverlayController;
        protected bool m_isActive;
        protected AudiometryDataSet m_dataSet;
        /// <summary>
        /// Nullable, so an unset value reads as false through IsDoubleBlind.
        /// </summary>
        protected bool? m_isDoubleBlind;

        private readonly AudSettings m_audSettings;
        private readonly ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel> m_audiogramCurveViewModels;
        /// <summary>
        /// Only one reward runs at a time; each tick ends it through StopReward, which also stops
        /// the timer.
        /// </summary>
        private readonly DispatcherTimer m_rewardTimer = new DispatcherTimer();
        private IAudiometer m_audiometer;
        private BaseSidePanel m_activeSidePanel;
        private bool m_isVRAStarted;
        private bool m_isSignalPresented;
        private bool m_isNoSoundSignalPresented;
        private bool m_isToneTrial;
        private bool? m_isNSTPlayed;
        private bool m_isNSTRevealed;
        private Earside m_earside;
        private OutputType m_outputType;
        private ScreenSide? m_rewardScreen;
        private string m_rewardClip;
        private ISetup m_setup;
        private FrameworkElement m_view;

        protected BaseVRARewardTestViewModel(TestId testId, IModuleController moduleController, VROAViewModel vroaViewModel)
        {
            ModuleController = moduleController;
            VROASettings = moduleController.SettingsManager.GetSetting<VROASettings>();
            VRACommonSettings = moduleController.SettingsManager.GetSetting<VRACommonSettings>();
            m_audSettings = moduleController.SettingsManager.GetSetting<AudSettings>();
            VROASettings.PropertyChanged += OnVROASettingsPropertyChanged;
            m_dataSet = new AudiometryDataSet(testId);
            // The lambda reads m_audSettings, which is set on the line above before the curve view
            // models are built from the data set's curves.
            m_audiogramCurveViewModels = new ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel>(m_dataSet,
                c => new AudiogramCurveViewModel(c, m_audSettings, AudiometryViewSettings));
            m_vraSessionOverlayController = new AudiometrySessionOverlayController(ModuleId.VROA, testId, moduleController);
            // PlayReward restarts the timer, so a tick comes only after RewardTime passes without
            // a newer reward.
            m_rewardTimer.Tick += (s, e) => StopReward();
            CommandExecuterCommand = new GenericManualCommand<Commands>(c => CommandExecuter(c));
            // Stores the current signal with status OK.
            StorePointCommand = new ManualCommand(() => StorePoint(AudStatus.OK));
        }

        public IModuleController ModuleController { get; }

        public string Name => m_name;

        public VROASettings VROASettings { get; }

        public VRACommonSettings VRACommonSettings { get; }

        public AudiometryViewSettings AudiometryViewSettings => m_audSettings.AudiometryViewSettings;

        public AudiometryDataSet DataSet => m_dataSet;

        public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels => m_audiogramCurveViewModels;

        public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels => m_vraSessionOverlayController.OverlayAudiogramCurveViewModels;

        /// <summary>
        /// Builds a new list on each read and leaves out empty graph slots.
        /// </summary>
        public IList<AudiogramGraphViewModel> AudiogramGraphs => m_audiogramGraph.Where(g => g != null).ToList();

        public IList<BaseSidePanel> SidePanels => m_sidePanels;

        public BaseSidePanel ActiveSidePanel
        {
            get => m_activeSidePanel;
            set => SetProperty(value, ref m_activeSidePanel);
        }

        public bool IsActive => m_isActive;

        public abstract bool TraditionalVRA { get; }

        /// <summary>A test that only plays rewards, without scoring; neither test of this module is one.</summary>
        public virtual bool TraditionalRewardsOnlyVRA => false;

        public virtual IVRASettings IVRASettings => VROASettings;

        public bool IsVRAStarted => m_isVRAStarted;

        /// <summary>
        /// Test presses act only between Activate plus StartVRA and StopVRA or Deactivate.
        /// </summary>
        public bool IsTestActionEnabled => m_isActive && m_isVRAStarted;

        public ICommand CommandExecuterCommand { get; }

        public ICommand StorePointCommand { get; }

        /// <summary>
        /// The subclass creates the setup on first read; later reads reuse it, and View works the
        /// same way.
        /// </summary>
        public ISetup Setup => m_setup ?? (m_setup = GenerateSetup());

        public FrameworkElement View => m_view ?? (m_view = GenerateView());

        #region Signal

        /// <summary>
        /// Null until Activate finds an audiometer. Channel 0 stands for the whole signal when
        /// frequency, level and transducer are read.
        /// </summary>
        protected ISignalChannel SignalChannel => m_audiometer?.Channels.FirstOrDefault();

        public ITransducer Transducer => SignalChannel?.OutputChannel?.Transducer;

        public Earside Earside
        {
            get => m_earside;
            set
            {
                // Only a real change reapplies presentation for the new ear.
                if (SetProperty(value, ref m_earside))
                {
                    OnEarsideChanged();
                }
            }
        }

        public int Frequency
        {
            get => SignalChannel?.Frequency ?? 0;
            set
            {
                // The comparison uses channel 0's value, while a new value is written to every
                // channel.
                if (SignalChannel == null || value == Frequency)
                {
                    return;
                }
                foreach (var channel in m_audiometer.Channels)
                {
                    channel.Frequency = value;
                }
                // OnFrequencyChanged raises the Frequency change, so an override has to raise it
                // too or call base.
                OnFrequencyChanged();
            }
        }

        public double Level
        {
            get => SignalChannel?.Level ?? 0;
            set
            {
                if (SignalChannel == null || value == Level)
                {
                    return;
                }
                foreach (var channel in m_audiometer.Channels)
                {
                    channel.Level = value;
                }
                OnLevelChanged();
            }
        }

        public OutputType OutputType
        {
            get => m_outputType;
            set
            {
                // Only a real change reaches OnOutputTypeChanged; Activate calls it directly so
                // the default applies even when it is unchanged.
                if (SetProperty(value, ref m_outputType))
                {
                    OnOutputTypeChanged(value);
                }
            }
        }

        public virtual bool ShowLevel => true;

        public virtual bool ShowLevel2 => false;

        public virtual bool IsLevelDisabled => false;

        public virtual bool IsDoubleBlind
        {
            get => m_isDoubleBlind ?? false;
            set => SetProperty(value, ref m_isDoubleBlind);
        }

        public virtual bool IsSignalPresented
        {
            get => m_isSignalPresented;
            set
            {
                if (SetProperty(value, ref m_isSignalPresented))
                {
                    // A press marks a tone trial, and a release does not clear the mark. It stays
                    // until a reward stores the point or a no-sound trial starts.
                    m_isToneTrial |= value;
                    PresentSignal(value);
                }
            }
        }

        public virtual bool IsNoSoundSignalPresented
        {
            get => m_isNoSoundSignalPresented;
            set
            {
                // Only the start of a no-sound trial clears the tone mark, so a reward that
                // follows it stores no point.
                if (SetProperty(value, ref m_isNoSoundSignalPresented) && value)
                {
                    m_isToneTrial = false;
                }
            }
        }

        /// <summary>The audiometer outputs a tone now (not a no-sound trial).</summary>
        public bool IsActualSignalPresented => m_isSignalPresented && m_audiometer != null && m_audiometer.Channels.Any(c => c.IsSignalPresented);

        /// <summary>Whether the trial now (or the last one) is a no-sound trial; null before the first trial.</summary>
        public bool? IsNSTPlayed
        {
            get => m_isNSTPlayed;
            private set => SetProperty(value, ref m_isNSTPlayed);
        }

        public bool IsNSTRevealed
        {
            get => m_isNSTRevealed;
            set => SetProperty(value, ref m_isNSTRevealed);
        }

        public virtual bool IsAutoRecordEnabled => VROASettings.AutoRecord;

        public virtual Action<bool, object> TestAction => (test, arg) => Test(test);

        /// <summary>Presses start a trial (a no-sound one when CheckNST says so), releases end it.</summary>
        protected virtual void Test(bool test)
        {
            // Ignored unless the test is active and a run has started.
            if (!IsTestActionEnabled)
            {
                return;
            }
            if (test)
            {
                // The trial kind is decided only on press. The release reuses IsNSTPlayed, so it
                // ends the same kind of trial that the press started.
                IsNSTPlayed = CheckNST();
            }
            // A no-sound trial never touches the audiometer; it only sets
            // IsNoSoundSignalPresented.
            if (IsNSTPlayed == true)
            {
                IsNoSoundSignalPresented = test;
            }
            else
            {
                IsSignalPresented = test;
            }
        }

        /// <summary>
        /// Subclasses decide when a trial is a no-sound one; in this base class none is.
        /// </summary>
        protected virtual bool CheckNST() => false;

        /// <summary>Channel 0 plays on the left, 1 on the right; binaural plays both.</summary>
        private void PresentSignal(bool present)
        {
            if (m_audiometer == null)
            {
                return;
            }
            // Each channel presents only when Earside.Includes is true for its index. Every other
            // channel is set to false, which stops it.
            for (int i = 0; i < m_audiometer.Channels.Count; i++)
            {
                m_audiometer.Channels[i].IsSignalPresented = present && Earside.Includes(i);
            }
        }

        protected virtual void OnEarsideChanged()
        {
            // Reapplies the current state, so a tone already playing moves to the new ear at once.
            PresentSignal(m_isSignalPresented);
        }

        protected virtual void OnFrequencyChanged()
        {
            OnPropertyChanged(nameof(Frequency));
        }

        protected virtual void OnLevelChanged()
        {
            OnPropertyChanged(nameof(Level));
        }

        /// <summary>Routes the channels to the hardware's first transducer of the output's kind.</summary>
        protected virtual void OnOutputTypeChanged(OutputType type)
        {
            // For AC, any transducer that IsAC accepts matches; every other kind needs the exact
            // type.
            var kind = type.TransducerType();
            var transducer = m_audiometer?.Hardware?.Transducers?.FirstOrDefault(t => kind == TransducerType.AC ? t.Type.IsAC() : t.Type == kind);
            // Without a matching transducer, the channels keep their previous output.
            if (transducer != null)
            {
                foreach (var channel in m_audiometer.Channels)
                {
                    channel.OutputChannel = new OutputChannel(transducer);
                }
            }
            // Raised even when nothing changed, because Transducer is read from channel 0's
            // output.
            OnPropertyChanged(nameof(Transducer));
        }

        #endregion

        #region Run

        public virtual void Activate(bool loadDefaults = true)
        {
            // Resolved again on each activation. Without an IAudCore the audiometer stays null,
            // and the signal members read 0 or do nothing.
            m_audiometer = SeldavexServiceProvider.ResolveOrDefault<IAudCore>()?.Audiometer;
            m_audiometer?.Activate();
            if (loadDefaults)
            {
                m_outputType = VRACommonSettings.DefaultOutputType;
                OnOutputTypeChanged(m_outputType);
                VRAPlaylistManager.Load();
            }
            // The test's data goes into the module's session of the selected client, so it is saved
            // with it; the overlays list that client's earlier sessions.
            if (ModuleController.Database?.SelectedClient != null)
            {
                var session = ModuleController.GetSession(ModuleId.VROA);
                // Checking first keeps repeated activations from adding the data set twice.
                if (!session.Contains(m_dataSet))
                {
                    session.Add(m_dataSet);
                }
            }
            m_vraSessionOverlayController.DataSet = m_dataSet;
            // Side panels are built on the first activation and reused afterwards.
            if (m_sidePanels.Count == 0)
            {
                CreateSidePanels();
            }
            m_isActive = true;
            // Raised together once all state is set, so bindings read values from the newly
            // resolved audiometer.
            OnPropertyChanged(nameof(IsActive), nameof(IsTestActionEnabled), nameof(OutputType), nameof(Frequency), nameof(Level));
        }

        public virtual void Deactivate(bool resetTest)
        {
            // StopVRA runs first, so the signal is off before the test turns inactive.
            StopVRA();
            m_isActive = false;
            // Only a reset forgets the last trial kind and the reveal state; the data set is kept
            // either way.
            if (resetTest)
            {
                IsNSTPlayed = null;
                IsNSTRevealed = false;
            }
            OnPropertyChanged(nameof(IsActive), nameof(IsTestActionEnabled));
        }

        protected abstract void CreateSidePanels();

        protected virtual void StartVRA()
        {
            // Starting has no effect before Activate.
            if (!m_isActive)
            {
                return;
            }
            m_isVRAStarted = true;
            OnPropertyChanged(nameof(IsVRAStarted), nameof(IsTestActionEnabled));
        }

        /// <summary>Ends a run: the signal stops and no response window stays open.</summary>
        protected virtual void StopVRA()
        {
            // The fields are cleared directly, bypassing the setters, whose side effects the
            // explicit PresentSignal(false) replaces. The tone-trial mark is left as it is, and
            // the changes are raised at the end.
            m_isSignalPresented = false;
            m_isNoSoundSignalPresented = false;
            PresentSignal(false);
            StartRewardResponseTimer(false);
            m_isVRAStarted = false;
            OnPropertyChanged(nameof(IsSignalPresented), nameof(IsNoSoundSignalPresented), nameof(IsVRAStarted), nameof(IsTestActionEnabled));
        }

        /// <summary>Opens (start) or closes the window in which a response is awaited; the tests that log responses time it.</summary>
        protected virtual void StartRewardResponseTimer(bool start = true)
        {
        }

        #endregion

        #region Reward

        /// <summary>
        /// RewardLength counts seconds, so 3 gives a three-second reward.
        /// </summary>
        protected virtual TimeSpan RewardTime => TimeSpan.FromSeconds(VROASettings.RewardLength);

        /// <summary>The screen showing a reward now; null while none plays.</summary>
        public ScreenSide? RewardScreen
        {
            get => m_rewardScreen;
            private set => SetProperty(value, ref m_rewardScreen);
        }

        /// <summary>The playlist clip of the reward playing now; null without a playlist.</summary>
        public string RewardClip
        {
            get => m_rewardClip;
            private set => SetProperty(value, ref m_rewardClip);
        }

        /// <summary>Shows the next reward clip on the screen for RewardTime; with auto-record the first reward after a tone stores its point.</summary>
        protected virtual void PlayReward(ScreenSide screenSide)
        {
            // Stores only during a run and only when a tone was played since the last store.
            // Clearing the mark keeps a second reward from storing again.
            if (IsAutoRecordEnabled && m_isToneTrial && IsVRAStarted)
            {
                StorePoint(AudStatus.OK);
                m_isToneTrial = false;
            }
            RewardClip = VRAPlaylistManager.Next();
            RewardScreen = screenSide;
            // Stopping before setting Interval restarts the countdown, so a reward started during
            // another one lasts a full RewardTime from now.
            m_rewardTimer.Stop();
            m_rewardTimer.Interval = RewardTime;
            m_rewardTimer.Start();
        }

        private void StopReward()
        {
            m_rewardTimer.Stop();
            RewardScreen = null;
            RewardClip = null;
        }

        #endregion

        #region Data

        /// <summary>
        /// Math.Round rounds halves to even, so 12.5 gives 12 and 13.5 gives 14.
        /// </summary>
        protected int ToIntLevel(double level) => (int)Math.Round(level);

        /// <summary>The threshold curve of the ear for the transducer in use.</summary>
        protected AudiometryCurveData GetCurrentAudiogram(Earside earside, bool create)
        {
            // The curve depends on the current Transducer, so after an output change points go to
            // a different curve.
            var curve = m_dataSet.GetCommonAudiogram(earside, Transducer, ThresholdType.Threshold);
            if (curve == null && create)
            {
                curve = new AudiometryCurveData { Earside = earside, ThresholdType = ThresholdType.Threshold, TransducerData = new TransducerData(Transducer) };
                m_dataSet.Add(curve);
            }
            return curve;
        }

        /// <summary>Stores the point; the curve keeps one point a frequency, so it replaces an earlier one there.</summary>
        protected void StorePoint(Earside earside, int frequency, int level, AudStatus status)
        {
            var curve = GetCurrentAudiogram(earside, true);
            curve.Add(new AudiometryDataPoint(frequency, level, status));
            // Marks the curve as changed after the point is added.
            curve.IsModified = true;
        }

        /// <summary>Stores the current signal as a point of the current ear.</summary>
        public virtual void StorePoint(AudStatus status)
        {
            if (SignalChannel == null)
            {
                return;
            }
            // The level is rounded here, so 37.5 stores 38 and 36.5 stores 36.
            StorePoint(Earside, Frequency, ToIntLevel(Level), status);
        }

        protected void ExecuteFrequencyJumpStrategy()
        {
            if (!VROASettings.FrequencyJump || Transducer?.Frequencies == null)
            {
                return;
            }
            // Picks the smallest listed frequency above the current one. With 1000 current and a
            // list of 250, 500, 2000 and 4000, it gives 2000. At the top, FirstOrDefault gives 0
            // and the frequency stays.
            var next = Transducer.Frequencies.Where(f => f > Frequency).OrderBy(f => f).FirstOrDefault();
            if (next > 0)
            {
                Frequency = next;
            }
        }

        public virtual void ClearData()
        {
            m_dataSet.Clear();
        }

        protected virtual bool DeleteCurve(IBaseAudiometryCurveData curveData)
        {
            // Only AudiometryCurveData can be removed; any other curve kind returns false.
            return curveData is AudiometryCurveData curve && m_dataSet.Remove(curve);
        }

        #endregion

        public virtual bool CommandExecuter(Commands command)
        {
            switch (command)
            {
                case Commands.TestDown:
                    // Goes through TestAction, so a subclass that replaces it receives both press
                    // and release.
                    TestAction(true, null);
                    return true;
                case Commands.TestUp:
                    TestAction(false, null);
                    return true;
                case Commands.StartDown:
                    // StartDown toggles the run between started and stopped.
                    if (IsVRAStarted)
                    {
                        StopVRA();
                    }
                    else
                    {
                        StartVRA();
                    }
                    return true;
                case Commands.Button1Down:
                    PlayReward(ScreenSide.Left);
                    return true;
                case Commands.Button2Down:
                    PlayReward(ScreenSide.Right);
                    return true;
                default:
                    return false;
            }
        }

        protected virtual void OnVROASettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>Sets through setter when value differs from current and raises the property's change.</summary>
        protected bool SetProperty<T>(T value, T current, Action setter, [CallerMemberName] string propertyName = null)
        {
            // Uses the default equality comparer, so reference types that do not override Equals
            // compare by reference.
            if (EqualityComparer<T>.Default.Equals(value, current))
            {
                return false;
            }
            // The setter runs before the change is raised, so listeners read the new value.
            setter();
            OnPropertyChanged(propertyName);
            return true;
        }

        protected abstract ISetup GenerateSetup();

        protected abstract FrameworkElement GenerateView();
    }
}
