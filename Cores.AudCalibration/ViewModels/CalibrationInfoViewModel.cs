/*
 * View model of the calibration screen. The constructor takes the calibrations from the audio
 * core's calibration storage and wraps each one with the shared calibration settings. It then
 * selects the first, creates the two print commands and records itself as Current, where the
 * static print method finds the selection to print.
 */
using System.Linq;
using System.Windows.Input;
using Common.Config.Suite;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;

namespace Cores.AudCalibration.ViewModels
{
    /// <summary>The calibration screen: the audio core's stored calibrations, the selected one, and their report.</summary>
    public class CalibrationInfoViewModel : PropertyChangeHelper
    {
        private CalibrationDataViewModel m_selectedCalibration;

        public CalibrationInfoViewModel()
        {
            IAudiometerCalibrationStorage storage = SeldavexServiceProvider.Resolve<IAudCore>().TransducerManager.CalibrationStorage;
            var settings = SeldavexServiceProvider.Resolve<IConfiguration>().SettingsManager.GetSetting<CalibrationSettings>();
            // Every item gets the same settings object, so all items use one expiration period.
            Calibrations = new ObservableCollection<CalibrationDataViewModel>(
                storage?.Calibrations?.Select(calibration => new CalibrationDataViewModel(calibration, settings)));
            // Null when the storage holds no calibrations. It is set on the field directly because
            // nothing is bound yet; later changes go through SetProperty.
            m_selectedCalibration = Calibrations.FirstOrDefault();
            PrintCommand = new ManualCommand(() => PrintCalibrationDetailsViewModel.Print());
            PrintAllCommand = new ManualCommand(() => PrintCalibrationDetailsViewModel.Print(true));
            // Assigned last, so Current points to this screen only once it is fully built.
            Current = this;
        }

        /// <summary>The calibration screen shown last; the report prints its selection.</summary>
        public static CalibrationInfoViewModel Current { get; private set; }

        public IObservableCollection<CalibrationDataViewModel> Calibrations { get; }

        public CalibrationDataViewModel SelectedCalibration
        {
            get => m_selectedCalibration;
            set => SetProperty(value, ref m_selectedCalibration);
        }

        /// <summary>Prints the report of the selected calibration.</summary>
        public ICommand PrintCommand { get; }

        /// <summary>Prints the table of all calibrations.</summary>
        public ICommand PrintAllCommand { get; }
    }
}
