using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Cores.AudCore
{
    /// <summary>Sound-card playback: an output type routes both channels to the hardware's transducer of that kind.</summary>
    public class PlaybackControl : BaseAudPlaybackControl
    {
        public PlaybackControl(IHardware hardware, nint hWnd) : base(hardware, hWnd)
        {
        }

        protected override void SetOutputType(OutputType outputType)
        {
            ITransducer transducer = Hardware.Transducers?.FirstOrDefault(t => t.Type == outputType.TransducerType());
            for (int i = 0; i < 2; i++)
                Channels[i].OutputChannel = transducer == null ? null : new OutputChannel(transducer);
        }
    }
}
