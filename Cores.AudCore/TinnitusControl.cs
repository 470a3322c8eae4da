/*
 * Drives tinnitus masking through the owning audiometer. For each side, the loudest compensated
 * level among the masking signals becomes that side's channel level, and each signal gets its
 * distance below that level as an external offset. Maximum offsets per side come from the
 * channel-0 transducer's frequencies between 125 and MaxFrequency. They are recomputed when
 * MaxFrequency changes or an OutputChannel property change arrives. Any change to the signal list
 * calls UpdateSignals. Deactivate unhooks the property handler, restores the stored audio mode and
 * input channel 0, and, unless the reset is soft, disposes the signals and releases the native
 * mux.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using System.Collections.Specialized;

using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Pix;

namespace Cores.AudCore
{
    /// <summary>
    /// Provides computer sound card control functionality.
    /// </summary>
    public partial class TinnitusControl
    : ITinnitusControl
    {
        #region Fields
        private BaseAudiometer m_audiometer;
        private AudioMode m_audioMode;
        /// <summary>
        /// Native mux, null until created and set back to null by Destroy; GetProducer hands it out
        /// cast to a producer pointer.
        /// </summary>
        private unsafe CPixAudioMux* m_muxProducer;
        private bool m_isActive;

        private ObservableCollection<ITinnitusSignal> m_signals;
        /// <summary>
        /// Handler attached to channel 0's PropertyChanged; Deactivate detaches it and clears the
        /// field.
        /// </summary>
        private PropertyChangedEventHandler m_signalPropertyChangeHandler;

        /// <summary>
        /// Largest target offset per side, indexed by the side's integer value; it stays at zero
        /// until CalculateOffsets runs with an active audiometer.
        /// </summary>
        private double[] m_maxOffsets = new double[2];
        /// <summary>
        /// Upper bound of the frequency band that CalculateOffsets considers.
        /// </summary>
        private int m_maxFrequency = 12500;
        #endregion //Fields

        #region Constructor
        /// <summary>
        /// Initializes new instance of TinnitusControl class.
        /// </summary>
        /// <param name="audiometer">Owning audiometer.</param>
        public unsafe TinnitusControl(BaseAudiometer audiometer)
        {
            m_audiometer = audiometer;
            m_muxProducer = null;
            m_signals = new ObservableCollection<ITinnitusSignal>();
            // Subscribed at construction, so every later list change, including Clear in Destroy,
            // reaches UpdateSignals.
            m_signals.CollectionChanged += new NotifyCollectionChangedEventHandler(OnSignalCollectionChanged);
            GC.KeepAlive(this);

        }
        #endregion

        #region Destructor
        /// <summary>
        /// Finalizer.
        /// </summary>
        ~TinnitusControl()
        {
            Dispose(false);
        }
        #endregion

        #region ITinnitusControl Members

        /// <summary>
        /// Restores device default modes.
        /// </summary>
        public virtual unsafe void Deactivate(bool softReset)
        {
            // The flag is cleared first, so repeat calls do nothing.
            if (m_isActive)
            {
                m_isActive = false;
                if (m_signalPropertyChangeHandler != null)
                {
                    ISignalChannel channel = m_audiometer.Channels[0];
                    GC.KeepAlive(this);
                    channel.PropertyChanged -= m_signalPropertyChangeHandler;
                    m_signalPropertyChangeHandler = null;
                }
                // A soft reset keeps the signals and the mux alive; a full reset disposes them
                // before the mode is restored.
                if (!softReset)
                    Destroy();
                // Restores the mode held in m_audioMode, after which channel 0 is switched back to
                // input 0.
                m_audiometer.AudioMode = m_audioMode;
                {
                    ISignalChannel channel = m_audiometer.Channels[0];
                    GC.KeepAlive(this);
                    channel.InputChannel = 0;
                }
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Gets active state.
        /// </summary>
        public virtual bool IsActive
        {
            get
            {
                return m_isActive;
            }
        }

        /// <summary>
        /// Gets collection of tinnitus masking signals.
        /// </summary>
        public virtual IList<ITinnitusSignal> Signals
        {
            get
            {
                return m_signals;
            }
        }

        /// <summary>
        /// Creates new tinnitus signal.
        /// </summary>
        public virtual ITinnitusSignal CreateSignal()
        {
            // Returns null while the audiometer is inactive; the new signal is not added to
            // Signals here.
            if (!m_audiometer.IsActive)
            {
                GC.KeepAlive(this);
                return null;
            }
            return new TinnitusSignal(m_audiometer, this);
        }

        /// <summary>
        /// Gets maximum level available for output.
        /// </summary>
        public virtual double GetMaxLevel(Earside earside)
        {
            int index;
            // Takes the smallest maximum over all signals: maxima of 90 and 80 give 80, and an
            // empty list returns double.MaxValue.
            double outlevel = double.MaxValue;
            for (index = 0; index < m_signals.Count; index++)
            {
                outlevel = Math.Min(outlevel, m_signals[index].GetMaxLevel(earside));
            }
            GC.KeepAlive(this);
            return outlevel;
        }

        #endregion

        #region Internal

        internal IList<ISignalChannel> Channels
        {
            get
            {
                {
                    IList<ISignalChannel> channels = m_audiometer.Channels;
                    GC.KeepAlive(this);
                    return channels;
                }
            }
        }

        internal ISignalChannel SignalChannel
        {
            get
            {
                {
                    ISignalChannel channel = m_audiometer.Channels[0];
                    GC.KeepAlive(this);
                    return channel;
                }
            }
        }

        internal ITransducer Transducer
        {
            get
            {
                {
                    // Depends on channel 0 having an output channel; CalculateOffsets checks this
                    // for null before reading Transducer.
                    ISignalChannel channel = m_audiometer.Channels[0];
                    GC.KeepAlive(this);
                    ITransducer transducer = channel.OutputChannel.Transducer;
                    GC.KeepAlive(this);
                    return transducer;
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets CPixAudioMux producer emulator instance.
        /// </summary>
        public unsafe CPixAudioProducer* GetProducer()
        {
            // Returns null whenever no mux is held.
            return (CPixAudioProducer*)m_muxProducer;
        }

        /// <summary>
        /// Gets maximum frequency for acoustical compensation estimation.
        /// </summary>
        public virtual int MaxFrequency
        {
            get
            {
                return m_maxFrequency;
            }
            set
            {
                if (value != m_maxFrequency)
                {
                    m_maxFrequency = value;
                    // Only the offsets are recomputed here; signal maximum levels and channel
                    // levels are left as they are.
                    CalculateOffsets();
                }
            }
        }

        internal double GetMaxOffset(Earside earside)
        {
            // Only sides whose integer value is 0 or 1 fit the two-entry array.
            return m_maxOffsets[(int)earside];
        }

        /// <summary>
        /// Updates masking noise levels.
        /// </summary>
        public virtual void Update()
        {
            {
                UpdateLevels(Earside.Binaural);
            }
        }

        internal void UpdateLevels(Earside earside)
        {
            // Dual-side values split into one pass per side.
            if (earside.IsLikeDualSide())
            {
                UpdateLevels(Earside.Left);
                UpdateLevels(Earside.Right);
            }
            else
            {
                var outputChannel = m_audiometer.Channels[0].OutputChannel;
                GC.KeepAlive(this);
                // Without an output channel on channel 0, nothing is changed for this side.
                if (outputChannel == null)

                {
                    GC.KeepAlive(this);
                    return;
                }
                else
                {
                    int signalIndex;
                    // Starting at -1000 lets any real level win; with no signals, the side's
                    // channel gets -1000.
                    double finalLevel = -1000;
                    for (signalIndex = 0; signalIndex < m_signals.Count; signalIndex++)
                    {
                        double level = ((TinnitusSignal)m_signals[signalIndex]).GetCompensatedLevel(earside);
                        if (finalLevel < level)
                            finalLevel = level;
                    }
                    {
                        IList<ISignalChannel> channels = m_audiometer.Channels;
                        GC.KeepAlive(this);
                        // The channel is chosen by the side's integer value, the same index used
                        // for the offset array.
                        channels[(int)earside].Level = finalLevel;
                    }
                    // Each signal gets a non-positive offset. Compensated levels of 40 and 55 set
                    // the channel to 55 and the offsets to -15 and 0.
                    for (signalIndex = 0; signalIndex < m_signals.Count; signalIndex++)
                    {
                        ((TinnitusSignal)m_signals[signalIndex]).SetExternalLevelOffset(earside,
                            ((TinnitusSignal)m_signals[signalIndex]).GetCompensatedLevel(earside) - finalLevel);
                    }
                    GC.KeepAlive(this);
                }
            }
        }

        #region BaseTestFlowMember

        private void OnSignalCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                // Every action, including the Reset raised by Clear, falls through to
                // UpdateSignals.
                default:
                    break;
            }
            UpdateSignals();
        }
        #endregion

        #region Helpers
        private unsafe void Destroy()
        {
            // Signals are disposed before Clear, and Clear raises a Reset change that runs
            // UpdateSignals on the emptied list.
            foreach (ITinnitusSignal signal in m_signals)
            {
                if (signal != null)
                    signal.Dispose();
            }
            m_signals.Clear();
            CPixAudioMux* muxProducer = m_muxProducer;
            if (muxProducer != null)
            {
                // Module1.sr takes the mux, and the field is nulled so a later Dispose does not
                // pass it again.
                Module1.sr(muxProducer);
                m_muxProducer = null;
            }
            GC.KeepAlive(this);
        }

        private unsafe void CalculateOffsets()
        {
            int index;
            double maxOffset;
            BaseAudiometer port = m_audiometer;
            // Offsets are left untouched while the audiometer is inactive or channel 0 has no
            // output channel.
            if (port != null && port.IsActive)
            {
                ISignalChannel channel;
                {
                    ISignalChannel channel1 = m_audiometer.Channels[0];
                    GC.KeepAlive(this);
                    channel = channel1;
                }
                if (channel.OutputChannel == null)
                {
                    GC.KeepAlive(this);
                }
                else
                {
                    ITransducer transducer;
                    transducer = Transducer;

                    double currentMaxOffset, maximumOffset;
                    int frequency, frequencyIndex;
                    for (index = 0; index < 2; index++)
                    {
                        maximumOffset = -1000;
                        for (frequencyIndex = 0; frequencyIndex < transducer.Frequencies.Count; frequencyIndex++)
                        {
                            frequency = transducer.Frequencies[frequencyIndex];
                            // Frequencies below 125 or above m_maxFrequency are skipped; with the
                            // default 12500, an entry of 16000 is ignored while 8000 counts.
                            if (frequency >= 125 && frequency <= m_maxFrequency)
                            {
                                {
                                    {
                                        ISignalChannel channel1 = m_audiometer.Channels[0];
                                        GC.KeepAlive(this);
                                        // Each side is evaluated for a Wave signal in Playback
                                        // mode, whatever the channel's current signal type and
                                        // mode.
                                        currentMaxOffset = m_audiometer.CalculateTargetOffset(channel1, (Earside)index, transducer, frequency, SignalType.Wave, AudioMode.Playback);
                                    }
                                    if (maximumOffset > currentMaxOffset)
                                        maxOffset = maximumOffset;
                                    else
                                        maxOffset = currentMaxOffset;
                                    maximumOffset = maxOffset;
                                }
                            }
                        }
                        // If no transducer frequency lies in the band, the side keeps -1000.
                        m_maxOffsets[index] = maximumOffset;
                    }
                }
            }
            else
            {
                GC.KeepAlive(this);
            }
        }

        private void OnSignalPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            int index;
            BaseAudiometer port = m_audiometer;
            if (port != null && port.IsActive)
            {
                // Only an OutputChannel change is handled. Offsets are recomputed first, then each
                // signal's maximum levels, then the channel levels for both sides.
                if (args.PropertyName == "OutputChannel")
                {
                    CalculateOffsets();
                    for (index = 0; index < m_signals.Count; index++)
                    {
                        ((TinnitusSignal)m_signals[index]).UpdateMaxLevels();
                    }
                    // The SuspendUpdate scope wraps the level writes for both sides and ends when
                    // the using block is left.
                    using (new SuspendUpdate(m_audiometer))
                    {
                        UpdateLevels(Earside.Binaural);
                    }
                }
            }
            else
            {
                GC.KeepAlive(this);
            }
        }


        #endregion //Helpers

        #region CPixObject override

        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose(bool disposing)
        {
            // From the finalizer only the native mux is released; the managed signals may be
            // finalized already.
            if (disposing)
                Destroy();
            else if (m_muxProducer != null)
                Module1.sr(m_muxProducer);
        }
        #endregion // CPixObject override

        #region IDisposable Members

        public void Dispose()
        {
            // Dispose(true) disposes the signals and releases the mux, then finalization is
            // suppressed so the finalizer path does not release the mux again.
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        #endregion
    }
}
