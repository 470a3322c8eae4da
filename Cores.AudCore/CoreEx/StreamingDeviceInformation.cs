using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Common.Interfaces.Core.Aud;
using Pix;

namespace Cores.CoreEx
{
    /// <summary>An audio streaming device of the system, as the engine reports it.</summary>
    public class StreamingDeviceInformation : IStreamingDeviceInfo
    {
        /// <param name="device">null gives the "None" entry.</param>
        public StreamingDeviceInformation(CPixStreamingDevice device)
        {
            Name = device?.Name ?? "None";
            HardwareId = device?.HardwareId;
        }

        public string Name { get; }

        public string HardwareId { get; }

        /// <param name="render">true for playback devices, false for capture devices</param>
        public static IList<IStreamingDeviceInfo> Enumerate(bool render)
        {
            return Module1.Devices.Where(d => d.IsRender == render).Select(d => (IStreamingDeviceInfo)new StreamingDeviceInformation(d)).ToList();
        }

        /// <summary>Whether the id matches the pattern (case-insensitive, '*' any text, '?' one character); a null pattern matches every device.</summary>
        public static bool Match(string pattern, string hardwareId)
        {
            if (pattern == null)
                return true;
            if (hardwareId == null)
                return false;
            string regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(hardwareId, regex, RegexOptions.IgnoreCase);
        }
    }
}
