/*
 * Keeps only the machine's streaming devices whose hardware ID matches the owning audiometer's
 * hardware, and stores the selected device and an active flag. It supplies a native context that
 * falls back to the audiometer's own context when none was given. If the device changes while the
 * control is active, it calls CheckSelfDevice and then pushes a signal-type update through the
 * audiometer. While inactive, the control only stores the choice until IsActive is set to true.
 * Disposal runs through the virtual Dispose(bool), which both Dispose() and the finalizer reach.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Cores.CoreEx;
using Pix;

namespace Cores.AudCore
{
    public partial class LoopbackControl
        : ILoopbackControl
        , IDisposable
    {
        /// <summary>
        /// Optional native context; null means GetContext borrows the audiometer's context each
        /// time it is asked.
        /// </summary>
        protected unsafe CPixContext* m_context;
        protected BaseAudiometer m_audiometer;
        protected IStreamingDeviceInfo m_deviceInfo;
        protected bool m_isActive = false;

        #region Constructor

        /// <summary>
        /// Passes a null context, so GetContext always defers to the audiometer for this instance.
        /// </summary>
        public unsafe LoopbackControl(BaseAudiometer audiometer)
            : this(audiometer, null)
        {
        }

        public unsafe LoopbackControl(BaseAudiometer audiometer, CPixContext* context)
        {
            m_context = null;
            m_isActive = false;
            m_context = context;
            m_audiometer = audiometer;
        }
        #endregion

        #region Destructor

        ~LoopbackControl()
        {
            Dispose(false);
        }
        #endregion

        #region ILoopbackControl Members

        /// <summary>
        /// Filters the enumerated list in place. With no HardwareIds array, a device must match the
        /// single HardwareId. Otherwise it must match at least one entry of HardwareIds.
        /// </summary>
        public virtual IList<IStreamingDeviceInfo> EnumerateDevices(bool addNone)
        {
            IList<IStreamingDeviceInfo> devices = StreamingDeviceInformation.Enumerate(false);
            for (int index = 0; index < devices.Count; index++)
            {
                string hardwareId = devices[index].HardwareId;
                bool removeDevice;
                if (m_audiometer.Hardware.HardwareIds == null)
                    removeDevice = !StreamingDeviceInformation.Match(m_audiometer.Hardware.HardwareId, hardwareId);
                else removeDevice = true;
                if (removeDevice && m_audiometer.Hardware.HardwareIds != null)
                {
                    string[] hardwareIds = m_audiometer.Hardware.HardwareIds;
                    removeDevice = true;
                    for (int id = 0; id < hardwareIds.Length; id++)
                    {
                        if (StreamingDeviceInformation.Match(hardwareIds[id], devices[index].HardwareId))
                        {
                            removeDevice = false;
                            break;
                        }
                    }
                }
                if (removeDevice)
                {
                    devices.RemoveAt(index);
                    // Stepping back keeps the next device from being skipped after a removal. For
                    // [A, B, C] where only B matches: A is removed at 0, index returns to 0 for B,
                    // and C is removed, leaving [B].
                    index--;
                }
            }
            if (addNone)
                devices.Insert(0, new StreamingDeviceInformation(null));
            GC.KeepAlive(this);
            return devices;
        }

        public virtual IStreamingDeviceInfo Device
        {
            get
            {
                return m_deviceInfo;
            }
            set
            {
                if (m_deviceInfo != value)
                {
                    m_deviceInfo = value;
                    if (m_isActive)
                    {
                        CheckSelfDevice();
                        // The SignalType flag is set before Update so that this update covers the
                        // device change.
                        m_audiometer.m_globalUpdateFlags |= SignalUpdateFlags.SignalType;
                        m_audiometer.Update();
                    }
                    GC.KeepAlive(this);
                }
            }
        }

        public virtual bool IsActive
        {
            get
            {
                return m_isActive;
            }
            set
            {
                if (value != m_isActive)
                {
                    m_isActive = value;
                    // Only activation checks the device; setting false just clears the flag, and a
                    // device chosen while inactive is checked here later.
                    if (value)
                    {
                        CheckSelfDevice();
                    }
                }
            }
        }

        public void Update()
        {
        }

        protected unsafe CPixContext* GetContext()
        {
            CPixContext* context = m_context;
            CPixContext* sourceContext;
            if (context != null)
                sourceContext = context;
            else sourceContext = m_audiometer.GetContext();
            // KeepAlive keeps this object reachable until the pointer has been read, so the
            // finalizer cannot run in the middle of the call.
            GC.KeepAlive(this);
            return sourceContext;
        }

        #endregion

        #region CPixObject override

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion // CPixObject override

        #region IDisposable Members

    public void Dispose()
        {
            // Dispose(true) runs first, then finalization is suppressed so the cleanup is not
            // repeated with disposing false.
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        #endregion
    }
}
