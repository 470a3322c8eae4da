/*
 * Computes NAL-NL1 prescription targets and related curves for one ear. It fills fixed-size arrays
 * from the fitting settings and audiogram, passes them to NalNl1Imports routines, and turns the
 * returned 19-band arrays into FittingPoint lists, skipping entries equal to 999. CalculateTarget
 * dispatches on FittingCurveType: prescriptive gains go through GetTarget, while the other types
 * go to the predicted RECD/REUR helpers, the SPL audiogram helpers or the REDD curve. GetTarget
 * builds the threshold arrays with InitializeArrays, then inside one lock sets crossover
 * frequencies, compression thresholds and individual RECD/REUR before calling the gain routine.
 * The Convert helpers map settings enums onto the integer codes those routines take.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Common.Config.TestSettings.Rem.Fitting.Enum;
using Common.Data.Aud.Audiometry;
using Common.Data.Helpers;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Common.SuiteTools;
using NalNlTools;

#nullable disable
namespace Common.TargetCalculator;

internal class NalNl1TargetCalculator : BaseNalTargetCalculator
{
  /// <summary>
  /// Data-source flag passed to GetREURindiv by CalcPredictedReur; CLIENT_DATA is the flag
  /// GetTarget passes to SetREURindiv.
  /// </summary>
  private const int PREDICTED_DATA = 0;
  private const int CLIENT_DATA = 1;
  private const int NAL1_TARGET_TYPE_REIR = 0;
  private const int NAL1_TARGET_TYPE_REAR = 1;
  private const int NAL1_COUPLER_HA1 = 1;
  private const int NAL1_COUPLER_HA2 = 2;
  /// <summary>
  /// The sixteen curve types UpdateTargets reports as changed when it gets no list; unlike the
  /// constructor's list, it holds None, PreNormal and PostLl/PostNormal but not DriverOep.
  /// </summary>
  private static readonly FittingCurveType[] c_allTargets = new FittingCurveType[16 /*0x10*/]
  {
    FittingCurveType.None,
    FittingCurveType.Reig,
    FittingCurveType.Select,
    FittingCurveType.InverseSelect,
    FittingCurveType.Default,
    FittingCurveType.Default2,
    FittingCurveType.PreLl,
    FittingCurveType.PreNormal,
    FittingCurveType.PostLl,
    FittingCurveType.PostNormal,
    FittingCurveType.PreInsertion,
    FittingCurveType.Speechmap,
    FittingCurveType.Audiogram,
    FittingCurveType.InverseAudiogram,
    FittingCurveType.EarCanal,
    FittingCurveType.DriverReig
  };

  /// <summary>
  /// Passes the base constructor thirteen curve types; CalculateTarget has a non-throwing branch
  /// for each of them.
  /// </summary>
  public NalNl1TargetCalculator()
    : base((IList<FittingCurveType>) new List<FittingCurveType>(13)
    {
      FittingCurveType.Reig,
      FittingCurveType.Select,
      FittingCurveType.Default,
      FittingCurveType.InverseSelect,
      FittingCurveType.Default2,
      FittingCurveType.PreLl,
      FittingCurveType.PreInsertion,
      FittingCurveType.Speechmap,
      FittingCurveType.Audiogram,
      FittingCurveType.InverseAudiogram,
      FittingCurveType.EarCanal,
      FittingCurveType.DriverReig,
      FittingCurveType.DriverOep
    })
  {
  }

  public override FittingPrescriptionType FittingType => FittingPrescriptionType.Nal;

  /// <summary>
  /// Reads the product version of NALNL1v150.dll in the configured install path. Returns null when
  /// IConfiguration cannot be resolved, when no version info comes back, or when any exception is
  /// thrown.
  /// </summary>
  public override string Version
  {
    get
    {
      try
      {
        IConfiguration iconfiguration = SuiteProps.Resolve<IConfiguration>();
        return iconfiguration == null ? (string) null : FileVersionInfo.GetVersionInfo(Path.Combine(iconfiguration.InstallPath, "NALNL1v150.dll"))?.ProductVersion;
      }
      catch
      {
      }
      return (string) null;
    }
  }

  /// <summary>
  /// Asks GetREURindiv for predicted (not client) REUR values in a new 19-element array. Returns
  /// null when no fitting settings are present; otherwise the array is returned as filled, 999
  /// entries included.
  /// </summary>
  protected override double[] CalcPredictedReur()
  {
    if (this.FittingSettings == null)
      return (double[]) null;
    NalReferencePosition referencePosition = this.FittingSettings.FittingNalSettings.ReferencePosition;
    double[] naReur1 = new double[19];
    // Date of birth is packed as a yyyymmdd integer, e.g. 15 March 2010 becomes 2010*10000 + 3*100
    // + 15 = 20100315.
    int naClientData = this.ConvertDateOfBirth(this.FittingSettings.FittingClientSettings.DateOfBirth);
    int referenceOrientation = this.ConvertReferenceOrientation(this.FittingSettings.FittingNalSettings.ReferenceOrientation);
    int referencePos = this.ConvertReferencePosition(referencePosition);
    NalNl1Imports.GetREURindiv(naReur1, PREDICTED_DATA, naClientData, referenceOrientation, referencePos);
    return naReur1;
  }

  /// <summary>
  /// Builds a predicted RECD for the given ear's hearing aid from its aid type, tubing and vent
  /// codes plus the packed date of birth. The literal 0 is the same value as PREDICTED_DATA.
  /// </summary>
  protected override double[] CalcPredictedRecd(Earside earside)
  {
    if (this.FittingSettings == null)
      return (double[]) null;
    Common.Config.TestSettings.Common.HearingAidSettings settings = this.GetHearingAidSettings(earside);
    int naClientData = this.ConvertDateOfBirth(this.FittingSettings.FittingClientSettings.DateOfBirth);
    int aidType = this.ConvertAidTypeEnum(settings.HearingAidType);
    // Aid types without a tube are sent as HiTubing.None (code 7), whatever Tubing holds.
    int tubing = this.ConvertTubingEnum(settings.HearingAidType.HaveTube() ? settings.Tubing : HiTubing.None);
    int ventout = this.ConvertVentoutEnum(settings.VentSize);
    double[] naRecd1 = new double[19];
    NalNl1Imports.GetRECDindiv(naRecd1, 0, naClientData, aidType, tubing, ventout);
    return naRecd1;
  }

  /// <summary>
  /// Turns the 19 predicted RECD values into frequency points, dropping 999 entries. Returns null
  /// when there are no settings or every entry is 999, so callers never get an empty list.
  /// </summary>
  private IList<FittingPoint> GetPredictedRecd(Earside earside)
  {
    double[] recd19 = this.CalcPredictedRecd(earside);
    if (recd19 == null)
      return (IList<FittingPoint>) null;
    List<FittingPoint> predictedRecd = new List<FittingPoint>();
    for (int index = 0; index < recd19.Length; ++index)
    {
      if (recd19[index] != 999.0)
        predictedRecd.Add(new FittingPoint(NalNl1TargetCalculator.IndexToFrequency19(index), recd19[index]));
    }
    return predictedRecd.Count == 0 ? (IList<FittingPoint>) null : (IList<FittingPoint>) predictedRecd;
  }

  /// <summary>
  /// Same conversion as GetPredictedRecd, applied to the predicted REUR, with the same
  /// null-for-empty rule.
  /// </summary>
  private IList<FittingPoint> GetPredictedReug()
  {
    List<FittingPoint> predictedReug = new List<FittingPoint>();
    double[] reur19 = this.CalcPredictedReur();
    if (reur19 == null)
      return (IList<FittingPoint>) null;
    for (int index = 0; index < 19; ++index)
    {
      if (reur19[index] != 999.0)
        predictedReug.Add(new FittingPoint(NalNl1TargetCalculator.IndexToFrequency19(index), reur19[index]));
    }
    return predictedReug.Count == 0 ? (IList<FittingPoint>) null : (IList<FittingPoint>) predictedReug;
  }

  /// <summary>
  /// Computes a prescriptive target for one ear at one input level. It returns null with no
  /// audiometry data or when InitializeArrays fails. Bands equal to 999 are dropped from the
  /// result, and valueToAdd shifts every remaining value, including Min and Max when present.
  /// </summary>
  private IList<FittingPoint> GetTarget(
    Earside earside,
    int inputLevel,
    FittingCurveType fittingCurveType)
  {
    if (this.m_dataSet == null)
      return (IList<FittingPoint>) null;
    List<FittingPoint> target = new List<FittingPoint>();
    Common.Config.TestSettings.Common.HearingAidSettings hearingAidSettings = this.GetHearingAidSettings(earside);
    double[] naTarget = new double[19];
    double[] naArrayMin = (double[]) null;
    double[] naArrayMax = (double[]) null;
    // Nine-band threshold arrays: pt holds air-conduction thresholds, hlMostTol holds bone
    // thresholds or copies of pt, and hlOtherEar holds the opposite ear; all start at 999.
    int[] pt = new int[9];
    int[] hlMostTol = new int[9];
    int[] hlOtherEar = new int[9];
    int referenceOrientation = this.ConvertReferenceOrientation(this.FittingSettings.FittingNalSettings.ReferenceOrientation);
    int referencePos = this.ConvertReferencePosition(this.FittingSettings.FittingNalSettings.ReferencePosition);
    int limit = this.ConvertLimit(this.FittingSettings.FittingNalSettings.Limiting);
    // A null IsBinaural counts as a single aid (code 0).
    int numberOfAids = this.ConvertHearingAidNumber(hearingAidSettings.IsBinaural.HasValue && hearingAidSettings.IsBinaural.Value);
    double[] compressionThresholds19 = new double[19];
    bool[] flatSlope = new bool[19];
    int aidType = this.ConvertAidTypeEnum(hearingAidSettings.HearingAidType);
    double valueToAdd = 0.0;
    // Every one of the 19 bands is sent to CompressionThreshold with flat slope set.
    for (int index = 0; index < 19; ++index)
      flatSlope[index] = true;
    if (!this.InitializeArrays(earside, pt, hlMostTol, hlOtherEar))
      return (IList<FittingPoint>) null;
    // Keeps the setBWC, CompressionThreshold, SetRECDindiv, SetREURindiv and gain-routine calls of
    // one GetTarget call from interleaving with another on this instance.
    lock (this)
    {
      // Channel count is at least 18: 4 actual channels gives 18, 24 gives 24. The number of
      // crossover frequencies returned is then used as the channel count for setBWC and the gain
      // routines.
      double[] lfc = this.CalcXOverFrequencies(earside, new int?(Math.Max(18, hearingAidSettings.ActualNumberOfChannels)), true).ToArray<double>();
      int length = lfc.Length;
      NalNl1Imports.setBWC(length, lfc);
      // Each band starts at the wideband compression threshold before CompressionThreshold is
      // called with that array.
      for (int index = 0; index < compressionThresholds19.Length; ++index)
        compressionThresholds19[index] = this.FittingSettings.FittingNalSettings.WidebandSignalCompressionThreshold;
      NalNl1Imports.CompressionThreshold(compressionThresholds19, 0, (int) this.ConvertToTargetType(fittingCurveType), this.FittingSettings.FittingNalSettings.WidebandSignalCompressionThreshold, aidType, referenceOrientation, referencePos, flatSlope);
      // If either ear's stored RECD or REUR is missing, both ears are recalculated before the
      // selected ear's values are set.
      if (this.m_internalRecd[0] == null || this.m_internalRecd[1] == null)
        this.CalcRecd(Earside.Both);
      if (this.m_internalReur[0] == null || this.m_internalReur[1] == null)
        this.CalcReur(Earside.Both);
      NalNl1Imports.SetRECDindiv(this.m_internalRecd[earside.Index()]);
      // Unlike CalcPredictedReur, this passes CLIENT_DATA together with the stored REUR for the
      // ear.
      NalNl1Imports.SetREURindiv(this.m_internalReur[earside.Index()], CLIENT_DATA, this.ConvertDateOfBirth(this.FittingSettings.FittingClientSettings.DateOfBirth), referenceOrientation, referencePos);
      switch (fittingCurveType)
      {
        case FittingCurveType.Reig:
          NalNl1Imports.RealEarInsertionGain(naTarget, pt, hlMostTol, inputLevel, limit, length, referenceOrientation, referencePos, hlOtherEar, numberOfAids);
          break;
        case FittingCurveType.Select:
          NalNl1Imports.RealEarAidedGain(naTarget, pt, hlMostTol, inputLevel, referenceOrientation, referencePos, limit, length, hlOtherEar, numberOfAids, false, 1);
          break;
        // Uses the same aided-gain call as Select, then adds the input level to each point, e.g.
        // gain 20 at input 65 gives 85.
        case FittingCurveType.InverseSelect:
          NalNl1Imports.RealEarAidedGain(naTarget, pt, hlMostTol, inputLevel, referenceOrientation, referencePos, limit, length, hlOtherEar, numberOfAids, false, 1);
          valueToAdd = (double) inputLevel;
          break;
        // Speech_o_Gram fills the target, a maximum array and a third array that becomes the
        // minimum. Default2 raises all three by 10 dB.
        case FittingCurveType.Default:
        case FittingCurveType.Default2:
        case FittingCurveType.PreLl:
          naArrayMax = new double[19];
          double[] naArrayOut = new double[19];
          NalNl1Imports.Speech_o_Gram(naTarget, naArrayMax, naArrayOut, new double[19], pt, hlMostTol, inputLevel, referenceOrientation, referencePos, hlOtherEar, numberOfAids);
          naArrayMin = naArrayOut;
          if (fittingCurveType == FittingCurveType.Default2)
            valueToAdd = 10.0;
          break;
        case FittingCurveType.Audiogram:
          // Only the fourth output array of Speech_o_Gram is kept as the target here; the other
          // outputs go to throwaway arrays.
          NalNl1Imports.Speech_o_Gram(new double[19], new double[19], new double[19], naTarget, pt, hlMostTol, inputLevel, referenceOrientation, referencePos, hlOtherEar, numberOfAids);
          break;
        case FittingCurveType.EarCanal:
          // The coupler code comes from RecdType only when m_reug is set; otherwise 0 is passed.
          NalNl1Imports.TccCouplerGain(naTarget, pt, hlMostTol, inputLevel, referenceOrientation, referencePos, limit, length, this.ConvertNALTargetType(), aidType, hlOtherEar, numberOfAids, false, 0, this.ConvertTubingEnum(hearingAidSettings.Tubing), this.ConvertVentoutEnum(hearingAidSettings.VentSize), this.m_reug != null ? this.ConvertCouplerType(this.FittingSettings.FittingOutputSettings.RecdType) : 0, new int[19]);
          break;
        case FittingCurveType.DriverReig:
          // DriverReig targets come from getMPO rather than a gain routine.
          NalNl1Imports.getMPO(naTarget, 1, pt, hlMostTol, length, limit);
          break;
        case FittingCurveType.None:
        case FittingCurveType.PreInsertion:
        case FittingCurveType.Speechmap:
        case FittingCurveType.InverseAudiogram:
        case FittingCurveType.PreNormal:
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof (fittingCurveType));
      }
    }
    // Min and Max are attached only when both range arrays exist and neither holds 999 at that
    // band; otherwise the point carries just the target value.
    for (int index = 0; index < 19; ++index)
    {
      if (naTarget[index] != 999.0)
      {
        FittingPoint fittingPoint = new FittingPoint(NalNl1TargetCalculator.IndexToFrequency19(index), naTarget[index] + valueToAdd);
        if (naArrayMin != null && naArrayMax != null && naArrayMin[index] != 999.0 && naArrayMax[index] != 999.0)
        {
          fittingPoint.Max = new double?(naArrayMax[index] + valueToAdd);
          fittingPoint.Min = new double?(naArrayMin[index] + valueToAdd);
        }
        target.Add(fittingPoint);
      }
    }
    return (IList<FittingPoint>) target;
  }

  /// <summary>
  /// Reads the nine-band REDD with flag 0 and converts every value to a GainPoint, with no 999
  /// filtering.
  /// </summary>
  private IList<GainPoint> GetRedd9()
  {
    List<GainPoint> redd9 = new List<GainPoint>();
    double[] naRedd1 = new double[9];
    NalNl1Imports.GetREDDindiv9(naRedd1, 0);
    for (int index = 0; index < 9; ++index)
      redd9.Add(new GainPoint(NalNl1TargetCalculator.IndexToFrequency9(index), naRedd1[index]));
    return (IList<GainPoint>) redd9;
  }

  /// <summary>
  /// Reads the 19-band REDD with flag 0 and converts every value, 999 included, to a GainPoint; the
  /// result is never null.
  /// </summary>
  private IList<GainPoint> GetRedd19()
  {
    List<GainPoint> redd19 = new List<GainPoint>();
    double[] naRedd1 = new double[19];
    NalNl1Imports.GetREDDindiv(naRedd1, 0);
    for (int index = 0; index < naRedd1.Length; ++index)
      redd19.Add(new GainPoint(NalNl1TargetCalculator.IndexToFrequency19(index), naRedd1[index]));
    return (IList<GainPoint>) redd19;
  }

  /// <summary>
  /// Converts an audiometry curve to SPL using the 19-band REDD, through the base-class overload.
  /// </summary>
  private IList<FittingPoint> MakeSplAudiogram(AudiometryCurveData curveData)
  {
    return this.MakeSplAudiogram(curveData, this.GetRedd19());
  }

  /// <summary>
  /// Air-conduction hearing thresholds for this calculator's transducer; with no data set, a null
  /// curve is passed on to the conversion.
  /// </summary>
  private IList<FittingPoint> ACAudiogramInSpl(Earside earside)
  {
    return this.MakeSplAudiogram(this.m_dataSet?.GetCommonAudiogram(earside, this.Transducer, ThresholdType.Hearing, AudioMode.Conventional));
  }

  /// <summary>
  /// Takes the first discomfort curve for the ear, whatever its transducer.
  /// </summary>
  private IList<FittingPoint> UclAudiogramInSpl(Earside earside)
  {
    AudiometryDataSet mDataSet = this.m_dataSet;
    AudiometryCurveData curveData = mDataSet == null ? (AudiometryCurveData) null : Enumerable.FirstOrDefault<AudiometryCurveData>((IEnumerable<AudiometryCurveData>) mDataSet, (Func<AudiometryCurveData, bool>) (n => n.Earside == earside && n.ThresholdType == ThresholdType.Discomfort));
    return this.MakeSplAudiogram(curveData);
  }

  /// <summary>
  /// Fills the nine-band arrays GetTarget needs, using 999 for "no value". It returns false when
  /// there is no data set or the required hearing thresholds are missing. Otherwise it returns true
  /// with air thresholds in ptarray and opposite-ear thresholds in hlOtherear when that array is
  /// given. hlarray holds bone thresholds where they are used, with ptarray values filled into any
  /// gaps.
  /// </summary>
  private bool InitializeArrays(
    Earside earside,
    int[] ptarray,
    int[] hlarray,
    int[] hlOtherear)
  {
    // 999 is reset in every slot first, so values from a previous call cannot leak through.
    for (int index = 0; index < 9; ++index)
    {
      ptarray[index] = 999;
      hlarray[index] = 999;
      if (hlOtherear != null)
        hlOtherear[index] = 999;
    }
    if (this.m_dataSet == null)
      return false;
    // EnsureRequiredThresholds checks the air audiogram against c_RequiredFrequencies; a null
    // result stops the fit.
    AudiometryCurveData requiredThresholds = this.EnsureRequiredThresholds(this.m_dataSet.GetCommonAudiogram(earside, this.Transducer, ThresholdType.Hearing, AudioMode.Conventional), BaseNalTargetCalculator.c_RequiredFrequencies, true);
    if (requiredThresholds == null)
      return false;
    if (requiredThresholds != null)
    {
      foreach (AudiometryDataPoint audiometryDataPoint in (AsyncObservableDataCollection<AudiometryDataPoint>) requiredThresholds)
      {
        // Points whose status cannot be used for fitting are skipped. Frequencies outside the
        // nine-band grid map to -1 and are also skipped.
        if (audiometryDataPoint.Status.CanUseForFitting())
        {
          int index = NalNl1TargetCalculator.FrequencyToIndex9(audiometryDataPoint.Frequency);
          if (index != -1)
            ptarray[index] = (int) Math.Round(audiometryDataPoint.Level, MidpointRounding.AwayFromZero);
        }
      }
      if (hlOtherear != null)
      {
        // The opposite ear is read with the same transducer as the chosen ear's curve; if no curve
        // is found, hlOtherear stays all 999.
        AudiometryCurveData commonAudiogram = this.m_dataSet.GetCommonAudiogram(earside.Opposite(), requiredThresholds.TransducerData?.Transducer, ThresholdType.Hearing, AudioMode.Conventional);
        if (commonAudiogram != null)
        {
          foreach (AudiometryDataPoint audiometryDataPoint in (AsyncObservableDataCollection<AudiometryDataPoint>) commonAudiogram)
          {
            if (audiometryDataPoint.Status.CanUseForFitting())
            {
              int index = NalNl1TargetCalculator.FrequencyToIndex9(audiometryDataPoint.Frequency);
              if (index != -1)
                hlOtherear[index] = (int) Math.Round(audiometryDataPoint.Level, MidpointRounding.AwayFromZero);
            }
          }
        }
      }
    }
    // Bone thresholds are used only when UseBone is on, taken from the first bone-conductor
    // hearing curve for the ear.
    if (this.FittingSettings.FittingOutputSettings.UseBone)
    {
      AudiometryCurveData audiometryCurveData = ((IEnumerable<AudiometryCurveData>) this.m_dataSet).FirstOrDefault<AudiometryCurveData>((Func<AudiometryCurveData, bool>) (n => n.TransducerData?.Transducer?.Type == TransducerType.BoneConductor && n.Earside == earside && n.ThresholdType == ThresholdType.Hearing));
      if (audiometryCurveData != null)
      {
        foreach (AudiometryDataPoint audiometryDataPoint in (AsyncObservableDataCollection<AudiometryDataPoint>) audiometryCurveData)
        {
          int index = NalNl1TargetCalculator.FrequencyToIndex9(audiometryDataPoint.Frequency);
          if (index != -1 && audiometryDataPoint.Status.CanUseForFitting())
            hlarray[index] = (int) Math.Round(audiometryDataPoint.Level, MidpointRounding.AwayFromZero);
        }
      }
    }
    // Any band still at 999 takes the air value, so with UseBone off hlarray equals ptarray.
    for (int index = 0; index < hlarray.Length; ++index)
    {
      if (hlarray[index] == 999)
        hlarray[index] = ptarray[index];
    }
    return true;
  }

  /// <summary>
  /// Ear maps to 1 and Mouth to 0; any other value throws.
  /// </summary>
  private int ConvertReferencePosition(NalReferencePosition referencePosition)
  {
    switch (referencePosition)
    {
      case NalReferencePosition.Ear:
        return 1;
      case NalReferencePosition.Mouth:
        return 0;
      default:
        throw new ArgumentOutOfRangeException(nameof (referencePosition));
    }
  }

  /// <summary>
  /// Frontal maps to 0 and Lateral to 1; any other value throws.
  /// </summary>
  private int ConvertReferenceOrientation(NalReferenceOrientation referenceOrientation)
  {
    switch (referenceOrientation)
    {
      case NalReferenceOrientation.Frontal:
        return 0;
      case NalReferenceOrientation.Lateral:
        return 1;
      default:
        throw new ArgumentOutOfRangeException(nameof (referenceOrientation));
    }
  }

  /// <summary>
  /// Picks the target type given to CompressionThreshold: REIG for Reig, TWOCCGAIN for EarCanal and
  /// DriverReig, REAG for the other aided types. Every other curve type throws.
  /// </summary>
  private NalNl1Imports.TARGET_TYPE ConvertToTargetType(FittingCurveType fittingCurveType)
  {
    switch (fittingCurveType)
    {
      case FittingCurveType.Reig:
        return NalNl1Imports.TARGET_TYPE.REIG;
      case FittingCurveType.Select:
      case FittingCurveType.InverseSelect:
      case FittingCurveType.Default:
      case FittingCurveType.Default2:
      case FittingCurveType.PreLl:
      case FittingCurveType.Audiogram:
        return NalNl1Imports.TARGET_TYPE.REAG;
      case FittingCurveType.EarCanal:
      case FittingCurveType.DriverReig:
        return NalNl1Imports.TARGET_TYPE.TWOCCGAIN;
      default:
        throw new ArgumentOutOfRangeException(nameof (fittingCurveType));
    }
  }

  private int ConvertDateOfBirth(DateTime dateOfBirth)
  {
    return dateOfBirth.Year * 10000 + dateOfBirth.Month * 100 + dateOfBirth.Day;
  }

  /// <summary>
  /// Insertion and HA1 give coupler code 1; every other RecdType gives 2.
  /// </summary>
  private int ConvertCouplerType(Common.Config.TestSettings.Rem.Fitting.Enum.RecdType type)
  {
    switch (type)
    {
      case Common.Config.TestSettings.Rem.Fitting.Enum.RecdType.Insertion:
      case Common.Config.TestSettings.Rem.Fitting.Enum.RecdType.HA1:
        return 1;
      default:
        return 2;
    }
  }

  /// <summary>
  /// Ite and Ic share code 0, as does any unlisted type. Ite_OffTheEar_C2D and Ochs share code 3.
  /// </summary>
  private int ConvertAidTypeEnum(HiType type)
  {
    switch (type)
    {
      case HiType.Ite:
        return 0;
      case HiType.Ic:
        return 0;
      case HiType.Bte:
        return 1;
      case HiType.UnderTheNeck:
        return 2;
      case HiType.Ite_OffTheEar_C2D:
        return 3;
      case HiType.Ochs:
        return 3;
      default:
        return 0;
    }
  }

  /// <summary>
  /// An unlisted tubing value falls back to 0, the same code as Open.
  /// </summary>
  private int ConvertTubingEnum(HiTubing tubing)
  {
    switch (tubing)
    {
      case HiTubing.Open:
        return 0;
      case HiTubing.EarMold:
        return 1;
      case HiTubing.CapEarMold:
        return 2;
      case HiTubing.Slim:
        return 3;
      case HiTubing.Slim_Skeleton:
        return 4;
      case HiTubing.Slim_Closed:
        return 5;
      case HiTubing.Slim_closed_TwoParts:
        return 6;
      case HiTubing.None:
        return 7;
      default:
        return 0;
    }
  }

  /// <summary>
  /// An unlisted vent type falls back to 0, the same code as the smallest vent.
  /// </summary>
  private int ConvertVentoutEnum(HiVentTypes ventout)
  {
    switch (ventout)
    {
      case HiVentTypes.Ventout_1mm_or_less:
        return 0;
      case HiVentTypes.Ventout_1mm_to_2mm:
        return 1;
      case HiVentTypes.Ventout_2mm_to_4mm:
        return 2;
      case HiVentTypes.Ventout_4mm_or_more:
        return 3;
      case HiVentTypes.Ite_Venting_in_controlmodule:
        return 4;
      case HiVentTypes.BTEandUTNvent_comsumer:
        return 5;
      default:
        return 0;
    }
  }

  /// <summary>
  /// Insertion gives 0; any other coupler target type gives 1.
  /// </summary>
  private int ConvertNALTargetType()
  {
    NalCouplerTargetType targetType = this.FittingSettings.FittingNalSettings.CouplerTargetType;
    return targetType == NalCouplerTargetType.Insertion ? 0 : 1;
  }

  /// <summary>
  /// An unlisted limiting mode falls back to 0, the same code as Ucl.
  /// </summary>
  private int ConvertLimit(NalLimiting limit)
  {
    switch (limit)
    {
      case NalLimiting.Ucl:
        return 0;
      case NalLimiting.Loudness:
        return 1;
      case NalLimiting.Salient:
        return 2;
      default:
        return 0;
    }
  }

  private int ConvertHearingAidNumber(bool isBinaural) => !isBinaural ? 0 : 1;

  /// <summary>
  /// Entry point for all curve types. inputLevel is used only by the GetTarget branches;
  /// unsupported types throw, and None and PreNormal return null.
  /// </summary>
  public override IList<FittingPoint> CalculateTarget(
    Earside earside,
    FittingCurveType fittingCurveType,
    int inputLevel)
  {
    switch (fittingCurveType)
    {
      case FittingCurveType.Reig:
      case FittingCurveType.Select:
      case FittingCurveType.InverseSelect:
      case FittingCurveType.Default:
      case FittingCurveType.Default2:
      case FittingCurveType.PreLl:
        return this.GetTarget(earside, inputLevel, fittingCurveType);
      case FittingCurveType.PreInsertion:
        return this.GetPredictedRecd(earside);
      case FittingCurveType.Speechmap:
        return this.GetPredictedReug();
      case FittingCurveType.Audiogram:
        return this.ACAudiogramInSpl(earside);
      case FittingCurveType.InverseAudiogram:
        return this.UclAudiogramInSpl(earside);
      case FittingCurveType.EarCanal:
        return this.GetTarget(earside, inputLevel, FittingCurveType.EarCanal);
      case FittingCurveType.DriverReig:
        return this.GetTarget(earside, inputLevel, FittingCurveType.DriverReig);
      case FittingCurveType.DriverOep:
        IList<GainPoint> redd19 = this.GetRedd19();
        if (redd19 == null)
          return (IList<FittingPoint>) null;
        // DriverOep returns the 19-band REDD, with each GainPoint converted to a FittingPoint.
        IEnumerable<FittingPoint> fittingPoints = redd19.Select<GainPoint, FittingPoint>((Func<GainPoint, FittingPoint>) (p => (FittingPoint) p));
        return fittingPoints == null ? (IList<FittingPoint>) null : fittingPoints.ToList<FittingPoint>();
      default:
        throw new ArgumentOutOfRangeException(nameof (fittingCurveType));
      case FittingCurveType.None:
      case FittingCurveType.PreNormal:
        return (IList<FittingPoint>) null;
    }
  }

  /// <summary>
  /// Raises the targets-updated event only when the base allows it. A null list means all sixteen
  /// types in c_allTargets are reported.
  /// </summary>
  protected override void UpdateTargets(IList<FittingCurveType> changedCurves = null)
  {
    if (!this.CanInvokeTargetsUpdated)
      return;
    if (changedCurves == null)
      changedCurves = (IList<FittingCurveType>) NalNl1TargetCalculator.c_allTargets;
    this.InvokeTargetsUpdated(changedCurves);
  }
}
