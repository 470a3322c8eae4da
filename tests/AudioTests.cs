/*
 * Each test builds a sound card with one calibrated headphone, creates and activates a
 * WinAudiometer over the Pix engine classes, drives its playback, tinnitus or loopback control,
 * and checks levels, gains, compression and device state against numbers worked out from the
 * calibration offsets. Two pieces of state are static and shared across tests: the service
 * registry, which must hold an IConfiguration before any audiometer is built, and Module1.Devices,
 * which the loopback test fills and empties. Controls are used only after Activate, and each
 * audiometer is disposed by its using declaration at the end of the test.
 */
using System;
using System.Linq;
using Common.Config;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Cores.AudCore;
using Cores.Core.Aud;
using Cores.CoreEx;
using Hardware.WinHardware;
using Pix;
using Seldavex.MvvmTools.Services;

namespace Tests
{
    public unsafe class AudioTests
    {
        /// <summary>
        /// Replaces the protected m_configuration after the base constructor has run, so that a
        /// test can choose the demo flag for one audiometer without touching the configuration
        /// registered for all of them.
        /// </summary>
        private class ConfiguredAudiometer : WinAudiometer
        {
            public ConfiguredAudiometer(SoundCardHardware hardware, bool demo) : base(hardware, IntPtr.Zero)
            {
                m_configuration = new Configuration(null, demo);
            }
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so this runs before every test, but the
        /// registry is static and the null check means only the first run registers; a second
        /// Register would overwrite the entry.
        /// </summary>
        public AudioTests()
        {
            if (SeldavexServiceProvider.ResolveOrDefault<IConfiguration>() == null)
                SeldavexServiceProvider.Register<IConfiguration>(new Configuration(System.IO.Path.GetTempPath()));
        }

        /// <summary>A sound card with a headphone calibrated at 500 Hz (L -60, R -75) and 1000 Hz (L -70, R -80).</summary>
        private static SoundCardHardware CreateHardware(string hardwareId = null, params string[] hardwareIds)
        {
            // The same hardwareId goes to the card and to the calibration, and the patterns in
            // hardwareIds are what the loopback test uses to pick capture devices.
            SoundCardHardware hardware = new SoundCardHardware("Card", hardwareId, hardwareIds);
            Transducer transducer = new Transducer("TDH39", TransducerType.AC, new[] { 500, 1000 });
            TransducerCalibration calibration = new TransducerCalibration(transducer, hardwareId, CalibrationStandard.Ansi, DateTime.Today, "T", "D");
            // Offsets are set for both Tone and Wave, so playback tones and tinnitus signals see
            // the same calibration.
            foreach (SignalType signal in new[] { SignalType.Tone, SignalType.Wave })
            {
                calibration.SetOffset(Earside.Left, signal, 500, -60);
                calibration.SetOffset(Earside.Left, signal, 1000, -70);
                calibration.SetOffset(Earside.Right, signal, 500, -75);
                calibration.SetOffset(Earside.Right, signal, 1000, -80);
            }
            hardware.Transducers.Add(transducer);
            return hardware;
        }

        private static WinAudiometer CreateActive(SoundCardHardware hardware = null)
        {
            // Every test except the demo test relies on Activate having run before it touches a
            // control.
            WinAudiometer audiometer = new WinAudiometer(hardware ?? CreateHardware(), IntPtr.Zero);
            audiometer.Activate();
            return audiometer;
        }

        [Fact]
        public void PlaybackControl_PlaysToneOnChosenSide()
        {
            using WinAudiometer audiometer = CreateActive();
            IPlaybackControl tone = audiometer.PlaybackControl;
            tone.OutputType = OutputType.Headphones;
            tone.Frequency = 500;
            tone.Level = 45;
            tone.EnableOutput = Earside.Right;

            IAudiometer playback = (IAudiometer)tone;
            // Both channels take the level 45, but only index 1 presents a signal, so
            // Earside.Right maps to channel index 1.
            Assert.Equal(new[] { 45.0, 45.0 }, playback.Channels.Select(c => c.Level));
            Assert.Equal(new[] { false, true }, playback.Channels.Select(c => c.IsSignalPresented));
            // The expected 60 is the left 500 Hz offset of -60 negated, not the right's -75, even
            // though only the right side is enabled.
            Assert.Equal(60, tone.MaxLevel);
            Assert.True(tone.IsPlaying);
            audiometer.Deactivate();
            Assert.False(tone.IsPlaying);
        }

