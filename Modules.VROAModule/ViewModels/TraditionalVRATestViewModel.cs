/*
 * Runs a traditional visual reinforcement audiometry test with an optional response log on top of
 * BaseVRARewardTestViewModel. With logging and AutoRecord on, a signal or no-sound trial opens a
 * response window at its start or its end, as StartTimerWithSignal picks, and a DispatcherTimer
 * times that window. A reward inside the window logs Pass and a timeout logs Fail. LogPoint is the
 * shared path for results: it closes the window, appends a VRAPoint to the ear's curve log data,
 * stores scorable non-NST results on the audiogram and updates an open logging window. Changes of
 * ear, frequency, level or output close the window without logging.
 */
using Common.Data.Aud.Audiometry;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Dialogs;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SettingsUi;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels.Aud;
using Modules.BaseModule.ViewModels.Common;
using Modules.VROAModule.ViewModels.Playlist;
using Modules.VROAModule.Views;
using Modules.VROAModule.Views.SidePanels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Modules.VROAModule.ViewModels
{
    public class TraditionalVRATestViewModel : BaseVRARewardTestViewModel, IAudiometryStoreViewModel, IVuMeterHelper
    {
        //================================================================================
        // Constants
        //================================================================================

        private const int ProgressTimeInterval = 100;

        //================================================================================
        // Private Members
        //================================================================================

        private DispatcherTimer m_rewardResponseTimer;
        /// <summary>
        /// Moment the current response window started; both the tick handler and TestProgress
        /// measure elapsed time from it.
        /// </summary>
        private DateTime m_rewardResponseTime;
        private VRALoggingViewModel m_loggingViewModel;
        /// <summary>
        /// Reset to NotScored whenever a window starts, a point is logged or the test is reset; a
        /// tick that ends the window logs Fail only while it still holds NotScored.
        /// </summary>
        private VRAResult m_logResult;
        /// <summary>
        /// Latest log entry. LogPoint uses it to decide whether to replace an entry and
        /// DeleteLastLogPoint uses it to undo one; it is null after activation, at the start of
        /// each response window and after an undo.
        /// </summary>
        private LoggingPointViewModel? m_lastLogPoint;
        /// <summary>
        /// Decides for each trial whether it is a no-sound trial; it is reset at every StartVRA so
        /// each run starts a fresh sequence.
        /// </summary>
        private readonly NSTSequencer m_nstSequencer;

        //================================================================================
        // Constructors
        //================================================================================

        public TraditionalVRATestViewModel(IModuleController moduleController, VROAViewModel vroaViewModel) :
            base(TestId.TradVisualReinforcementAudiometry, moduleController, vroaViewModel)
        {
            m_name = EnumLocalizationConverter.Convert(TestId.TradVisualReinforcementAudiometry);

            // One graph per slot of m_audiogramGraph, each bound to the ear side its index maps
            // to.
            for (int i = 0; i < m_audiogramGraph.Length; ++i)
            {
                m_audiogramGraph[i] = new AudiogramGraphViewModel(i.ToEarside(), this, this, this);
            }

            // Lets a view log a result through the same LogPoint path that the button commands
            // use.
            LogPointCommand = new GenericManualCommand<VRAResult>(r => LogPoint(r));

            m_nstSequencer = new NSTSequencer(VROASettings);
        }

        //================================================================================
        // Properties
        //================================================================================

        public bool IsLoggingEnabled => VROASettings.EnableLogging && !TraditionalRewardsOnlyVRA;

        #region Base Test View/VRA Model Implementation

        /// <summary>
        /// Builds the tabs on the first call. Later calls, such as after EnableLogging changes,
        /// swap only the controls tab and the logging tab, so the Eye tab and its overlay
        /// controller are kept.
        /// </summary>
        protected override void CreateSidePanels()
        {
            if (m_sidePanels.Count == 0)
            {
                if (IsLoggingEnabled)
                {
                    // Tabs: Controls, Logging, Eye
                    m_sidePanels.Add(new BaseSidePanel(new ControlsIcon(), new VROAControls(this)) { Tag = "Vra" });
                    m_sidePanels.Add(new BaseSidePanel(new ComputerIcon(), new VRALoggingControls(this)) { Tag = "VraLog" });
                }
                else
                {
                    // Tabs: Controls, Eye
                    m_sidePanels.Add(new BaseSidePanel(new ControlsIcon(), new VRATraditionalControls(this)) { Tag = "VraTrad" });
                }
                m_sidePanels.Add(new BaseSidePanel(new Eye(), new VRAOverlays(m_vraSessionOverlayController)));

                ActiveSidePanel = m_sidePanels[0];
            }
            else
            {
                // Remove any possible control tabs that will get added, update
                var logPanel = m_sidePanels.FirstOrDefault(p => p.Tag == "VraLog");
                if (IsLoggingEnabled)
                {
                    // The first tab is always the controls tab; it is replaced so its kind matches
                    // the new logging state.
                    m_sidePanels.Remove(m_sidePanels[0]);
                    m_sidePanels.Insert(0, new BaseSidePanel(new ControlsIcon(), new VROAControls(this)) { Tag = "Vra" });
                    if (logPanel == null)
                    {
                        m_sidePanels.Insert(1, new BaseSidePanel(new ComputerIcon(), new VRALoggingControls(this)) { Tag = "VraLog" });
                    }
                }
                else
                {
                    m_sidePanels.Remove(m_sidePanels[0]);
                    m_sidePanels.Insert(0, new BaseSidePanel(new ControlsIcon(), new VRATraditionalControls(this)) { Tag = "VraTrad" });
                    m_sidePanels.Remove(logPanel);
                }

                // The previously active tab may have just been removed, so the selection falls
                // back to the first tab.
                ActiveSidePanel = m_sidePanels.FirstOrDefault();
            }
        }

        public override void Activate(bool loadDefaults = true)
        {
            // A repeated Activate does nothing, so the playlist is not reloaded and the logging
            // view model survives.
            if (IsActive)
            {
                return;
            }

            base.Activate(loadDefaults);

            // Fresh defaults drop the previous logging view model, so the next ShowLoggingView
            // builds a new one.
            if (loadDefaults)
            {
                m_loggingViewModel?.Dispose();
                m_loggingViewModel = null;
                VRAPlaylistManager.Load();
            }

            // Creates the timer on the first activation; later calls only reapply the tick
            // interval.
            SetRewardResponseTimer();
            m_lastLogPoint = null;
        }

        public override void Deactivate(bool resetTest)
        {
            if (!IsActive)
            {
                return;
            }

            base.Deactivate(resetTest);

            // Only a full reset closes the log window and discards its view model; a plain
            // deactivation leaves both in place.
            if (resetTest)
            {
                if (m_loggingViewModel != null)
                {
                    SuiteProps.Dialog.CloseWindow(m_loggingViewModel);
                    m_loggingViewModel?.Dispose();
                    m_loggingViewModel = null;
                }
                
                m_logResult = VRAResult.NotScored;
            }
        }

        public override bool TraditionalVRA => true;

        #endregion

        public bool IsDeviceConnected => false;

        protected override void StartVRA()
        {
            // When logging is on, the log tab is brought to the front as the test starts.
            if (IsLoggingEnabled)
            {
                var logPanel = m_sidePanels.FirstOrDefault(p => p.Tag == "VraLog");
                if (logPanel != null)
                {
                    ActiveSidePanel = logPanel;
                }
            }
            base.StartVRA();
            m_nstSequencer.Reset();
        }

        private void StartLogging(bool start = true)
        {
            if (!IsActive)
            {
                return;
            }

            // Timed response windows need both logging and AutoRecord; without them this call does
            // nothing.
            if (start && IsLoggingEnabled && VROASettings.AutoRecord)
            {
                StartRewardResponseTimer(true);
            }
        }

        /// <summary>
        /// Marks a no-sound trial as presented or not and clears the signal flag. The response
        /// window opens on the true call when StartTimerWithSignal is set, and on the false call
        /// otherwise.
        /// </summary>
        public Action<bool, object> NoSoundTrialTestAction =>
            (test, _) =>
            {
                IsSignalPresented = false;
                IsNoSoundSignalPresented = test;

                if (test && VROASettings.StartTimerWithSignal)
                {
                    StartLogging();
                }
                else if (!test && !VROASettings.StartTimerWithSignal)
                {
                    StartLogging();
                }
            };

        /// <summary>
        /// No trial is a no-sound trial while NST is disabled or its percentage is 0; otherwise the
        /// sequencer decides for each call.
        /// </summary>
        protected override bool CheckNST()
        {
            if (!IsActive)
            {
                return false;
            }

            if (!VROASettings.EnableNST || VROASettings.NoSoundTrialsPercent == 0)
            {
                return false;
            }

            return m_nstSequencer.Next();
        }

        public override bool IsNoSoundSignalPresented
        {
            get => base.IsNoSoundSignalPresented;
            set
            {
                // Timing reacts only to a real change of the value, so setting the same value
                // twice does not restart the window.
                if (SetProperty(value, IsNoSoundSignalPresented, () => base.IsNoSoundSignalPresented = value))
                {
                    if (value)
                    {
                        if (VROASettings.StartTimerWithSignal)
                        {
                            StartLogging();
                        }
                    }
                    else if (!VROASettings.StartTimerWithSignal)
                    {
                        StartLogging();
                    }
                }
            }
        }

        public override bool IsSignalPresented
        {
            get => base.IsSignalPresented;
            set
            {
                // Signal changes are ignored entirely while test actions are disabled.
                if (!IsTestActionEnabled)
                {
                    return;
                }

                if (value)
                {
                    base.IsSignalPresented = true;
                    // With StartTimerWithSignal the window opens at signal onset, but only when
                    // base reports the signal as actually presented.
                    if (IsActualSignalPresented && VROASettings.StartTimerWithSignal)
                    {
                        StartLogging();
                    }
                }
                else
                {
                    base.IsSignalPresented = false;
                    // Without StartTimerWithSignal the window opens when the signal ends instead.
                    if (!VROASettings.StartTimerWithSignal)
                    {
                        StartLogging();
                    }
                }
            }
        }

        /// <summary>
        /// Auto record is offered only while logging is off; with logging on, AutoRecord instead
        /// controls whether response windows are timed.
        /// </summary>
        public override bool IsAutoRecordEnabled => VROASettings.AutoRecord && !VROASettings.EnableLogging;

        protected override void OnVROASettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName) 
            {
                case nameof(VROASettings.RewardResponseTimer):
                    // The window length is read on every tick, so a change only needs the 100 ms
                    // tick interval reapplied.
                    SetRewardResponseTimer();
                    break;
                case nameof(VROASettings.EnableLogging):
                    // Logging is switched with the test stopped, before the tabs and the log
                    // window are rebuilt or closed.
                    StopVRA();
                    OnPropertyChanged(nameof(IsAutoRecordEnabled));
                    if (!IsLoggingEnabled && m_loggingViewModel != null)
                    {
                        SuiteProps.Dialog.CloseWindow(m_loggingViewModel);
                        m_loggingViewModel?.Dispose();
                        m_loggingViewModel = null;
                    }
                    CreateSidePanels();
                    OnPropertyChanged(nameof(IsLoggingEnabled));
                    break;
            }

            // Base handling runs after this class's own handling, for every setting.
            base.OnVROASettingsPropertyChanged(sender, e);
        }

        protected override void PlayReward(ScreenSide screenSide)
        {
            if (!IsVRAStarted)
            {
                return;
            }

            // Calls from other threads are marshalled onto the UI thread synchronously, because
            // the timer and the bound properties live there.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(() => PlayReward(screenSide));
                return;
            }

            base.PlayReward(screenSide);

            // A reward during an open window counts as a response and logs Pass. LogPoint also
            // stops the window, so no Fail follows on a later tick.
            if (IsRewardTimerActive)
            {
                LogPoint(VRAResult.Pass);
            }
        }

        protected override TimeSpan RewardTime => TimeSpan.FromSeconds(VROASettings.RewardLength);
        
        private bool IsRewardTimerActive => m_rewardResponseTimer?.IsEnabled ?? false;

        /// <summary>
        /// Ticks every 100 ms so that TestProgress is refreshed; the end of the window is checked
        /// in the tick handler.
        /// </summary>
        private void SetRewardResponseTimer()
        {
            if (m_rewardResponseTimer == null)
            {
                m_rewardResponseTimer = new DispatcherTimer();
                m_rewardResponseTimer.Tick += OnRewardResponseTimerTick;
            }

            m_rewardResponseTimer.Interval = TimeSpan.FromMilliseconds(ProgressTimeInterval);
        }

        private void OnRewardResponseTimerTick(object sender, EventArgs e)
        {
            // Ticks that arrive after deactivation or after the timer has stopped are dropped.
            if (!m_isActive || m_rewardResponseTimer?.IsEnabled != true)
            {
                return;
            }

            // Example: with RewardResponseTimer at 3, a window started at t0 ends on the first
            // tick at or after t0 + 3 s, up to about 100 ms late.
            if (DateTime.Now >= m_rewardResponseTime + TimeSpan.FromSeconds(VROASettings.RewardResponseTimer))
            {
                // A timed-out window without a result is logged as Fail; a null result only stops
                // the timer.
                StopRewardResponseTimer(m_logResult == VRAResult.NotScored ? VRAResult.Fail : default(VRAResult?));
            }
            else
            {
                OnPropertyChanged(nameof(TestProgress));
            }
        }

        protected override void StartRewardResponseTimer(bool start = true)
        {
            if (start)
            {
                // Holding Alt suppresses a new window, and the timer is left as it was.
                if (KeyboardHelper.IsAltDown)
                {
                    return;
                }
                // Clearing m_lastLogPoint makes the first result in the new window a new entry
                // rather than a replacement of an older one.
                m_logResult = VRAResult.NotScored;
                m_lastLogPoint = null;
                m_rewardResponseTime = DateTime.Now;
                m_rewardResponseTimer?.Start();
            }
            else
            {
                m_rewardResponseTimer?.Stop();
                // Raised once more so the progress display drops back to 0.
                OnPropertyChanged(nameof(TestProgress));
            }
        }

        protected override void OnEarsideChanged()
        {
            // Changing ear, frequency, level or output type ends an open window without logging
            // anything.
            StopRewardResponseTimer();
            base.OnEarsideChanged();
        }

        protected override void OnFrequencyChanged()
        {
            StopRewardResponseTimer();
            base.OnFrequencyChanged();
        }

        protected override void OnLevelChanged()
        {
            StopRewardResponseTimer();
            base.OnLevelChanged();
        }

        protected override void OnOutputTypeChanged(OutputType type)
        {
            StopRewardResponseTimer();
            base.OnOutputTypeChanged(type);
        }

        private void StopRewardResponseTimer(VRAResult? vraResult = null)
        {
            // The timer is stopped first, so LogPoint already sees no active window.
            StartRewardResponseTimer(false);
            if (vraResult.HasValue)
            {
                LogPoint(vraResult.Value);
            }
        }

        /// <summary>
        /// Fraction of the window elapsed: 1.5 s into a 3 s window gives 0.5. It can exceed 1 until
        /// the next tick closes the window, and it is 0 while the timer is stopped.
        /// </summary>
        public double TestProgress => m_rewardResponseTimer?.IsEnabled == true ? 
            (DateTime.Now - m_rewardResponseTime).TotalSeconds / VROASettings.RewardResponseTimer : 0.0d;
        
        /// <summary>
        /// Ends any open window, then clears both the stored curves and the logging view's table.
        /// </summary>
        public override void ClearData()
        {
            StopRewardResponseTimer();
            m_dataSet?.Clear();
            m_loggingViewModel?.Clear();
        }

        protected override bool DeleteCurve(IBaseAudiometryCurveData curveData)
        {
            // The window is stopped before a curve goes away; the log view is refreshed only when
            // base actually removed the curve.
            StopRewardResponseTimer();
            var result = base.DeleteCurve(curveData);
            if (result)
            {
                m_loggingViewModel?.Update();
            }
            return result;
        }

        private void DeletePoint(Earside earside, int frequency, int level)
        {
            var audiogram = GetCurrentAudiogram(earside, false);

            if (audiogram == null)
            {
                return;
            }

            audiogram.Remove(frequency, level, !AudiometryViewSettings.ShowUnmaskedPoints);

            if (audiogram.Count == 0 && audiogram.ExtraData == null)
            {
                DataSet.Remove(audiogram);
            }
        }

        private bool DeletePoint(LoggingPointViewModel point)
        {
            // Only points of the current ear, or binaural points, are removed; any other point is
            // left alone and false is returned.
            if (point.Earside != Earside && !point.Earside.IsBinaural())
            {
                return false;
            }

            var audiogram = GetCurrentAudiogram(point.Earside, false);
            // The stored curve must use the same transducer as the logged point.
            if (audiogram == null || audiogram.TransducerType != point.TransducerType)
            {
                return false;
            }

            // Removes the first audiogram point whose frequency and level match the logged point.
            var targetPoint = audiogram?.FirstOrDefault(p => point.VRAPoint.Equals(p.Frequency, p.Level));
            
            return targetPoint != null && audiogram.Remove(targetPoint);
        }

        public void StorePoint(Earside earside, LoggingPointViewModel vraPoint)
        {
            // In free field with ScoreAlwaysAsBinaural set, the point goes on the binaural curve
            // whatever ear is selected.
            if (SignalChannel.OutputChannel?.Transducer != null && SignalChannel.OutputChannel.Transducer.Type.IsFF() && VRACommonSettings.ScoreAlwaysAsBinaural)
            {
                earside = Earside.Binaural;
            }

            // After storing, the frequency jump strategy may move the test on to another
            // frequency.
            StorePoint(earside, vraPoint.Frequency, ToIntLevel(vraPoint.Level), vraPoint.Result.ToAudStatus());
            ExecuteFrequencyJumpStrategy();
        }

        public override void StorePoint(AudStatus status)
        {
            base.StorePoint(status);
            // alreadyScored stops LogPoint from storing the same result on the audiogram a second
            // time.
            LogPoint(status.ToVRAResult(), true);
        }

        private AudiometryCurveData GetAudiometryCurveData(Earside earside, bool create = true)
        {
            var audiogram = GetCurrentAudiogram(earside, create);
            if (audiogram != null)
            {
                // Log data is attached to the curve on first use as the nested VRALogData type.
                // The casts below use the base type, so log data of either type can be read.
                audiogram.ExtraData = audiogram.ExtraData ?? new VRALogData(earside, audiogram.TransducerType);
                // The curve is marked modified on every call, including plain reads through
                // GetLogData.
                audiogram.IsModified = true;
                var data = audiogram.ExtraData as ViewModels.VRALogData;
                data.Points = data.Points ?? new List<VRAPoint>();
            }
            return audiogram;
        }

        /// <summary>
        /// Returns null when create is false and the ear has no curve.
        /// </summary>
        private ViewModels.VRALogData GetLogData(Earside earside, bool create = false) =>
            GetAudiometryCurveData(earside, create)?.ExtraData as ViewModels.VRALogData;

        public void LogPoint(VRAResult result, bool alreadyScored = false)
        {
            if (!IsVRAStarted || !IsLoggingEnabled)
            {
                return;
            }

            // Computed before StopRewardResponseTimer, which would make IsRewardTimerActive false.
            // A replacement needs a closed window, AutoRecord and a previous entry whose result
            // CanReplace accepts, such as a key pressed after a window timed out as Fail.
            var replace = !IsRewardTimerActive && VROASettings.AutoRecord && m_lastLogPoint.HasValue &&
                          result.CanReplace(m_lastLogPoint.Value.Result);
            StopRewardResponseTimer();
            // The window is already stopped at this point, so a Puppet press while puppets are
            // disabled still ends the window without logging.
            if (result == VRAResult.Puppet && !VROASettings.EnablePuppet)
            {
                return;
            }
            var earside = Earside;
            if (SignalChannel.OutputChannel?.Transducer != null && SignalChannel.OutputChannel.Transducer.Type.IsFF() && VRACommonSettings.ScoreAlwaysAsBinaural)
            {
                earside = Earside.Binaural;
            }
            // Without a transducer the entry is recorded as TDH39.
            var transducerType = Transducer?.Type ?? TransducerType.TDH39;
            var frequency = SignalChannel.Frequency;
            var logData = GetLogData(earside, true);
            var logPoint = new LoggingPointViewModel(earside, transducerType, frequency, Level, 
                result, IsNSTPlayed ?? false);

            if (replace && m_lastLogPoint.HasValue)
            {
                // Replacement applies only at the same frequency, level, ear and transducer.
                // Otherwise the new point is added as a separate entry.
                if (m_lastLogPoint.Value.Equals(frequency, Level, earside, transducerType))
                {
                    // The old entry always leaves the log; its audiogram point only if it was
                    // scored by it (a point the audiogram stored just now stays; an NST scores none).
                    if (!alreadyScored && !m_lastLogPoint.Value.IsNst && m_lastLogPoint.Value.Result.CanScore())
                    {
                        DeletePoint(m_lastLogPoint.Value);
                    }
                    // Relies on the previous entry still being last in the list, where LogPoint
                    // appended it.
                    logData.Points.RemoveAt(logData.Points.Count - 1);
                }
                else
                {
                    replace = false;
                }
            }

            logData.Points.Add(logPoint.VRAPoint);
            // A response in a no-sound trial is no threshold, so it is logged but not scored.
            if (!alreadyScored && !logPoint.IsNst && result.CanScore())
            {
                StorePoint(earside, logPoint);
            }

            m_lastLogPoint = logPoint;
            // Clears the pending result so the next window's timeout check starts from NotScored.
            m_logResult = VRAResult.NotScored;

            // The open log window mirrors the change by replacing its last row or adding a new
            // one.
            if (replace)
            {
                m_loggingViewModel?.ReplaceLastLogPoint(logPoint);
            }
            else
            {
                m_loggingViewModel?.AddLogPoint(logPoint);
            }
        }

        private void DeleteLastLogPoint()
        {
            // With the logging window open, its view model undoes a scored point of its table.
            // Otherwise the stored log is trimmed, but only when its last entry is this point.
            if (m_lastLogPoint is LoggingPointViewModel lastLogPoint)
            {
                if (m_loggingViewModel != null && m_loggingViewModel.DeleteLastLogPoint(lastLogPoint))
                {
                    m_lastLogPoint = null;
                }
                else
                {
                    // Log data is read for the ear the point was logged on, without creating a
                    // curve.
                    var logData = GetLogData(lastLogPoint.Earside);
                    if (logData?.Points != null)
                    {
                        var lastLoggedPoint = logData.Points.LastOrDefault();
                        if (lastLoggedPoint != null && lastLoggedPoint.Equals(lastLogPoint.VRAPoint))
                        {
                            logData.Points.Remove(lastLoggedPoint);
                            m_lastLogPoint = null;
                            m_loggingViewModel?.Update();
                        }
                    }
                }
            }
        }

        //================================================================================
        // Data
        //================================================================================

        public class VRALogData : Modules.VROAModule.ViewModels.VRALogData
        {
            public VRALogData() { }

            public VRALogData(Earside earside, TransducerType transducerType) :
                base(earside, transducerType)
            {
            }
        }

        //================================================================================
        // Show Methods
        //================================================================================

        internal void ShowLoggingView()
        {
            // Any exception raised while opening the window is shown in an error box instead of
            // propagating.
            try
            {
                if (IsLoggingEnabled)
                {
                    if (m_loggingViewModel == null)
                    {
                        // Created lazily and reused across shows until a reset, a reload of
                        // defaults or turning off logging disposes it.
                        m_loggingViewModel = new VRALoggingViewModel(this);
                    }
                    // The callback restores the saved window position when the window opens and
                    // saves it to VROASettings when it closes.
                    ModuleController.DialogHelper.ShowWindow(m_loggingViewModel, (window, isOpen) =>
                    {
                        if (isOpen)
                        {
                            WindowsPositionHelper.RecallPosition(VROASettings.LogWindowPosition, window, true);
                        }
                        else
                        {
                            VROASettings.LogWindowPosition = WindowsPositionHelper.StorePosition(window);
                        }
                    });
                    ModuleController.DialogHelper.BringToFront(m_loggingViewModel);
                }
            }
            catch (Exception ex)
            {
                SuiteProps.ErrorMessageBox(ex.Message);
            }
        }

        public override bool CommandExecuter(Commands command)
        {
            switch (command)
            {
                // Each response button maps to one result passed to LogPoint. Every case handled
                // here returns true, and all other commands go to base.
                case Commands.Button3Down:
                    LogPoint(VRAResult.Pass);
                    return true;
                case Commands.Button4Down:
                    LogPoint(VRAResult.Fail);
                    return true;
                case Commands.Button5Down:
                    LogPoint(VRAResult.Inattentive);
                    return true;
                case Commands.Button6Down:
                    LogPoint(VRAResult.Useless);
                    return true;
                case Commands.Button7Down:
                    LogPoint(VRAResult.Puppet);
                    return true;
                case Commands.CorrectDown: // Delete last LoggedData 
                    DeleteLastLogPoint();
                    return true;
                case Commands.ViewNSTResultDown:
                    IsNSTRevealed = !IsNSTRevealed;
                    return true;
                default:
                    return base.CommandExecuter(command);
            }
        }

        public string InformationText => string.Empty;

        public string TestStatusText => string.Empty;

        public ICommand LogPointCommand { get; protected set; }

        /// <summary>
        /// The setup screen is built on the shared VROASettings under this test's localized name.
        /// </summary>
        protected override ISetup GenerateSetup()
        {
            return new BaseSetupViewModel(VROASettings, EnumLocalizationConverter.Convert(TestId.TradVisualReinforcementAudiometry), 
                TestId.TradVisualReinforcementAudiometry);
        }

        protected override FrameworkElement GenerateView()
        {
            return new VRATraditionalTestView(this);
        }
    }
}
