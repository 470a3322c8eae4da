/*
 * Contract for loopback: listing devices, choosing a Device, an IsActive switch and Update.
 */
using System.Collections.Generic;

namespace Common.Interfaces.Core.Aud
{
    public interface ILoopbackControl
    {
        IList<IStreamingDeviceInfo> EnumerateDevices(bool addNone);

        IStreamingDeviceInfo Device { get; set; }

        bool IsActive { get; set; }

        void Update();
    }
}