        [Fact]
        public void Update_WaitsForTheOutermostResume()
        {
            using WinAudiometer audiometer = CreateActive();
            CPixGainFilter* filter = audiometer.GetOutputGainFilter();
            // Two suspensions are nested here: the outer one from this using block and the inner
            // one from the explicit SuspendUpdate call.
            using (new SuspendUpdate(audiometer))
            {
                audiometer.SuspendUpdate();
                audiometer.Channels[0].Level = 30;
                // Resuming the inner suspension must not apply anything while the outer one is
                // still held, so the gain stays at the 0 that the zeroed native block starts with.
                audiometer.ResumeUpdate(true);
                Assert.Equal(0, filter->Gain[0]);
            }
            // Disposing the outer SuspendUpdate is the last release, so the level 30 reaches the
            // gain filter only now.
            Assert.Equal(30, filter->Gain[0]);
            // With no suspension active, a level change is written straight through to the filter.
            audiometer.Channels[1].Level = 20;
            Assert.Equal(20, filter->Gain[1]);
        }

        [Theory]
        [InlineData(1, 0.0, 6.0)]
        [InlineData(2, 6.0, 6.0)]
        public void SetInputGain_OtherChannelNumbersSetBoth(int channel, double left, double right)
        {
            using WinAudiometer audiometer = CreateActive();
            IPlaybackControl tone = audiometer.PlaybackControl;
            // Channel number 1 sets only index 1 (the right side in the playback test), giving 0
            // and 6, while 2 sets both sides to 6.
            tone.SetInputGain(6, channel);
            Assert.Equal(new[] { left, right }, ((IAudiometer)tone).Channels.Select(c => c.InputGain));
            // Channel 7 is expected to read back the left gain: 0 when only the right was set, 6
            // when both were.
            Assert.Equal(left, tone.GetInputGain(7));
        }

        [Fact]
        public void SetCompressor_FillsDefaultsAndNullThresholdClears()
        {
            using WinAudiometer audiometer = CreateActive();
            IPlaybackControl tone = audiometer.PlaybackControl;
            IAudiometer playback = (IAudiometer)tone;
            tone.SetCompressor(-20, null, 3, null, 50);
            CompressorData data = playback.Channels[0].Compression;
            // Both channels are expected to hold the same CompressorData instance, not two copies.
            Assert.Same(data, playback.Channels[1].Compression);
            // The nulls are filled in as ratio 0.025 and attack time 10, while the threshold -20
            // and the release time 50 are kept as given.
            Assert.Equal((-20.0, 0.025, 10.0, 50.0), (data.Threshold, data.Ratio, data.AttackTime, data.ReleaseTime));
            // A null threshold clears the compression on every channel, even though a second
            // argument of 2 is passed.
            tone.SetCompressor(null, 2, null, null, null);
            Assert.All(playback.Channels, c => Assert.Null(c.Compression));
        }

        [Fact]
        public void Tinnitus_ChannelTakesLoudestOutputLevelAndSignalsTheirOffset()
        {
            using WinAudiometer audiometer = CreateActive();
            ITinnitusControl tinnitus = audiometer.TinnitusControl;
            tinnitus.Activate();
            ITinnitusSignal loud = tinnitus.CreateSignal();
            loud.Frequency = 1000;
            loud.Level = 40;
            ITinnitusSignal soft = tinnitus.CreateSignal();
            soft.Frequency = 500;
            soft.Level = 30;
            tinnitus.Signals.Add(loud);
            tinnitus.Signals.Add(soft);

            // left: 40-70 = -30 and 30-60 = -30; right: 40-80 = -40 and 30-75 = -45
            Assert.Equal(new[] { -30.0, -40.0 }, audiometer.Channels.Select(c => c.Level));
            // Each offset is the signal's level minus its side's channel level. On the left both
            // signals give -30, so both offsets are 0; on the right the soft signal gives -45
            // against -40, so its offset is -5.
            Assert.Equal((0.0, 0.0), (loud.GetLevelOffset(Earside.Left), soft.GetLevelOffset(Earside.Left)));
            Assert.Equal((0.0, -5.0), (loud.GetLevelOffset(Earside.Right), soft.GetLevelOffset(Earside.Right)));
            // each side's own highest offset: left -60, right -75
            Assert.Equal((60.0, 75.0), (tinnitus.GetMaxLevel(Earside.Left), tinnitus.GetMaxLevel(Earside.Right)));
        }

