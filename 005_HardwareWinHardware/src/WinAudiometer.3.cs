using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Hardware;
using Cores.AudCore;

namespace Hardware.WinHardware
{
    public partial class WinAudiometer : BaseAudiometer, IAudiometer
    {
        public string DeviceName
        {
            get { return m_deviceName; }
        }

        public unsafe CPixAudioMixer* GetAudioMixer()
        {
            return m_winAudioMixer;
        }

        public unsafe CPixAudioMux* GetOutputMux()
        {
            return m_outputMux;
        }

        public unsafe CPixGainFilter* GetOutputGainFilter()
        {
            return m_outputGainFilter;
        }

        public override void Activate()
        {
            // Demo mode needs both the configuration flag and the hardware's "DemoDevice" option
            // set to "true"; it is set before base activation so the base sees the final value.
            m_demoMode = m_configuration.IsDemoMode && Hardware.CheckOption("DemoDevice", "true");
            base.Activate();
        }

        public override void Deactivate()
        {
            base.Deactivate();
        }

        private WinDevice WinDevice 
        { 
            get 
            {
                WinDevice device = (WinDevice)Hardware.Device;
                GC.KeepAlive(this);
                return device; 
            } 
        }


        private void SetDeviceName()
        {
        }

        /// <summary>
        /// Lets corrupted-state exceptions from native teardown reach this method's handlers under
        /// .NET Framework 4.8.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // The finally always runs base disposal, even if managed or native cleanup throws.
                try
                {
                    DisposeManaged();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                // Finalizer path: only native resources are released, since managed objects may
                // already be finalized.
                try
                {
                    DisposeNative();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }        
    }
}
