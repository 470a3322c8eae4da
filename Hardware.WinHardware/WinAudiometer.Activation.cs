using Common.Interfaces.Core.Aud;
using Common.Interfaces.Hardware;
using Cores.AudCore;

namespace Hardware.WinHardware
{
    public partial class WinAudiometer : BaseAudiometer, IAudiometer
    {
        public override void Activate()
        {
            // Demo mode needs both the configuration's demo flag and a hardware "DemoDevice"
            // option of "true"; it is set before base activation runs.
            m_demoMode = m_configuration.IsDemoMode && Hardware.CheckOption("DemoDevice", "true");
            base.Activate();
        }
    }
}
