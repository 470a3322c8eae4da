/*
 * Reads key=value options, builds sound-card hardware with a transducer calibrated from the cal
 * offsets, and registers any streaming devices. It then activates an audiometer and prints the
 * tone playback state, the per-channel levels, the tinnitus signals and the loopback devices.
 * Tinnitus is switched off last, and the using block disposes the audiometer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Config;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Cores.AudCore;
using Cores.Core.Aud;
using Hardware.WinHardware;
using Pix;
using Seldavex.MvvmTools.Services;

namespace Examples
{
    /// <summary>
    /// audiometer [cal=FREQ:OFFSET,...] [freq=HZ] [level=DB] [side=Left|Right|Binaural] [tinnitus=DB@HZ,...]
    ///            [hwid=PATTERN] [devices=NAME@HWID;...] [demo=true]
    /// </summary>
    public static class AudiometerExample
    {
        public static int Run(string[] args)
        {
            // Skip(1) drops the command word; splitting at the first '=' only keeps later '=' in
            // the value, and a bare key such as "demo" becomes "true". Keys ignore case, and a
            // repeated key makes ToDictionary throw.
            Dictionary<string, string> options = args.Skip(1).Select(a => a.Split('=', 2))
                .ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "true", StringComparer.OrdinalIgnoreCase);
            string Get(string key, string fallback) => options.TryGetValue(key, out string value) ? value : fallback;

            // bool.Parse accepts only true or false in any case and throws on anything else.
            bool demo = bool.Parse(Get("demo", "false"));
            SeldavexServiceProvider.Register<IConfiguration>(new Configuration(Path.GetTempPath(), demo));
            // Without an hwid option the hardware id passed here is null.
            SoundCardHardware hardware = new SoundCardHardware("SoundCard", Get("hwid", null));
            hardware.Options["DemoDevice"] = "true";

            // Calibration offsets (output dB full scale minus dB HL) per frequency, the same for both sides.
            Dictionary<int, double> offsets = Get("cal", "1000:-80").Split(',').Select(c => c.Split(':'))
                .ToDictionary(c => int.Parse(c[0]), c => double.Parse(c[1]));
            // The transducer's frequencies are the calibration keys sorted ascending, so
            // "cal=2000:-75,500:-82" gives [500, 2000]; a frequency repeated in cal makes the
            // ToDictionary above throw.
            Transducer transducer = new Transducer("TDH39", TransducerType.AC, offsets.Keys.OrderBy(f => f).ToList());
            TransducerCalibration calibration = new TransducerCalibration(transducer, hardware.HardwareId, CalibrationStandard.Ansi, DateTime.Today, "TDH39-1", "SC-1");
            // Each offset is written four times: left and right, each for tone and wave signals.
            foreach (KeyValuePair<int, double> offset in offsets)
                foreach (Earside side in new[] { Earside.Left, Earside.Right })
                    foreach (SignalType signal in new[] { SignalType.Tone, SignalType.Wave })
                        calibration.SetOffset(side, signal, offset.Key, offset.Value);
            hardware.Transducers.Add(transducer);

            // Entries are NAME@HWID separated by ';' with empty entries dropped; "A@X;B" adds A
            // with id X and B with a null id through ElementAtOrDefault.
            foreach (string device in Get("devices", "").Split(';', StringSplitOptions.RemoveEmptyEntries))
                Module1.Devices.Add(new CPixStreamingDevice { Name = device.Split('@')[0], HardwareId = device.Split('@').ElementAtOrDefault(1) });

            using (WinAudiometer audiometer = new WinAudiometer(hardware, IntPtr.Zero))
            {
                audiometer.Activate();
                // The cast throws InvalidCastException when the hardware's device is not a
                // WinDevice.
                Console.WriteLine($"{audiometer.DeviceName}: active {audiometer.IsActive}, sound card opened {((WinDevice)hardware.Device).IsActive}");

                IPlaybackControl tone = audiometer.PlaybackControl;
                tone.OutputType = OutputType.Headphones;
                tone.Frequency = int.Parse(Get("freq", "1000"));
                tone.Level = double.Parse(Get("level", "40"));
                // Parsing ignores case, so "side=binaural" works; an unknown name throws.
                tone.EnableOutput = Enum.Parse<Earside>(Get("side", "Left"), true);
                Console.WriteLine($"tone {tone.Frequency} Hz at {tone.Level} dB HL on {tone.EnableOutput}: max level {tone.MaxLevel} dB HL, playing {tone.IsPlaying}");
                // This cast only succeeds when the playback control object is itself a
                // BaseAudiometer.
                PrintChannels((BaseAudiometer)tone);

                ITinnitusControl tinnitus = audiometer.TinnitusControl;
                tinnitus.Activate();
                // Items are LEVEL@HZ, level first: "20@4000" gives a 4000 Hz signal at 20 dB HL;
                // an item without '@' throws IndexOutOfRangeException below.
                foreach (string item in Get("tinnitus", "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    ITinnitusSignal signal = tinnitus.CreateSignal();
                    signal.Frequency = int.Parse(item.Split('@')[1]);
                    signal.Level = double.Parse(item.Split('@')[0]);
                    tinnitus.Signals.Add(signal);
                }
                Console.WriteLine($"tinnitus masking ({audiometer.AudioMode}):");
                PrintChannels(audiometer);
                foreach (ITinnitusSignal signal in tinnitus.Signals)
                    Console.WriteLine($"  signal {signal.Frequency} Hz {signal.Level} dB HL: offset left {signal.GetLevelOffset(Earside.Left)}, right {signal.GetLevelOffset(Earside.Right)}, max {signal.GetMaxLevel(Earside.Left)} dB HL");

                Console.WriteLine("loopback devices:");
                // A device without a hardware id is printed with "-".
                foreach (IStreamingDeviceInfo device in audiometer.LoopbackControl.EnumerateDevices(true))
                    Console.WriteLine($"  {device.Name} ({device.HardwareId ?? "-"})");
                tinnitus.Deactivate(false);
                Console.WriteLine($"tinnitus off: audio mode {audiometer.AudioMode}");
            }
            return 0;
        }

        private static void PrintChannels(BaseAudiometer audiometer)
        {
            // Only channels 0 and 1 are printed, and the index is cast to Earside for both the
            // label and the offset lookup.
            for (int i = 0; i < 2; i++)
            {
                var channel = audiometer.Channels[i];
                Console.WriteLine($"  channel {(Earside)i}: level {channel.Level}, presented {channel.IsSignalPresented}, calibration offset {audiometer.CalculateTargetOffset(channel, (Earside)i, null, null, null, null)}");
            }
        }
    }
}
