/*
 * Sets up the suite at start-up. It registers the configuration, dialog service, a connected
 * SQLite database, an audiometer core over a demo sound card and the module controller in the
 * service provider, then shows the main window. The order matters: later steps use earlier
 * objects, and MainWindow resolves the module controller in its constructor, so every registration
 * must finish before the window is created. On exit, sessions are saved first and then the
 * audiometer and database are disposed.
 */
using System;
using System.Windows;
using Common.Config;
using Common.Data.SQLite;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Dialogs;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Cores.Core.Aud;
using Hardware.WinHardware;
using Seldavex.MvvmTools.Services;

namespace Suite
{
    /// <summary>The program's start: registers the suite's services and shows the main window.</summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var configuration = new Configuration(null, true);
            SeldavexServiceProvider.Register<IConfiguration>(configuration);
            SeldavexServiceProvider.Register<IDialogService>(new DialogService());
            var database = new SQLiteDatabase();
            // Connected before it goes to the module controller and the main window, which read
            // clients from it.
            database.Connect();
            SeldavexServiceProvider.Register<IDatabase>(database);
            var soundCard = new SoundCardHardware("SoundCard", null);
            // The sound card runs on its demo device rather than real sound hardware.
            soundCard.Options["DemoDevice"] = "true";
            var frequencies = new[] { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
            // The demo device's headphones, bone conductor and loudspeakers, each calibrated with no offset on either side.
            foreach (var transducer in new[] { new Transducer("TDH39", TransducerType.AC, frequencies), new Transducer("B71", TransducerType.Bone, frequencies),
                new Transducer("Loudspeaker", TransducerType.FF, frequencies) })
            {
                soundCard.Transducers.Add(transducer);
                // One calibration per transducer, tied to the card's hardware id and the ISO
                // standard. Only tone offsets are set, for the listed frequencies.
                var calibration = new TransducerCalibration(transducer, soundCard.HardwareId, CalibrationStandard.Iso, DateTime.Today, "DEMO", "DEMO");
                foreach (int frequency in frequencies)
                {
                    calibration.SetOffset(Earside.Left, SignalType.Tone, frequency, 0);
                    calibration.SetOffset(Earside.Right, SignalType.Tone, frequency, 0);
                }
            }
            var audiometer = new WinAudiometer(soundCard, IntPtr.Zero);
            // Activated before AudCore wraps it and before any module can use it.
            audiometer.Activate();
            SeldavexServiceProvider.Register<IAudCore>(new AudCore(audiometer));
            SeldavexServiceProvider.Register<IModuleController>(new ModuleController(configuration.SettingsManager, database));
            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            (SeldavexServiceProvider.ResolveOrDefault<IModuleController>() as ModuleController)?.SaveSessions();
            // Sessions are saved above while the database is still open. Each ResolveOrDefault
            // with ?. lets exit run even if start-up stopped before that service was registered.
            SeldavexServiceProvider.ResolveOrDefault<IAudCore>()?.Audiometer.Dispose();
            SeldavexServiceProvider.ResolveOrDefault<IDatabase>()?.Dispose();
            base.OnExit(e);
        }
    }
}
