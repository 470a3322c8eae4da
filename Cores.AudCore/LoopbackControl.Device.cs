using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Aud;

namespace Cores.AudCore
{
    public partial class LoopbackControl
    {
        /// <summary>Keeps the chosen device if it belongs to this audiometer's hardware, else takes the first that does.</summary>
        private void CheckSelfDevice()
        {
            IList<IStreamingDeviceInfo> devices = EnumerateDevices(false);
            if (m_deviceInfo == null || !devices.Any(d => d.HardwareId == m_deviceInfo.HardwareId))
                m_deviceInfo = devices.FirstOrDefault();
        }
    }
}
