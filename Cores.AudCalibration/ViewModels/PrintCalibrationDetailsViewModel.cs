/*
 * Builds a printable report element for an audiometer transducer calibration. The constructor
 * reads the stored calibrations and wraps each one in a CalibrationDataViewModel. Load takes the
 * calibration selected in CalibrationInfoViewModel.Current, fills the header display and the
 * per-ear result tables, and then creates the view as Content. Print loads the report template,
 * sets every matching element's all-calibrations flag, and opens either a preview or the template
 * editor, registering this element type only for the length of that call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common.Config.Suite;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Common.Print.Data.Enums;
using Common.Print.ViewModels;
using Common.Print.ViewModels.Standard;
using Common.Print.ViewModels.Structure;
using Common.Print.Views.Standard;
using Common.SuiteTools;
using Cores.AudCalibration.Views;
using Cores.Core.Aud;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Newtonsoft.Json;

namespace Cores.AudCalibration.ViewModels
{
    /// <summary>
    /// Of the members declared here, only ShowExtraInfo, ShowDetails and ShowTitle are saved with a
    /// template; the two table flags are set at run time on each load or print.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintCalibrationDetailsViewModel : PrintElementViewModel
    {
        private const string TemplateFileName = "AudCalibrationReport.ptpl";
        /// <summary>
        /// Left null when the storage or its Calibrations list is null.
        /// </summary>
        private readonly ObservableCollection<ITransducerCalibration> m_calibrations;
        private readonly IObservableCollection<CalibrationDataViewModel> m_calibrationDataViewModels;
        private ITransducerCalibration m_transducerCalibration;
        /// <summary>
        /// Two slots, read and written by casting Earside.Left and Earside.Right to int; a slot
        /// stays null until UpdateCalibrationResults fills it, or when that side has no data.
        /// </summary>
        private readonly IList<CalibrationInfo> m_calInfo = new List<CalibrationInfo> {null, null };
        private bool m_showAllCalibrationsTable;
        private bool m_showDetails;
        private bool m_showExtraInfo;
        private bool m_showSingleCalibrationTable;
        private bool m_showTitle;

        public PrintCalibrationDetailsViewModel()
        {
            {
                // Hardware is captured once here, at construction, and is not refreshed
                // afterwards.
                ITransducerManager transducerManager = SeldavexServiceProvider.Resolve<IAudCore>().TransducerManager;
                IAudiometerCalibrationStorage calibrationStorage = transducerManager.CalibrationStorage;
                Hardware = transducerManager.Hardware;

                if (calibrationStorage?.Calibrations != null)
                    m_calibrations = new ObservableCollection<ITransducerCalibration>(calibrationStorage.Calibrations);

                IConfiguration configuration = SeldavexServiceProvider.Resolve<IConfiguration>();
                var settings = configuration.SettingsManager.GetSetting<CalibrationSettings>();
                // Each stored calibration is turned into a CalibrationDataViewModel that shares
                // the single CalibrationSettings instance read just above.
                m_calibrationDataViewModels = new ConverterObservableCollection<ITransducerCalibration, CalibrationDataViewModel>(m_calibrations,
                    calibration => new CalibrationDataViewModel(calibration, settings));
            }

            // Defaults show the title, the details and the single-calibration table, while extra
            // info and the all-calibrations table stay off.
            m_showTitle = true;
            m_showDetails = true;
            m_showSingleCalibrationTable = true;
            Name = PrintModuleResources.AUDCalibration;
            GroupId = PrintElementGroupId.Aud;
            StatusText = Name;
            HasFontSize = true;
            HasHorizontalAlignment = true;
            HorizontalAlignment = HorizontalAlignment.Center;
        }

        public override double? DefaultHeight => 40;
        public override double? DefaultWidth => 175;
        public CalibrationInfo CalibrationLeft => m_calInfo[(int)Earside.Left];
        public CalibrationInfo CalibrationRight => m_calInfo[(int)Earside.Right];
        /// <summary>
        /// The as cast yields null when the stored calibration is not a TransducerCalibration, and
        /// UpdateCalibrationResults then leaves the tables and header unchanged.
        /// </summary>
        public TransducerCalibration TransducerCalibration => m_transducerCalibration as TransducerCalibration;
        public IObservableCollection<CalibrationDataViewModel> Calibrations => m_calibrationDataViewModels;
        public IHardware Hardware { get; }
        [JsonIgnore] public CalibrationInformationDisplay InformationDisplay { get; set; }

        [JsonIgnore]
        public bool ShowAllCalibrationsTable
        {
            get => m_showAllCalibrationsTable;
            set => SetProperty(value, ref m_showAllCalibrationsTable);
        }

        [JsonProperty]
        public bool ShowExtraInfo
        {
            get => m_showExtraInfo;
            set => SetProperty(value, ref m_showExtraInfo);
        }

        [JsonProperty]
        public bool ShowDetails
        {
            get => m_showDetails;
            set => SetProperty(value, ref m_showDetails);
        }


        [JsonIgnore]
        public bool ShowSingleCalibrationTable
        {
            get => m_showSingleCalibrationTable;
            set => SetProperty(value, ref m_showSingleCalibrationTable);
        }

        [JsonProperty]
        public bool ShowTitle
        {
            get => m_showTitle;
            set => SetProperty(value, ref m_showTitle);
        }

        [JsonIgnore]
        private CalibrationDataViewModel CalibrationDataViewModel => CalibrationInfoViewModel.Current?.SelectedCalibration;

        /// <summary>
        /// The order of steps matters: the calibration is picked first, then the results are
        /// computed, and only then is the view built from this object. When nothing is selected,
        /// the previously held calibration is kept. The method returns true only when Content
        /// exists, and the settings view is replaced only outside printing.
        /// </summary>
        public override bool Load(bool printing)
        {
            base.Load(printing);
            if (this.CalibrationDataViewModel?.Calibration != null)
            {
                m_transducerCalibration = this.CalibrationDataViewModel.Calibration;
            }
            UpdateCalibrationResults();
            UpdateTableView();
            if (Content != null)
            {
                if (!printing)
                    SettingsView = new EmptyElementSettingsView();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when there is no data for the side or when all-calibrations mode is on, so
        /// the view gets no table for that side.
        /// </summary>
        private CalibrationInfo BuildCal(System.Collections.Generic.IDictionary<SignalType, System.Collections.Generic.IDictionary<int, double>> calibrations, string title)
        {
            System.Collections.Generic.List<CalibrationResult> results = new System.Collections.Generic.List<CalibrationResult>();
            if (calibrations == null || ShowAllCalibrationsTable)
            {
                return null;

            }
            // Signal types are sorted by key. Narrowband values only attach to tone rows already
            // added, so they rely on Tone sorting before Narrowband.
            foreach (var cal in calibrations.OrderBy(c => c.Key))
            {
                switch (cal.Key)
                {
                    case SignalType.Tone:
                        // One row per tone frequency, in dictionary order. For example, Tone
                        // {1000: 2.5, 500: 1.0} with Narrowband {1000: 3.0} gives row "1000" with
                        // offset 2.5 and NBN 3.0, and row "500" with offset 1.0 and NBN null.
                        foreach (KeyValuePair<int, double> data in cal.Value)
                        {
                            results.Add(new CalibrationResult
                            {
                                Signal = cal.Key,
                                Label = data.Key.ToString(),
                                Frequency = data.Key,
                                Offset = data.Value
                            });
                        }
                        break;
                    case (SignalType.Narrowband):
                        foreach (KeyValuePair<int, double> data in cal.Value)
                        {
                            // A narrowband frequency that has no matching tone row is dropped.
                            CalibrationResult result = results.FirstOrDefault(f => f.Frequency == data.Key);
                            if (result != null)
                            {
                                result.NBN = data.Value;
                            }
                        }
                        break;
                    default:
                        // Any other signal gives a single row that keeps only its first entry's
                        // value; an empty dictionary gives an offset of 0.
                        results.Add(new CalibrationResult
                        {
                            Signal = cal.Key,
                            Label = EnumLocalizationConverter.Convert(cal.Key, "short"),
                            Offset = cal.Value.FirstOrDefault().Value
                        });
                        break;
                }
                
            }

            return new CalibrationInfo {Label = title, Result = results};
        }

        /// <summary>
        /// Called only after TransducerCalibration has been checked to be non-null. The display
        /// object is created on first use and overwritten on later calls.
        /// </summary>
        private void UpdateCalibrationInformation()
        {
            var cal = TransducerCalibration;
            if (InformationDisplay == null)
                InformationDisplay = new CalibrationInformationDisplay();
            // The report title is the standard's text followed by a fixed English suffix.
            InformationDisplay.Title = m_transducerCalibration.Standard.ToText(true) + " Audiometer Calibration Report";
            InformationDisplay.Transducer = cal.TransducerId;
            InformationDisplay.SerialNumber = cal.Transducer.Calibration.GetSerial();
            InformationDisplay.CalibrationTime = cal.GetTime().ToShortDateString();
            InformationDisplay.DeviceName = cal.HardwareId;
            InformationDisplay.DeviceSerial = cal.GetDeviceSerial();
            // Cleared first so that a value left from an earlier calibration does not remain when
            // there is no expiration period.
            InformationDisplay.NextCalibration = null;
            if (this.CalibrationDataViewModel?.ExpirationMonths != null)
            {
                // With ExpirationMonths set to 12, this shows the date one year after the
                // calibration time.
                InformationDisplay.NextCalibration = cal.GetTime().AddMonths(this.CalibrationDataViewModel.ExpirationMonths.Value).ToShortDateString();
            }
            InformationDisplay.Equipment = cal.CalibrationNotes?.Equipment?.ToString();
            InformationDisplay.Operator = cal.CalibrationNotes?.Technician?.ToString(true);
        }

        private void UpdateCalibrationResults()
        {
            if (TransducerCalibration != null && !ShowAllCalibrationsTable)
            {
                System.Collections.Generic.Dictionary<Earside, IDictionary<SignalType, IDictionary<int, double>>> calibrations =
                    TransducerCalibration.Calibrations;

                UpdateCalibrationInformation();
                // The left table takes either the Left or the Other entry, whichever comes first
                // in the dictionary's order.
                var left = calibrations.FirstOrDefault(cal => cal.Key == Earside.Left || cal.Key == Earside.Other);
                var right = calibrations.FirstOrDefault(cal => cal.Key == Earside.Right);
                // The left label is left out when the calibration has only one side. For example,
                // a single Other entry prints an unlabelled table.
                m_calInfo[(int)Earside.Left] = BuildCal(left.Value, calibrations.Count == 1 ? null : EnumLocalizationConverter.Convert(Earside.Left));
                // With no Right entry, FirstOrDefault returns a default pair whose Value is null,
                // so BuildCal returns null.
                m_calInfo[(int)Earside.Right] = BuildCal(right.Value, EnumLocalizationConverter.Convert(Earside.Right));
            }
        }

        private void UpdateTableView()
        {
            // A new view bound to this object is created on every load, so it reflects the tables
            // just rebuilt.
            Content = new PrintCalibrationDetailsView(this);
        }

        /// <summary>
        /// printAllCalibrations true switches every element of the template to the all-calibrations table;
        /// null is treated as false.
        /// </summary>
        public static void Print(bool? printAllCalibrations = false)
        {
            try
            {
                // Registration lets the template loader create this element type; the finally
                // block removes it again even after an early return or an exception.
                PrintEditorViewModel.RegisterExternalElement(typeof(PrintCalibrationDetailsViewModel));
                var printing =
                    new PrintingViewModel(
                        SuiteProps.GetSetting<PrintSettings>(),
                        SeldavexServiceProvider.ResolveOrDefault<Common.Interfaces.ModuleInterface.IModuleController>());
                var config = SeldavexServiceProvider.Resolve<IConfiguration>();
                PrintTemplateVM template = printing.LoadTemplate(TemplateFileName);

                // A missing template ends the call quietly, with no preview and no message.
                if (template == null)
                    return;

                foreach (var element in template.FindAll<PrintCalibrationDetailsViewModel>())
                {
                    element.ShowAllCalibrationsTable = printAllCalibrations ?? false;
                }

                // Holding Ctrl+Shift+E opens the template editor instead of the preview.
                if (KeyboardHelper.IsCtrlShiftDown && KeyboardHelper.IsKeyDown(System.Windows.Input.Key.E))
                {
                    printing.EditPrintTemplate(template);
                    return;
                }

                printing.PrintPreview(template);
            }
            catch (System.Exception ex)
            {
                // Any failure while loading, editing or previewing is shown as a warning with the
                // exception's message instead of being thrown.
                SuiteProps.WarningMessageBox(ex.Message);
            }

            finally
            {
                PrintEditorViewModel.UnregisterExternalElement(typeof(PrintCalibrationDetailsViewModel));
            }
        }
    }
}
