/*
 * Turns the VRA log data held in an audiometry data set into logging tables, with one column per
 * frequency, transducer and ear, plus a separate list of no-sound trials (NST) with a response
 * percentage. The data comes from an assigned DataSet or, failing that, from a linked test view
 * model. Filter, split and DataSet setters and the test's "DataSet" change notice all funnel into
 * Update, which rebuilds both tables unless suppressed. Single log points are routed to their
 * existing table, or trigger a full rebuild when none matches. Dispose removes the event handlers
 * that the constructors add.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Interop;
using Common.Config.TestSettings;
using Common.Data.Aud.Audiometry;
using Common.Data.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.TelemetryManagerHelper;
using Modules.VROAModule.ViewModels.Setup;
using Modules.VROAModule.Views;

namespace Modules.VROAModule.ViewModels
{
  public class VRALoggingViewModel : BaseViewModel, IWindowViewModel, ISuppressable, IDisposable
  {
    protected readonly IModuleController m_moduleController;
    /// <summary>
    /// Null when built from a module controller; DataSet then relies only on its own assigned
    /// value.
    /// </summary>
    private readonly TraditionalVRATestViewModel m_testViewModel;
    /// <summary>
    /// An empty or null filter means no filtering: BuildTables only replaces its derived lists when
    /// a filter has at least one entry.
    /// </summary>
    private IList<Earside> m_earsFilter = new List<Earside>();
    private IList<int> m_frequenciesFilter = new List<int>();
    private IList<TransducerType> m_transducersFilter = new List<TransducerType>();

    private readonly ObservableCollection<LoggingTableViewModel> m_tables =
      new ObservableCollection<LoggingTableViewModel>();

    private readonly ObservableCollection<LoggingNstViewModel> m_nstTable =
      new ObservableCollection<LoggingNstViewModel>();

    private AudiometryDataSet m_dataSet;
    private bool m_showNoSoundTrialTable;
    private bool m_showResultsTable;
    private int[] m_frequencies;
    private List<double> m_levels;
    private IList<TransducerType> m_transducerTypes;
    private bool m_hideEmptyCells;
    private bool m_isSplitByEarside;
    private bool m_isSplitByFrequency;
    private bool m_isSplitByTransducer;
    private int m_nstTotalX;
    private double m_nstXPct;
    /// <summary>
    /// Static, so the telemetry event is sent by the first instance in the process only, not once
    /// per window.
    /// </summary>
    private static bool m_isTelemetrySent;
    private bool m_showMinResults;
    private bool m_showLevelsOnRight;

    /// <summary>
    /// Shared setup for both public constructors; the VROASettings subscription made here is
    /// removed in Dispose.
    /// </summary>
    private VRALoggingViewModel(IModuleController moduleController)
    {
      this.m_moduleController = moduleController;
      this.ShowResultsTable = false;
      this.ShowNoSoundTrialTable = false;
      this.ShowLegend = false;
      this.VROASettings = this.m_moduleController.SettingsManager.GetSetting<VROASettings>();
      this.VRACommonSettings = this.m_moduleController.SettingsManager.GetSetting<VRACommonSettings>();
      this.GeneralSettings = this.m_moduleController.SettingsManager.GetSetting<GeneralSettings>();
      this.VROASettings.PropertyChanged += new PropertyChangedEventHandler(this.OnVROASettingsPropertyChanged);
      this.NstTotalX = 0;
      this.NstXPct = 0.0;
      if (!VRALoggingViewModel.m_isTelemetrySent)
      {
        VRALoggingViewModel.m_isTelemetrySent = true;
        this.m_moduleController
          ?.TelemetryControl?.Event("VRA", "Using VRA Logging", null);
      }
    }

    /// <summary>
    /// Standalone or printing use: no data is shown until DataSet is assigned, because nothing here
    /// calls Update.
    /// </summary>
    public VRALoggingViewModel(IModuleController moduleController, bool isPrinting = false)
      : this(moduleController)
    {
      this.IsPrinting = isPrinting;
      if (!isPrinting)
        return;
      this.ShowMinResults = false;
      this.ShowLevelsOnRight = false;
    }

    /// <summary>
    /// Live view tied to a running test. HideEmptyCells is set through its field so that no rebuild
    /// runs yet; the test is stored before the Show flags are set, so the NST setter's rebuild can
    /// already see the test's data.
    /// </summary>
    public VRALoggingViewModel(TraditionalVRATestViewModel testViewModel)
      : this(testViewModel.ModuleController)
    {
      this.m_testViewModel = testViewModel;
      this.m_hideEmptyCells = true;
      this.IsPrinting = false;
      this.ShowResultsTable = true;
      this.ShowNoSoundTrialTable = true;
      this.ShowLegend = true;
      this.ShowMinResults = true;
      this.ShowLevelsOnRight = true;
      this.m_testViewModel.PropertyChanged += new PropertyChangedEventHandler(this.OnVRATestViewModelPropertyChanged);
      // Builds the tables at once only if the test already holds data; otherwise the test's later
      // "DataSet" notice triggers the build.
      if (this.DataSet == null)
        return;
      this.Update();
    }

    public AudiometryDataSet DataSet
    {
      // A value assigned here takes priority over the test's data set; assigning null falls back
      // to the test's set again.
      get => this.m_dataSet ?? this.m_testViewModel?.DataSet;
      set
      {
        // Reference comparison, so assigning the same instance again does not rebuild.
        if (this.m_dataSet == value)
          return;
        this.m_dataSet = value;
        this.Update();
      }
    }

    public AudiometryCurveData GetCurveData(Earside e, TransducerType t)
    {
      // Returns null when there is no data set or no curve matches; if several match, the first
      // wins.
      return this.DataSet?.FirstOrDefault<AudiometryCurveData>(c => c.Earside == e && c.TransducerType == t);
    }

    public VRALogData GetLogData(Earside e, TransducerType t)
    {
      // Null also when the curve's ExtraData is not VRA log data.
      return this.GetCurveData(e, t)?.ExtraData as VRALogData;
    }

    public VRALogData GetLogData(LoggingColumnViewModel c)
    {
      return this.GetLogData(c.Earside, c.TransducerType);
    }

    public IList<Earside> EarsFilter
    {
      get => this.m_earsFilter;
      set => this.SetProperty<IList<Earside>>(value, ref this.m_earsFilter, new Action(this.Update),
        nameof(EarsFilter));
    }

    public IList<int> FrequenciesFilter
    {
      get => this.m_frequenciesFilter;
      set
      {
        // SetProperty reports whether the value changed; an unchanged filter skips both the
        // Frequencies update and the rebuild.
        if (!this.SetProperty<IList<int>>(value, ref this.m_frequenciesFilter, nameof(FrequenciesFilter)))
          return;
        this.Frequencies = this.m_frequenciesFilter?.ToArray<int>();
        this.Update();
      }
    }

    public IList<TransducerType> TransducersFilter
    {
      get => this.m_transducersFilter;
      set
      {
        if (!this.SetProperty<IList<TransducerType>>(value, ref this.m_transducersFilter,
          nameof(TransducersFilter)))
          return;
        // Stores the same list instance, so clearing TransducerTypes later also empties the
        // filter.
        this.TransducerTypes = this.m_transducersFilter;
        this.Update();
      }
    }

    public int[] Frequencies
    {
      get => this.m_frequencies;
      set => this.SetProperty<int[]>(value, ref this.m_frequencies, nameof(Frequencies));
    }

    public GeneralSettings GeneralSettings { get; }

    public bool HideEmptyCells
    {
      get => this.m_hideEmptyCells;
      set
      {
        this.SetProperty<bool>(value, ref this.m_hideEmptyCells, new Action(this.Update),
          nameof(HideEmptyCells));
      }
    }

    public bool IsPrinting { get; }

    public bool IsSplitByEarside
    {
      get => this.m_isSplitByEarside;
      set => this.SetProperty<bool>(value, ref this.m_isSplitByEarside, new Action(this.Update),
        nameof(IsSplitByEarside));
    }

    public bool IsSplitByFrequency
    {
      get => this.m_isSplitByFrequency;
      set
      {
        this.SetProperty<bool>(value, ref this.m_isSplitByFrequency, new Action(this.Update),
          nameof(IsSplitByFrequency));
      }
    }

    public bool IsSplitByTransducer
    {
      get => this.m_isSplitByTransducer;
      set
      {
        this.SetProperty<bool>(value, ref this.m_isSplitByTransducer, new Action(this.Update),
          nameof(IsSplitByTransducer));
      }
    }

    public List<double> Levels
    {
      get => this.m_levels;
      set => this.SetProperty<List<double>>(value, ref this.m_levels, nameof(Levels));
    }

    public ObservableCollection<LoggingTableViewModel> LoggingTables => this.m_tables;

    public ObservableCollection<LoggingNstViewModel> NstTable => this.m_nstTable;

    public bool ShowLegend { get; }

    public bool ShowMinResults
    {
      get => this.m_showMinResults;
      set => this.SetProperty<bool>(value, ref this.m_showMinResults, nameof(ShowMinResults));
    }

    public bool ShowLevelsOnRight
    {
      get => this.m_showLevelsOnRight;
      set => this.SetProperty<bool>(value, ref this.m_showLevelsOnRight, nameof(ShowLevelsOnRight));
    }

    public bool ShowNoSoundTrialTable
    {
      get => this.m_showNoSoundTrialTable;
      // Toggling this rebuilds only the NST list, not the logging tables.
      set => this.SetProperty<bool>(value, ref this.m_showNoSoundTrialTable, new Action(this.BuildNstTable),
        nameof(ShowNoSoundTrialTable));
    }

    public bool ShowResultsTable
    {
      get => this.m_showResultsTable;
      set => this.SetProperty<bool>(value, ref this.m_showResultsTable, nameof(ShowResultsTable));
    }

    public int NstTotalX
    {
      get => this.m_nstTotalX;
      set => this.SetProperty<int>(value, ref this.m_nstTotalX, nameof(NstTotalX));
    }

    public double NstXPct
    {
      get => this.m_nstXPct;
      set => this.SetProperty<double>(value, ref this.m_nstXPct, nameof(NstXPct));
    }

    public IList<TransducerType> TransducerTypes
    {
      get => this.m_transducerTypes;
      set => this.SetProperty<IList<TransducerType>>(value, ref this.m_transducerTypes, nameof(TransducerTypes));
    }

    public void Clear()
    {
      this.LoggingTables.Clear();
      // If TransducersFilter was set, this clears that same list, so the transducer filter is lost
      // too. Update then rebuilds from DataSet, so the tables come back while data is present.
      this.TransducerTypes?.Clear();
      this.NstTable.Clear();
      this.Update();
    }

    private void BuildTables()
    {
      // Collection notifications are held back during the rebuild; the early return for a null
      // DataSet still leaves the tables empty.
      using (new SuppressCollectionNotifications(this.LoggingTables, true))
      {
        this.LoggingTables.Clear();
        if (this.DataSet == null)
          return;
        // These four frequencies always appear unless a frequency filter replaces the list;
        // tone-point frequencies are added to them.
        List<int> allFrequencies = new List<int>(4) { 500, 1000, 2000, 4000 };
        List<TransducerType> allTransducers = new List<TransducerType>();
        // SwitchDualGraphs puts Right before Left; this order survives the later Distinct.
        List<Earside> earsides = !this.GeneralSettings.SwitchDualGraphs
          ? new List<Earside>(2)
            {
              Earside.Left,
              Earside.Right
            }
          : new List<Earside>(2)
            {
              Earside.Right,
              Earside.Left
            };
        foreach (AudiometryCurveData audiometryCurveData in this.DataSet)
        {
          if (audiometryCurveData?.ExtraData is VRALogData extraData)
          {
            // NST points carry no test frequency, so they are left out of the frequency list.
            IEnumerable<VRAPoint> tonePoints = extraData.Points.Where<VRAPoint>(p => !p.IsNst);
            allFrequencies.AddRange(tonePoints.Select<VRAPoint, int>(f => f.Frequency));
            allTransducers.Add(extraData.TransducerType);
            // A Binaural ear is added only when some curve is binaural, and it always comes after
            // Left and Right.
            if (extraData.Earside.IsBinaural())
              earsides.Add(Earside.Binaural);
          }
        }

        // Ensures at least one transducer, so there is always a column set even before any point
        // is logged.
        if (!allTransducers.Any<TransducerType>())
          allTransducers.Add(this.VRACommonSettings.DefaultOutputType.TransducerType());
        // Example: tone points at 750 and 1000 Hz give 500, 750, 1000, 2000, 4000.
        allFrequencies = allFrequencies.Distinct<int>().OrderBy<int, int>(f => f).ToList<int>();
        allTransducers = allTransducers.Distinct<TransducerType>().OrderBy<TransducerType, TransducerType>(t => t)
          .ToList<TransducerType>();
        earsides = earsides.Distinct<Earside>().ToList<Earside>();
        IList<int> frequenciesFilter = this.m_frequenciesFilter;
        // A non-empty filter replaces the derived list outright rather than intersecting with it,
        // so a filtered frequency gets a column even with no points.
        if ((frequenciesFilter != null ? (frequenciesFilter.Any<int>() ? 1 : 0) : 0) != 0)
          allFrequencies = this.m_frequenciesFilter.OrderBy<int, int>(x => x).ToList<int>();
        IList<TransducerType> transducersFilter = this.m_transducersFilter;
        if ((transducersFilter != null ? (transducersFilter.Any<TransducerType>() ? 1 : 0) : 0) != 0)
          allTransducers = this.m_transducersFilter.OrderBy<TransducerType, TransducerType>(x => x).ToList<TransducerType>();
        IList<Earside> earsFilter = this.m_earsFilter;
        // Ear order under a filter comes from EarsideComparer with the SwitchDualGraphs flag.
        if ((earsFilter != null ? (earsFilter.Any<Earside>() ? 1 : 0) : 0) != 0)
          earsides = this.m_earsFilter.OrderBy<Earside, Earside>(x => x,
            new EarsideComparer(this.GeneralSettings.SwitchDualGraphs)).ToList<Earside>();
        // Without splitting, one group holds every value; with splitting, each value forms its own
        // group. Example: splitting by frequency with 5 frequencies gives 5 groups, and each is
        // crossed with the transducer and ear groups below.
        List<List<int>> frequencyGroups = !this.m_isSplitByFrequency ? new List<List<int>>(1) { allFrequencies } : allFrequencies.Select<int, List<int>>(f => new List<int>() { f }).ToList<List<int>>();
        List<List<TransducerType>> transducerGroups = !this.m_isSplitByTransducer ? new List<List<TransducerType>>(1) { allTransducers } : allTransducers.Select<TransducerType, List<TransducerType>>(t => new List<TransducerType>() { t }).ToList<List<TransducerType>>();
        List<List<Earside>> earsideGroups = !this.m_isSplitByEarside ? new List<List<Earside>>(1) { earsides } : earsides.Select<Earside, List<Earside>>(e => new List<Earside>() { e }).ToList<List<Earside>>();
        // Binaural columns are shown only for transducer kinds (AC, bone, free field) that already
        // have binaural points.
        bool haveBinAC = this.GetLogData(Earside.Binaural, TransducerType.AC)?.Points?.Any<VRAPoint>() == true;
        bool haveBinBC = this.GetLogData(Earside.Binaural, TransducerType.Bone)?.Points?.Any<VRAPoint>() == true;
        bool haveBinFF = this.GetLogData(Earside.Binaural, TransducerType.FF)?.Points?.Any<VRAPoint>() == true;
        foreach (List<int> frequencies in frequencyGroups)
        {
          foreach (List<TransducerType> transducers in transducerGroups)
          {
            foreach (List<Earside> groupEarsides in earsideGroups)
            {
              // A group holding only Binaural, as happens when split by ear, keeps its binaural
              // columns even without binaural data.
              bool isOnlyBoth = groupEarsides.Count == 1 && groupEarsides[0].IsBinaural();
              // Columns are ordered by frequency, then transducer, then ear. Single-sided ears
              // always pass; a binaural column passes only through isOnlyBoth or binaural data for
              // its transducer kind.
              List<LoggingColumnViewModel> columns = frequencies.SelectMany<int, (int, TransducerType, Earside)>(f => transducers.SelectMany<TransducerType, Earside, ValueTuple<int, TransducerType, Earside>>(t => groupEarsides, (t, e) => new ValueTuple<int, TransducerType, Earside>(f, t, e)))
                .Where<(int, TransducerType, Earside)>(x => x.Item3.IsSingleSide() | isOnlyBoth
                    || x.Item2.IsAC() & haveBinAC || x.Item2.IsBC() & haveBinBC || x.Item2.IsFF() & haveBinFF)
                .Select<(int, TransducerType, Earside), LoggingColumnViewModel>(
                  x => new LoggingColumnViewModel(this, x.Item1, x.Item3, x.Item2)).ToList<LoggingColumnViewModel>();
              // A group that yields no columns produces no table.
              if (columns.Any<LoggingColumnViewModel>())
              {
                this.LoggingTables.Add(new LoggingTableViewModel(this, columns));
              }
            }
          }
        }
      }
    }

    private LoggingTableViewModel FindTable(LoggingPointViewModel point)
    {
      return this.FindTable(point.Frequency, point.Earside, point.TransducerType);
    }

    private LoggingTableViewModel FindTable(int frequency, Earside earside, TransducerType transducerType)
    {
      // Null when no table reports a match for that frequency, ear and transducer.
      return this.LoggingTables.FirstOrDefault<LoggingTableViewModel>(
        t => t.Equals(frequency, earside, transducerType));
    }

    /// <summary>
    /// An NST point rebuilds the whole NST list. A tone point is added to its table, or, when no
    /// table matches (such as a new frequency or transducer), the tables are rebuilt so that its
    /// column is created.
    /// </summary>
    public void AddLogPoint(LoggingPointViewModel point)
    {
      LoggingTableViewModel table = this.FindTable(point);
      if (point.IsNst)
      {
        this.BuildNstTable();
      }
      else
      {
        if (table != null)
          table.AddLogPoint(point);
        else
          this.BuildTables();
      }
    }

    public bool DeleteLastLogPoint(LoggingPointViewModel point)
    {
      LoggingTableViewModel loggingTableViewModel = this.FindTable(point);
      // Returns false, and changes nothing, when no table matches the point.
      return loggingTableViewModel != null && loggingTableViewModel.DeleteLastLogPoint(point);
    }

    public void ReplaceLastLogPoint(LoggingPointViewModel point)
    {
      // A tone point with no matching table causes a full rebuild instead of a replacement.
      LoggingTableViewModel table = this.FindTable(point);
      // An NST point is in no column, only in the NST list.
      if (point.IsNst)
        this.BuildNstTable();
      else if (table != null)
        table.ReplaceLastLogPoint(point);
      else
        this.BuildTables();
    }

    private void BuildNstTable()
    {
      using (new SuppressCollectionNotifications(this.NstTable, true))
      {
        this.NstTable.Clear();
        // Counts are reset before the null check, so a missing data set shows zero trials.
        this.NstTotalX = 0;
        this.NstXPct = 0.0;
        if (this.DataSet == null)
          return;
        List<VRAPoint> vraPointList = null;
        foreach (AudiometryCurveData audiometryCurveData in this.DataSet)
        {
          if (audiometryCurveData?.ExtraData is VRALogData extraData && extraData.Points != null)
          {
            // Only NST points whose result counts as a valid test are listed and counted.
            IEnumerable<VRAPoint> vraPoints = extraData.Points.Where<VRAPoint>(p => p.Result.IsTestValid() && p.IsNst);
            if (vraPoints != null && vraPoints.Any<VRAPoint>())
            {
              if (vraPointList == null)
                vraPointList = new List<VRAPoint>();
              vraPointList.AddRange(vraPoints);
            }
          }
        }

        // A null list means no NST points were found; this also keeps the percentage from dividing
        // by zero.
        if (vraPointList == null)
          return;
        int index = 0;
        // Rows are ordered by creation time across all curves and numbered from 1.
        foreach (VRAPoint p in vraPointList.OrderBy<VRAPoint, long>(p => p.CreatedTime))
          this.NstTable.Add(new LoggingNstViewModel(++index, p.Result));
        this.NstTotalX = vraPointList.Count;
        int responseCount = vraPointList.Where<VRAPoint>(p => p.Result.IsResponse()).Count();
        // Example: 8 valid NST trials with 2 responses give 2 / 8 × 100 = 25.0.
        this.NstXPct = (double) responseCount / (double) this.NstTotalX * 100.0;
      }
    }

    public void Update()
    {
      // While suppressed, nothing is rebuilt; the rebuild waits until the last release in
      // Suppress.
      if (this.IsSuppressed)
        return;
      this.BuildTables();
      this.BuildNstTable();
    }

    private void OnVRATestViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Other test properties are ignored; only a new data set triggers a rebuild.
      if (!(e.PropertyName == "DataSet"))
        return;
      this.Update();
    }

    private void OnVROASettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (!(e.PropertyName == "LoggingWindowSoftwareRendering"))
        return;
      // Raises the change notice for the derived property, so a bound window picks up the new
      // render mode.
      this.OnPropertyChanged("WindowRenderMode");
    }

    public VROASettings VROASettings { get; }

    public VRACommonSettings VRACommonSettings { get; }

    public RenderMode WindowRenderMode
    {
      get => !this.VROASettings.LoggingWindowSoftwareRendering ? RenderMode.Default : RenderMode.SoftwareOnly;
    }

    public Type WindowsType => typeof(VRALoggingTableWindow);

    /// <summary>
    /// One NST row: its 1-based position in creation order and the trial's result.
    /// </summary>
    public class LoggingNstViewModel
    {
      public LoggingNstViewModel(int index, VRAResult result)
      {
        this.Index = index;
        this.Result = result;
      }

      public int Index { get; }

      public VRAResult Result { get; }
    }

    private int m_suppressDepth;

    /// <summary>
    /// Calls nest through a depth counter. Example: two suppress calls, then one release, leaves
    /// depth 1 and no update; the second release reaches 0 and calls Update unless updateOnRelease
    /// is false. Releases at depth 0 are ignored.
    /// </summary>
    public void Suppress(bool suppress, bool updateOnRelease = true)
    {
      if (suppress)
      {
        ++this.m_suppressDepth;
      }
      else
      {
        if (this.m_suppressDepth <= 0)
          return;
        --this.m_suppressDepth;
        if (this.m_suppressDepth != 0 || !updateOnRelease)
          return;
        this.OnUnsuppressed();
      }
    }

    public bool IsSuppressed => this.m_suppressDepth > 0;

    public void OnUnsuppressed() => this.Update();

    /// <summary>
    /// The test handler is removed only when the instance was built from a test view model.
    /// </summary>
    public virtual void Dispose()
    {
      TraditionalVRATestViewModel testViewModel = this.m_testViewModel;
      if (testViewModel != null)
        testViewModel.PropertyChanged -= new PropertyChangedEventHandler(this.OnVRATestViewModelPropertyChanged);
      VROASettings vroaSettings = this.VROASettings;
      if (vroaSettings == null)
        return;
      vroaSettings.PropertyChanged -= new PropertyChangedEventHandler(this.OnVROASettingsPropertyChanged);
    }
  }
}