        [Fact]
        public void Tinnitus_FollowsOutputChangeAndRestoresAudioModeAndReleasesMuxOnce()
        {
            using WinAudiometer audiometer = CreateActive();
            audiometer.AudioMode = AudioMode.Monaural;
            TinnitusControl tinnitus = (TinnitusControl)audiometer.TinnitusControl;
            tinnitus.Activate();
            tinnitus.Signals.Add(tinnitus.CreateSignal());
            // Activating tinnitus and adding a signal switches the mode from Monaural to Playback
            // and allocates a producer.
            Assert.Equal(AudioMode.Playback, audiometer.AudioMode);
            Assert.True(tinnitus.GetProducer() != null);

            // Channel 0 gets a transducer calibrated at no frequency, and the right side's maximum
            // level is then expected to drop to 0.
            audiometer.Channels[0].OutputChannel = new OutputChannel(new Transducer("Uncalibrated", TransducerType.AC, new[] { 1000 }));
            Assert.Equal(0, tinnitus.GetMaxLevel(Earside.Right));

            // Deactivate(false) restores the mode that was set before activation and releases the
            // producer.
            tinnitus.Deactivate(false);
            Assert.Equal(AudioMode.Monaural, audiometer.AudioMode);
            Assert.True(tinnitus.GetProducer() == null);
            // Dispose runs after Deactivate, so a second release of the mux would show up here;
            // the Pix module frees native memory, where a second free is undefined.
            tinnitus.Dispose();
        }

        [Fact]
        public void Loopback_ListsCaptureDevicesOfTheHardwareAndKeepsItsOwnDevice()
        {
            // Module1.Devices is static, so it is emptied first in case an earlier run left
            // entries, and again at the end.
            Module1.Devices.Clear();
            Module1.Devices.Add(new CPixStreamingDevice { Name = "Line", HardwareId = "HDAUDIO\\A" });
            Module1.Devices.Add(new CPixStreamingDevice { Name = "Speaker", HardwareId = "HDAUDIO\\B", IsRender = true });
            Module1.Devices.Add(new CPixStreamingDevice { Name = "Mic", HardwareId = "USB\\M" });
            Module1.Devices.Add(new CPixStreamingDevice { Name = "Other", HardwareId = "PCI\\X" });
            using WinAudiometer audiometer = CreateActive(CreateHardware("ignored", "USB*", "HDAUDIO*"));
            ILoopbackControl loopback = audiometer.LoopbackControl;

            // The list is expected to start with "None" and then follow Module1.Devices order, not
            // pattern order, which is why Line comes before Mic.
            Assert.Equal(new[] { "None", "Line", "Mic" }, loopback.EnumerateDevices(true).Select(d => d.Name));
            // Other does not belong to this hardware, so after activation the device in use is
            // expected to stay Line.
            loopback.Device = new StreamingDeviceInformation(Module1.Devices[3]);
            loopback.IsActive = true;
            Assert.Equal("Line", loopback.Device.Name);
            Module1.Devices.Clear();
        }

        [Theory]
        [InlineData(true, "true", false)]
        [InlineData(true, "false", true)]
        [InlineData(false, "true", true)]
        public void DemoMode_NeedsConfigurationAndDeviceOption(bool demoConfiguration, string demoDevice, bool deviceOpened)
        {
            SoundCardHardware hardware = CreateHardware();
            hardware.Options["DemoDevice"] = demoDevice;
            using WinAudiometer audiometer = new ConfiguredAudiometer(hardware, demoConfiguration);
            audiometer.Activate();
            // The device is opened unless both the configuration's demo flag is true and the
            // DemoDevice option is "true"; in the three cases, only the first leaves it closed,
            // and Deactivate closes it in all of them.
            Assert.Equal(deviceOpened, ((WinDevice)hardware.Device).IsActive);
            audiometer.Deactivate();
            Assert.False(((WinDevice)hardware.Device).IsActive);
        }
    }
}
