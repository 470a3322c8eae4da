/*
 * Whether the audiometer runs as a full audiometer or only as a playback control.
 */
namespace Common.Interfaces.Core.Common
{
    public enum AudiometerMode
    {
        Audiometer,
        PlaybackControl,
    }
}
