/*
 * How audio is played: conventionally, monaurally or as playback.
 */
namespace Common.Interfaces.Enums
{
    public enum AudioMode
    {
        Conventional,
        Monaural,
        Playback,
    }
}
