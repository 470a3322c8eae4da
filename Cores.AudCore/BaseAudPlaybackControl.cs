using System;
using System.Runtime.ExceptionServices;

using Common.Interfaces.Hardware;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Pix;

namespace Cores.AudCore
{
    /// <summary>
    /// Provides computer sound card control functionality.
    /// </summary>
    public abstract class BaseAudPlaybackControl
        : BaseAudiometer
        , IPlaybackControl
    {
        #region Fields
        private OutputType m_outputType;
        private SignalType m_signalType;
        private int m_frequency;
        private double m_level;
        private double m_maxLevel;
        private bool m_isPlaying;
        private Earside m_enabledOutput = Earside.Binaural;
        #endregion //Fields

        #region Constructor
        /// <summary>
        /// Initializes new instance of PlaybackControl class.
        /// </summary>
        /// <param name="hardware">Hardware description.</param>
        /// <param name="hWnd">Current window handle.</param>
        /// <param name="sharedMode">Specified whether play device should be opened in SharedMode (true) or ExclisiveMode (false).</param>
        public BaseAudPlaybackControl(IHardware hardware, nint hWnd, bool sharedMode) : base(hardware, hWnd, default(CPixAudio.CPixAudioAPI))
        {
            // If setting the mode throws, the base part is disposed before the exception is
            // rethrown, so a half-built instance does not keep the device open.
            try
            {
                Mode = AudiometerMode.PlaybackControl;
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Initializes new instance of PlaybackControl class.
        /// </summary>
        /// <param name="hardware">Hardware description.</param>
        /// <param name="hWnd">Current window handle.</param>
        public BaseAudPlaybackControl(IHardware hardware, nint hWnd) : base(hardware, hWnd, default(CPixAudio.CPixAudioAPI))
        {
            // Same cleanup as the other constructor: a failure while setting the mode disposes the
            // base part and rethrows.
            try
            {
                Mode = AudiometerMode.PlaybackControl;
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }
        #endregion

        #region IAudioPlaybackControl Members

        /// <summary>Gets or sets output type.</summary>
        /// 
        /// <seealso>IPlaybackControl.OutputType</seealso>
        public virtual OutputType OutputType
        {
            get
            {
                return m_outputType;
            }
            set
            {
                // Setting the same output type again does nothing, so no update cycle is started.
                if (m_outputType == value)
                    return;
                m_outputType = value;

                // The change is made between SuspendUpdate and ResumeUpdate(true), so the device
                // sees one combined update instead of a partial state.
                SuspendUpdate();
                SetOutputType(value);
                m_maxLevel = GetMaxOutputLevel();
                ResumeUpdate(true);
            }
        }
        /// <summary>Sets selected output.</summary>
        /// 
        /// <seealso>IPlaybackControl.OutputType</seealso>
        protected abstract void SetOutputType(OutputType outputType);

        /// <summary>Gets or sets signal type.</summary>
        /// 
        /// <seealso>IPlaybackControl.SignalType</seealso>
        public virtual SignalType SignalType
        {
            get
            {
                return m_signalType;
            }
            set
            {
                if (value != m_signalType)
                {
                    m_signalType = value;
                    SuspendUpdate();
                    // Both channels always get the same signal type; indices 0 and 1 are the two
                    // sides.
                    for (int i = 0; i < 2; i++)
                        Channels[i].SignalType = value;
                    m_maxLevel = GetMaxOutputLevel();
                    ResumeUpdate(true);
                }
            }
        }

        /// <summary>Gets or sets signal frequency.</summary>
        /// 
        /// <seealso>IPlaybackControl.Frequency</seealso>
        public virtual int Frequency
        {
            get
            {
                return m_frequency;
            }
            set
            {
                // An equal value returns early, so repeated assignments cause no device update.
                if (value != m_frequency)
                {
                    m_frequency = value;
                    SuspendUpdate();
                    for (int i = 0; i < 2; i++)
                        Channels[i].Frequency = value;
                    m_maxLevel = GetMaxOutputLevel();
                    ResumeUpdate(true);
                }
            }
        }

        /// <summary>Gets or sets test signal level.</summary>
        /// 
        /// <seealso>IPlaybackControl.Level</seealso>
        public virtual double Level
        {
            get
            {
                return m_level;
            }
            set
            {
                // Uses exact double equality, so any tiny difference in level still starts an
                // update.
                if (m_level == value)
                    return;

                m_level = value;
                SuspendUpdate();
                for (int i = 0; i < 2; i++)
                    Channels[i].Level = m_level;
                ResumeUpdate(true);
            }
        }

        /// <summary>
        /// Gets maximal output level for default sound device.
        /// </summary>
        public virtual double MaxLevel
        {
            get
            {
                return m_maxLevel;
            }
        }

        /// <summary>
        /// Gets or sets the side whose output is enabled.
        /// </summary>
        public virtual Earside EnableOutput
        {
            get
            {
                return m_enabledOutput;
            }
            set
            {
                // Each channel presents its signal only when the chosen side includes that
                // channel's index; for example, Stereo would enable both 0 and 1 if it includes
                // both.
                if (m_enabledOutput != value)
                {
                    m_enabledOutput = value;
                    SuspendUpdate();
                    for (int i = 0; i < 2; i++)
                        Channels[i].IsSignalPresented = m_enabledOutput.Includes(i);
                    ResumeUpdate(true);
                }
            }
        }

        /// <summary>
        /// Sets input gain for specified channel of audiometre.
        /// </summary>
        /// <param name="gain">Gain value.</param>
        /// <param name="channel">Channel number.</param>
        public virtual void SetInputGain(double gain, int channel)
        {
            SuspendUpdate();
            // A channel of 0 or 1 sets just that channel; any other number, negative or too large,
            // sets the same gain on both channels.
            if (channel >= 0 && channel < 2)
                Channels[channel].InputGain = gain;
            else for (int i = 0; i < 2; i++)
                    Channels[i].InputGain = gain;
            ResumeUpdate(true);
        }

        /// <summary>
        /// Gets input gain for specified channel of audiometre.
        /// </summary>
        /// <param name="channel">Channel number.</param>
        public virtual double GetInputGain(int channel)
        {
            // An out-of-range channel is read as channel 0 and does not throw, unlike
            // SetInputGain, which treats it as "both".
            if (channel < 0 || channel > 1)
                channel = 0;
            try
            {
                return Channels[channel].InputGain;
            }
            finally
            {
                // Keeps this object reachable until the channel has been read, so a finalizer
                // cannot run in the middle of the call.
                GC.KeepAlive(this);
            }
        }
        #endregion // AudioPlaybackControl Members

        #region BaseAudiometer Members

        /// <summary>
        /// Is invoked when activate query is directed to device.
        /// </summary>
        public override void Activate()
        {
            // base.Activate runs inside the suspended block, so the output enable and input
            // routing set below reach the device in the same update.
            SuspendUpdate();
            base.Activate();
            for (int i = 0; i < 2; i++)
            {
                Channels[i].IsSignalPresented = m_enabledOutput.Includes(i );
                // Each output channel is paired with the input channel of the same index.
                Channels[i].InputChannel = i;
            }
            m_maxLevel = GetMaxOutputLevel();
            m_isPlaying = true;
            ResumeUpdate(true);
        }
        #endregion

        #region IPlaybackControl Members

        /// <summary>
        /// Gets IsPlaying state.
        /// </summary>
        public virtual bool IsPlaying
        {
            get
            {
                return m_isPlaying && IsActive;
            }
        }

        /// <summary>
        /// Sets the equalization for 1 or 2 earside
        /// </summary>
        /// <param name="equalization"></param>
        public virtual void SetOutputEqualization(IEqualization equalization, Earside earside)
        {
            SuspendUpdate();
            // A dual side writes the same equalization to both channels; otherwise only the
            // channel at the side's index is written.
            if (earside.IsBinaural())
            {
                Channels[0].SetEqualization(equalization, 0, true);
                Channels[1].SetEqualization(equalization, 0, true);
            }
            else
                Channels[earside.Index()].SetEqualization(equalization, 0, true);
            ResumeUpdate(true);
        }

        #endregion

        public virtual void SetCompressor(double? threshold, double? ratio, double? gain, double? attackTime, double? releaseTime)
        {
            CompressorData data = null;
            // When threshold is null, data stays null and null is written to the channels, which
            // clears compression; the other arguments are then ignored.
            if (threshold != null)
            {
                data = new CompressorData();
                // Missing values default to 10 for attack, 100 for release and 0.025 for ratio;
                // gain is never used.
                data.AttackTime = attackTime ?? 10;
                data.ReleaseTime = releaseTime ?? 100;
                data.Ratio = ratio ?? 0.025;
                data.Threshold = threshold.Value;
            }
            
            // The side is always Earside.Binaural here, so which branch runs depends only on what
            // IsBinaural returns for Binaural.
            if (Earside.Binaural.IsBinaural())
            {
                Channels[0].Compression = data;
                Channels[1].Compression = data;
            }
            else
            {
                Channels[Earside.Binaural.Index()].Compression = data;
            }
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // base.Dispose(true) runs from a finally block, so the base part is released even if
            // cleanup added to the try block throws.
            if (disposing)
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            else base.Dispose(false);
        }
    }
}
