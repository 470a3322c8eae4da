/*
 * Wraps a hardware device as a Windows audiometer on top of BaseAudiometer. The constructor builds
 * a file-safe device name from the hardware identifiers. Three native engine pointers are handed
 * out as they are held in fields. Disposal is routed by the disposing flag: explicit disposal runs
 * managed cleanup and then base.Dispose(true), while finalization runs unmanaged cleanup and then
 * base.Dispose(false).
 */
using Cores.AudCore;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Hardware;
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

using Seldavex.MvvmTools.Helpers.Implementations;
using Pix;

namespace Hardware.WinHardware
{

public unsafe partial class WinAudiometer : BaseAudiometer, IAudiometer
{
    /// <summary>
    /// Wraps a hardware device as an audiometer; the mixer, mux and gain filter pointers start null
    /// and are read back here; the base sets them on Activate.
    /// </summary>
    public WinAudiometer(IHardware hardware, IntPtr hwnd) : base(hardware, hwnd)
    {
        this.m_winAudioMixer = null;
        this.m_outputMux = null;
        this.m_outputGainFilter = null;
        this.m_deviceName = null;
        // If building the name throws, the finally block disposes the base so whatever its
        // constructor acquired is released, and the exception still propagates.
        bool constructed = false;
        try
        {
        // The hardware Id and HardwareId are joined by an underscore before sanitizing, so Id "A"
        // and HardwareId "B" give "A_B".
        if (hardware.HardwareId != null)
        {
                this.m_deviceName = FileHelper.GetSafeFileName(hardware.Id + "_" + hardware.HardwareId, true);
        }
        else
        {
                this.m_deviceName = FileHelper.GetSafeFileName(this.Hardware.Id, true);
        }
        // Keeps the instance reachable up to this point, so the finalizer cannot run
        // mid-construction.
        GC.KeepAlive(this);
        constructed = true;
        }
    finally
    {
            if (!constructed)
        {
                base.Dispose(true);
        }
    }
    }

    public string DeviceName => m_deviceName;

    public unsafe CPixAudioMixer* GetAudioMixer()
    {
        return this.m_winAudioMixer;
    }

    public unsafe CPixAudioMux* GetOutputMux()
    {
        return this.m_outputMux;
    }

    public unsafe CPixGainFilter* GetOutputGainFilter()
    {
        return this.m_outputGainFilter;
    }

    public override void Deactivate()
    {
        base.Deactivate();
    }

    private WinDevice WinDevice
    {
        get
        {
            // Throws InvalidCastException if the device is not a WinDevice.
            WinDevice winDev = (WinDevice)this.Hardware.Device;
            GC.KeepAlive(this);
            return winDev;
        }
    }

    private void SetDeviceName()
    {
    }

    // The engine objects are the base's; WinAudiometer holds nothing of its own to release.
    private void DisposeManagedResources()
    {
    }

    private void DisposeUnmanagedResources()
    {
    }

    [HandleProcessCorruptedStateExceptions]
    protected override void Dispose(bool disposing)
    {
        // The early return makes each call reach base.Dispose once, with the matching flag.
        if (disposing)
        {
            try
            {
                DisposeManagedResources();
            }
        finally
        {
            base.Dispose(true);
        }
            return;
        }
    try
    {
        DisposeUnmanagedResources();
    }
finally
{
        base.Dispose(false);
}
    }
}
}
