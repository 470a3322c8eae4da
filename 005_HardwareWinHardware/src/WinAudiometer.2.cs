using System;
using Common.Interfaces.Core.CmnType;
using Common.Interfaces.Core.Hardware;
using Cores.Aud.Common.Interfaces.Core;
using Common.Interfaces.Core.Utils;
using Cores.AudCore;
using Cores.AudCore.AudTest;
using Cores.AudCore.AudTest.Device;

using Common.Interfaces.Core.Aud;
using System.Runtime.ExceptionServices;
using Common.Interfaces.Hardware;
using Pix;

namespace Hardware.WinHardware
{
	public class WinAudiometer : BaseAudiometer, IAudiometer
	{
		public string DeviceName => m_deviceName;

		#region Audio Device
		/// <summary>
		/// Returns raw native pointers owned by this object; callers must not keep them past
		/// Dispose.
		/// </summary>
		public unsafe CPixAudioMixer* GetAudioMixer() { return m_winAudioMixer; }
		public unsafe CPixAudioMux*   GetOutputMux()  { return m_outputMux; }		
		public unsafe CPixGainFilter* GetOutputGainFilter() { return m_outputGainFilter; }
		#endregion


		//---------------------------------------------------------------------
		//---------------------------------------------------------------------

		public override void Activate()
		{
			// Demo mode needs both the configuration flag and the device option "DemoDevice" set
			// to "true"; it is set before base activation so the base class sees the current
			// value.
			m_demoMode = m_configuration.IsDemoMode && this.Hardware.CheckOption("DemoDevice", "true");
			base.Activate();
		}

		//---------------------------------------------------------------------

		public override void Deactivate()
		{
			base.Deactivate();
		}

		//---------------------------------------------------------------------
		//---------------------------------------------------------------------

		protected override void ActivateAudioMixer(bool activate)
		{
			base.ActivateAudioMixer(activate);
			WinDevice.Activate(activate);
			// Keeps this object reachable until the native device call returns, so a finalizer
			// cannot release resources mid-call.
			GC.KeepAlive(this);
		}

		//---------------------------------------------------------------------

		private WinDevice WinDevice
		{
			get
			{
				// The cast throws InvalidCastException if the hardware device is not a WinDevice.
				WinDevice device = (WinDevice)Hardware.Device;
				GC.KeepAlive(this);
				return device;
			}
		}

		//---------------------------------------------------------------------

		private void SetDeviceName()
		{
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// Dispose - Dispose of the object, releasing any resources it holds.
		/// This override calls the base Dispose method in a finally block 
		/// to ensure that parent resources are always released.
		/// </summary>
		//---------------------------------------------------------------------
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					// Managed code disposal
				}
				finally
				{
					// Base disposal runs in finally, so parent resources are released even if
					// local cleanup throws.
					base.Dispose(true);
				}
			}
			else
			{
				try
				{
					// Unmanaged code disposal
				}
				finally
				{
					// In the finalizer path only unmanaged cleanup may run, so base disposal is
					// passed false.
					base.Dispose(false);
				}
			}
		}
		//---------------------------------------------------------------------       
	}
}
