/*
 * A streaming device's display name and hardware id.
 */
namespace Common.Interfaces.Core.Aud
{
    public interface IStreamingDeviceInfo
    {
        string Name { get; }

        string HardwareId { get; }
    }
}
