// Stand-in for the native audio engine (CPix*, the C++/CLI module functions): plain native blocks that keep
// what the code sets. No sound is made and no device is opened.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Pix
{
    public struct CPixAudio
    {
        public enum CPixAudioAPI
        {
            Wasapi,
        }
    }

    /// <summary>The engine context of one audio device.</summary>
    public struct CPixContext
    {
    }

    /// <summary>The device mixer.</summary>
    public struct CPixAudioMixer
    {
    }

    /// <summary>A signal source: its level (dB) and whether it sounds, per channel.</summary>
    public unsafe struct CPixAudioProducer
    {
        public fixed double Level[2];
        public fixed bool IsOn[2];
    }

    /// <summary>A mux is a producer (first field) that routes one input to each output channel.</summary>
    public unsafe struct CPixAudioMux
    {
        public CPixAudioProducer Producer;
        public fixed int Input[2];
    }

    /// <summary>Per channel gain (dB).</summary>
    public unsafe struct CPixGainFilter
    {
        public fixed double Gain[2];
    }

    /// <summary>An audio streaming device of the system.</summary>
    public class CPixStreamingDevice
    {
        public string Name;
        public string HardwareId;
        public bool IsRender;
    }

    /// <summary>The engine's global functions.</summary>
    public static unsafe class Module1
    {
        /// <summary>The system's streaming devices; whoever stands in for the system fills it.</summary>
        public static readonly List<CPixStreamingDevice> Devices = new List<CPixStreamingDevice>();

        /// <summary>Allocates a zeroed engine object.</summary>
        public static T* New<T>(T value = default) where T : unmanaged
        {
            T* p = (T*)NativeMemory.AllocZeroed((nuint)sizeof(T));
            *p = value;
            return p;
        }

        /// <summary>Releases an engine object.</summary>
        public static void sr<T>(T* p) where T : unmanaged
        {
            NativeMemory.Free(p);
        }
    }
}
