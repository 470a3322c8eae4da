/*
 * Runs the base mixer activation first, then passes the same on/off flag to WinDevice.
 */
using System;
using Cores.AudCore;

using Common.Interfaces.Core.Aud;

namespace Hardware.WinHardware
{
	public partial class WinAudiometer : BaseAudiometer, IAudiometer
	{
		//---------------------------------------------------------------------
		//---------------------------------------------------------------------

		protected override void ActivateAudioMixer(bool activate)
		{
			base.ActivateAudioMixer(activate);
			WinDevice.Activate(activate);
			// Keeps this instance from being garbage-collected before the device call returns.
			GC.KeepAlive(this);
		}

	}
}
