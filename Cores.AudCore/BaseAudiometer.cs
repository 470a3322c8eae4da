/*
 * Drives a two-channel audiometer through raw pointers to audio-engine objects, which is why the
 * class is unsafe. The constructor creates the engine context and both signal channels. Activate
 * creates the mixer, mux and gain filter, gives each channel an output, opens the mixer unless in
 * demo mode and builds the tinnitus, loopback and playback controls. Update copies each channel's
 * level, on state and input into the mux and gain filter. Deactivate and Dispose release the
 * engine objects. A suspend counter and the update flags let callers batch channel changes into
 * one push.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.SuiteTools;
using Cores.Core.Aud;
using Pix;

namespace Cores.AudCore
{
    /// <summary>
    /// An audiometer on the audio engine: two signal channels (0 = left, 1 = right) whose changes are passed
    /// to the engine's mux and gain filter in one update, unless updates are suspended.
    /// </summary>
    public abstract unsafe class BaseAudiometer : IAudiometer
    {
        protected CPixAudioMixer* m_winAudioMixer;
        protected CPixAudioMux* m_outputMux;
        protected CPixGainFilter* m_outputGainFilter;
        protected string m_deviceName;
        protected bool m_demoMode;
        protected IConfiguration m_configuration;
        /// <summary>
        /// Update does nothing while these flags are None and resets them to None after it pushes.
        /// Activate sets them to All, so its closing push covers every channel value.
        /// </summary>
        protected internal SignalUpdateFlags m_globalUpdateFlags;

        private readonly nint m_hWnd;
        private readonly ISignalChannel[] m_channels;
        private CPixContext* m_context;
        /// <summary>
        /// A nesting count: each SuspendUpdate needs a matching ResumeUpdate, and Update pushes
        /// only when the count is zero.
        /// </summary>
        private int m_suspendCount;
        private bool m_isActive;
        private TinnitusControl m_tinnitusControl;
        private LoopbackControl m_loopbackControl;
        private PlaybackControl m_playbackControl;

        protected BaseAudiometer(IHardware hardware, IntPtr hWnd, CPixAudio.CPixAudioAPI api = default)
        {
            Hardware = hardware;
            m_hWnd = hWnd;
            m_configuration = SuiteProps.Configuration;
            m_context = Module1.New<CPixContext>();
            // Index 0 is the left channel and index 1 the right, matching Earside.Index; Update
            // and GetMaxOutputLevel rely on exactly two entries.
            m_channels = new ISignalChannel[] { new SignalChannel(this), new SignalChannel(this) };
        }

        /// <summary>
        /// The finalizer path skips Deactivate and the managed controls, and releases only the
        /// engine objects and the context.
        /// </summary>
        ~BaseAudiometer()
        {
            Dispose(false);
        }

        public IHardware Hardware { get; }

        public AudiometerMode Mode { get; set; }

        public AudioMode AudioMode { get; set; }

        public bool IsActive => m_isActive;

        public IList<ISignalChannel> Channels => m_channels;

        public ITinnitusControl TinnitusControl => m_tinnitusControl;

        public ILoopbackControl LoopbackControl => m_loopbackControl;

        /// <summary>
        /// When no separate playback control exists, because Mode is PlaybackControl or Activate
        /// has not run, this returns the audiometer itself if a subclass implements
        /// IPlaybackControl, and otherwise null.
        /// </summary>
        public IPlaybackControl PlaybackControl => m_playbackControl ?? this as IPlaybackControl;

        public void SuspendUpdate()
        {
            m_suspendCount++;
        }

        /// <summary>
        /// The decrement stops at zero, so an extra ResumeUpdate cannot drive the count negative.
        /// With update true, Update is called even while the count is still above zero; it then
        /// returns without pushing and keeps the flags for the last resume. For example, if a
        /// caller suspends once and then Activate runs, the count goes 1, 2, 1, and the push waits
        /// for the caller's own ResumeUpdate(true).
        /// </summary>
        public void ResumeUpdate(bool update)
        {
            if (m_suspendCount > 0)
                m_suspendCount--;
            if (update)
                Update();
        }

        /// <summary>Passes the changed channel state to the engine; does nothing while suspended or inactive.</summary>
        public void Update()
        {
            // FreeEngineObjects clears m_isActive together with the pointers, so the inactive
            // check keeps Update from dereferencing released or null engine objects.
            if (m_suspendCount > 0 || !m_isActive || m_globalUpdateFlags == SignalUpdateFlags.None)
                return;
            for (int i = 0; i < 2; i++)
            {
                // For each channel the Level goes to both the gain filter and the mux producer,
                // while IsSignalPresented switches the producer on or off and InputChannel picks
                // the mux input.
                m_outputGainFilter->Gain[i] = m_channels[i].Level;
                m_outputMux->Producer.Level[i] = m_channels[i].Level;
                m_outputMux->Producer.IsOn[i] = m_channels[i].IsSignalPresented;
                m_outputMux->Input[i] = m_channels[i].InputChannel;
            }
            m_globalUpdateFlags = SignalUpdateFlags.None;
        }

        /// <summary>Opens the engine objects, routes each channel to the hardware's first transducer, creates the controls.</summary>
        public virtual void Activate()
        {
            // A repeated Activate returns here, so the engine objects are not created twice.
            if (m_isActive)
                return;
            m_winAudioMixer = Module1.New<CPixAudioMixer>();
            m_outputMux = Module1.New<CPixAudioMux>();
            m_outputGainFilter = Module1.New<CPixGainFilter>();
            m_isActive = true;
            // Update is suspended once the audiometer is active, so any Update reached while the
            // channels get outputs returns early; the single ResumeUpdate(true) at the end pushes
            // the complete state.
            SuspendUpdate();
            // Null when the hardware lists no transducers. In that case, and for channels that
            // already have an output, the channels are left unchanged.
            ITransducer transducer = Hardware.Transducers?.FirstOrDefault();
            foreach (ISignalChannel channel in m_channels)
                if (channel.OutputChannel == null && transducer != null)
                    channel.OutputChannel = new OutputChannel(transducer);
            // In demo mode the engine runs without opening the device.
            if (!m_demoMode)
                ActivateAudioMixer(true);
            // The controls are created on the first activation and reused on later ones.
            m_tinnitusControl = m_tinnitusControl ?? new TinnitusControl(this);
            m_loopbackControl = m_loopbackControl ?? new LoopbackControl(this);
            // In PlaybackControl mode no separate playback control is built, and the
            // PlaybackControl property falls back to the audiometer itself.
            if (Mode != AudiometerMode.PlaybackControl)
            {
                m_playbackControl = m_playbackControl ?? new PlaybackControl(Hardware, m_hWnd);
                m_playbackControl.Activate();
            }
            // Marks everything as changed so the resume below sends every channel value, not just
            // changes made earlier.
            m_globalUpdateFlags = SignalUpdateFlags.All;
            ResumeUpdate(true);
        }

        public virtual void Deactivate()
        {
            // Does nothing when the audiometer is not active. Otherwise it stops the tinnitus
            // control without a soft reset and the playback control, closes the mixer unless in
            // demo mode, and then releases the engine objects.
            if (!m_isActive)
                return;
            m_tinnitusControl?.Deactivate(false);
            m_playbackControl?.Deactivate();
            if (!m_demoMode)
                ActivateAudioMixer(false);
            FreeEngineObjects();
        }

        /// <summary>
        /// The base class does nothing here; subclasses that own a device override it to open it on
        /// true and close it on false.
        /// </summary>
        protected virtual void ActivateAudioMixer(bool activate)
        {
        }

        /// <summary>
        /// Gives subclasses and types in the same assembly the engine context created in the
        /// constructor; it is null after disposal.
        /// </summary>
        protected internal CPixContext* GetContext()
        {
            return m_context;
        }

        /// <summary>
        /// The calibration offset (dB, output level minus hearing level) of the transducer for the side; unset
        /// arguments are taken from the channel. 0 when the transducer has no calibration.
        /// </summary>
        public double CalculateTargetOffset(ISignalChannel channel, Earside earside, ITransducer transducer, int? frequency, SignalType? signalType, AudioMode? audioMode)
        {
            // A transducer passed in takes precedence over the channel's output transducer. Only a
            // Transducer that has a Calibration yields an offset, so any other case returns 0.
            TransducerCalibration calibration = ((transducer ?? channel.OutputChannel?.Transducer) as Transducer)?.Calibration;
            if (calibration == null)
                return 0;
            // A null signal type or frequency is taken from the channel.
            return calibration.GetOffset(earside, signalType ?? channel.SignalType, frequency ?? channel.Frequency);
        }

        /// <summary>The highest level both channels can play at full scale with their current signal.</summary>
        protected double GetMaxOutputLevel()
        {
            // Each offset is negated and the smaller result wins. For example, offsets of 10 on
            // the left and 5 on the right give -10 and -5, so the result is -10 and the left
            // channel sets the limit.
            return Math.Min(-CalculateTargetOffset(m_channels[0], Earside.Left, null, null, null, null),
                -CalculateTargetOffset(m_channels[1], Earside.Right, null, null, null, null));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing true the audiometer also deactivates and disposes its controls. Both
        /// paths release the engine objects and the context.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Deactivate();
                m_tinnitusControl?.Dispose();
                m_loopbackControl?.Dispose();
                m_playbackControl?.Dispose();
            }
            FreeEngineObjects();
            // The null check and the reset to null keep a repeated Dispose from releasing the
            // context a second time.
            if (m_context != null)
                Module1.sr(m_context);
            m_context = null;
        }

        private void FreeEngineObjects()
        {
            // The pointers are reset to null after release, so later calls to this method skip
            // them and Update, which is already blocked by the inactive flag, never sees stale
            // addresses.
            m_isActive = false;
            if (m_winAudioMixer != null)
                Module1.sr(m_winAudioMixer);
            if (m_outputMux != null)
                Module1.sr(m_outputMux);
            if (m_outputGainFilter != null)
                Module1.sr(m_outputGainFilter);
            m_winAudioMixer = null;
            m_outputMux = null;
            m_outputGainFilter = null;
        }
    }
}
