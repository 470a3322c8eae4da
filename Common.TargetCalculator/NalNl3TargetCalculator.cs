/*
 * Computes NAL-NL3 hearing-aid fitting targets. It turns the suite's client, audiogram and
 * hearing-aid settings into BRALAZA types and asks BRALAZA.NL3 for real-ear, speech-o-gram and
 * coupler targets. CalculateTarget routes gain, speech and coupler curves to GetTarget, and
 * answers predicted transforms, SPL audiograms and the m_redd curve directly. GetTarget builds
 * audiometric measures and devices, checks the module, fills missing per-ear REUR/RECD, consults
 * m_cache, then calls the library under a lock and converts the arrays into FittingPoint lists.
 * The user, the per-ear acoustics and the cache are shared state, and repeated library errors for
 * the same module and code are reported once.
 */
#region Using Directives

using Common.Config.PredefinedData;
using Common.Config.PredefinedData.Hi;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Config.TestSettings.Rem.Fitting.Enum;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Customer;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Common.SuiteTools;
using BRALAZA;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;


#endregion // Using Directives


namespace Common.TargetCalculator
{

    /// <summary>
    /// The NAL-NL3 fitting model calculates gain targets for fitting hearing aids.
    /// </summary>
    /// <see cref="BRALAZA.NL3"/>
    internal class NalNl3TargetCalculator : BaseNalTargetCalculator
    {
        #region --- Private Fields ---

        /// <summary>
        /// Built on first access through the User property. OnClientChanged resets it to null, so
        /// the next access rebuilds it from the new client's settings.
        /// </summary>
        private BRALAZA.User m_nalUser;

        /// <summary>
        /// Frequency/value pairs shared by all instances. CalculateTarget returns them as the Redd
        /// curve, and MakeSplAudiogram receives them as GainPoints for SPL conversion.
        /// </summary>
        private static readonly List<(int, float)> m_redd;

        /// <summary>
        /// Module and library error code of the last ApiException stored in LastException.
        /// SetLastException compares against this pair to skip repeats. Null means the next error
        /// of any kind is reported.
        /// </summary>
        private (BRALAZA.NL3Module?, ApiErrorCode)? m_lastErrorCode;

        /// <summary>
        /// Curve list that UpdateTargets announces when the caller names no specific changed
        /// curves.
        /// </summary>
        private static readonly FittingCurveType[] c_allTargets;

        /// <summary>
        /// Per-ear REUR indexed by Earside.Index(). CalcReur fills each entry with a measured or
        /// predicted REUR. GetTarget recomputes both ears when either entry is null, then passes
        /// them to RealEarAcoustics in index order.
        /// </summary>
        private readonly BRALAZA.REUR[] m_nalReur = new BRALAZA.REUR[2];

        /// <summary>
        /// Per-ear RECD indexed by Earside.Index(). CalcRecd fills each entry, and
        /// CreateCouplerAcoustics passes them in index order. A null entry makes GetTarget
        /// recompute both ears.
        /// </summary>
        private readonly BRALAZA.RECD[] m_nalRecd = new BRALAZA.RECD[2];

        /// <summary>
        /// Holds raw library results keyed by the audiometric measures plus curve type, module and
        /// input level. Any REUR/RECD recalculation, client change, or setting change other than
        /// ModuleType clears it.
        /// </summary>
        private readonly Nl3Cache m_cache = new Nl3Cache();

        #endregion // Private Fields

        #region --- Constructor ---

        /// <summary>
        /// These are the curve types this calculator offers. CalculateTarget dispatches every one
        /// of them, either to GetTarget or to a direct answer.
        /// </summary>
        public NalNl3TargetCalculator()
            : base(new List<FittingCurveType>
            {
                FittingCurveType.Reig,
                FittingCurveType.Reag,
                FittingCurveType.AidedSpeech,
                FittingCurveType.AidedSpeechRange,
                FittingCurveType.Rear,
                FittingCurveType.AidedSpeechPeaks,
                FittingCurveType.PredictedRecd,
                FittingCurveType.PredictedReug,
                FittingCurveType.ThresholdSpl,
                FittingCurveType.UclSpl,
                FittingCurveType.Coupler2cc,
                FittingCurveType.Sspl,
                FittingCurveType.Redd
            })
        {
        }

        #endregion // Constructor

        #region --- Properties ---

        public override FittingPrescriptionType FittingType => FittingPrescriptionType.BralaZa;

        /// <summary>
        /// A new list is returned on each access. Each entry maps to an NL3Module in
        /// ConvertNL3Module, and Comfort is also checked by ValidateModule(FittingModuleType).
        /// </summary>
        public override IList<FittingModuleType> SupportedModules => new List<FittingModuleType>
        {
            FittingModuleType.Universal,
            FittingModuleType.Balanced,
            FittingModuleType.Comfort
        };

        public override string Version
        {
            get
            {
                // No registered configuration means no install path to search, so the version is
                // reported as null.
                var config = SuiteProps.Resolve<IConfiguration>();
                if (config == null)
                    return null;

                try
                {
                    // Reads the version from the assembly metadata of the library file in the
                    // install folder. A load failure is logged and turns into null instead of
                    // throwing to the caller.
                    return Assembly.LoadFrom(Path.Combine(config.InstallPath, "NAL-NL3.dll"))?.GetName()?.Version?.ToString();
                }
                catch (Exception e)
                {
                    ErrorLogger.Log("NAL-NL3", e);
                    return null;
                }
            }
        }

        /// <summary>
        /// CreateUser always returns a user, falling back to a default one when the client settings
        /// fail. So after the first access this stays set until OnClientChanged clears it.
        /// </summary>
        private BRALAZA.User User
        {
            get
            {
                if (m_nalUser == null)
                    m_nalUser = CreateUser();
                return m_nalUser;
            }
        }

        #endregion // Properties

        #region --- Class Methods ---
        /// <summary>
        /// A null exception clears both LastException and the remembered code; GetTarget does this
        /// after each successful run. An ApiException changes LastException only for a new (module,
        /// code) pair. Other exceptions are only logged and leave LastException untouched.
        /// </summary>
        private void SetLastException(Exception e, BRALAZA.NL3Module? module = null)
        {
            if (e == null)
            {
                LastException = null;
                m_lastErrorCode = null;
                return;
            }

            if (e is BRALAZA.ApiException nle)
            {
                // The comparison is true when nothing is remembered. Example: three Comfort
                // GetTarget calls that each hit AudioDataTooSparse through ValidateModule set
                // LastException once. The pair differs from one recorded by GetTarget's catch,
                // which passes no module.
                if (m_lastErrorCode != (module, nle.Code))
                {
                    switch (nle.Code)
                    {
                        case ApiErrorCode.ModuleNotIntendedForPediatricClients:
                            // The library exception is kept as the inner exception, so its code
                            // and details stay available behind the readable message.
                            e = new Exception("Selected Fitting module is not intended for pediatric clients.", nle);
                            break;
                        //These are the error codes that mean that the input audiogram is too severe for the selected module.
                        //Since this could be thrown multiple times while using the calculator, those errors are filtered here to
                        //only show once a new fitting is made.
                        case ApiErrorCode.AudiometricLevelTooHighForSelectedModule:
                        case ApiErrorCode.AudiometricLevelTooHighForAgeGroupAdult:
                        case ApiErrorCode.AudiometricLevelTooHighFor16Channels:
                        case ApiErrorCode.AudiometricLevelTooHighFor17Channels:
                        case ApiErrorCode.AudiometricLevelTooHighFor18Channels:
                            e = new Exception("Hearing loss is too high for selected Fitting Module.", nle);
                            break;
                        //These are the error codes that an incomplete Case definition
                        case ApiErrorCode.OneOreMoreAudiometricLevelsMissing:
                        // Incomplete-case codes are stored unchanged and not logged. The caller
                        // still sees them through LastException.
                        case ApiErrorCode.AudioDataTooSparse:
                        case ApiErrorCode.EarpieceIncompatibleWithCouplerCalculation:
                            break;
                        default:
                            // Unlisted API codes are logged as well as stored, but only on the
                            // first occurrence of the pair.
                            ErrorLogger.Log("NAL-NL3", e);
                            break;
                    }

                    LastException = e;
                    m_lastErrorCode = (module, nle.Code);
                }
            }
            else
                ErrorLogger.Log("NAL-NL3", e);
        }

        private IList<FittingPoint> GetACAudiogramInSpl(Earside earside)
        {
            // Uses the common air-conduction pure-tone threshold curve for the ear. A null data
            // set passes null on to MakeSplAudiogram.
            return MakeSplAudiogram(m_dataSet?.GetCommonAudiogram(earside, Transducer, ThresholdType.Threshold, AudioMode.PureTone));
        }

        private IList<FittingPoint> GetUclAudiogramInSpl(Earside earside)
        {
            // Takes the first UCL curve found for the ear, whatever its transducer or mode.
            return MakeSplAudiogram(m_dataSet?.FirstOrDefault(n => n.Earside == earside && n.ThresholdType == ThresholdType.Ucl));
        }

        private IList<FittingPoint> GetPredictedRecd(Earside earside)
        {
            var recd = CreatePredictedRECD(earside);
            // Null when there are no settings or the prediction has no frequencies. Zip stops at
            // the shorter array, and the cast drops any fractional part of a frequency.
            if (recd != null && recd.RECDFrequencies != null && recd.RECDFrequencies.Any())
                return recd.RECDFrequencies.Zip(recd.RECDValues, (f, g) => new FittingPoint((int)f, g)).ToList();

            return null;
        }

        private IList<FittingPoint> GetPredictedReug()
        {
            // The predicted REUR depends only on the user and the reference position and
            // orientation, so no ear is needed. An unlisted orientation or position throws out of
            // this method.
            var reur = CreatePredictedREUR();
            if (reur != null && reur.REURFrequencies != null && reur.REURFrequencies.Any())
                return reur.REURFrequencies.Zip(reur.REURValues, (f, g) => new FittingPoint((int)f, g)).ToList();

            return null;
        }

        /// <summary>
        /// The three CIC-style types collapse to CIC. RIC, None and any unlisted type are all sent
        /// as BTE.
        /// </summary>
        private BRALAZA.AidType ConvertAidTypeEnum(HiType type)
        {
            switch (type)
            {
                case HiType.Cic:
                case HiType.Iic:
                case HiType.CicMicro:
                    return BRALAZA.AidType.CIC;
                case HiType.Itc:
                    return BRALAZA.AidType.ITC;
                case HiType.Ite:
                    return BRALAZA.AidType.ITE;
                case HiType.Bte:
                    return BRALAZA.AidType.BTE;
                case HiType.None:
                case HiType.Ric:
                default:
                    return BRALAZA.AidType.BTE;
            }
        }

        /// <summary>
        /// Unknown or unlisted speeds are treated as Fast.
        /// </summary>
        private BRALAZA.CompressionSpeed ConvertCompressionSpeed(HiCompressionSpeed compressionSpeed)
        {
            switch (compressionSpeed)
            {
                case HiCompressionSpeed.Slow:
                    return BRALAZA.CompressionSpeed.Slow;
                case HiCompressionSpeed.Fast:
                    return BRALAZA.CompressionSpeed.Fast;
                case HiCompressionSpeed.Dual:
                    return BRALAZA.CompressionSpeed.Dual;
                case HiCompressionSpeed.Unknown:
                default:
                    return BRALAZA.CompressionSpeed.Fast;
            }
        }

        /// <summary>
        /// The coupler follows the HA1/HA2 part of the RECD type, and None defaults to HA2.
        /// Combined with ConvertEarpieceType, None becomes HA2 with an earmold.
        /// </summary>
        private BRALAZA.Coupler ConvertCouplerType(RecdType type)
        {
            switch (type)
            {
                case RecdType.Ha2FoamTip:
                case RecdType.Ha2Earmold:
                    return BRALAZA.Coupler.HA2;
                case RecdType.Ha1FoamTip:
                case RecdType.Ha1Earmold:
                    return BRALAZA.Coupler.HA1;
                case RecdType.None:
                default:
                    return BRALAZA.Coupler.HA2;
            }
        }

        /// <summary>
        /// The earpiece follows the foam-tip/earmold part of the RECD type. None and unlisted
        /// values become an earmold.
        /// </summary>
        private BRALAZA.Earpiece ConvertEarpieceType(RecdType type)
        {
            switch (type)
            {
                case RecdType.Ha2FoamTip:
                case RecdType.Ha1FoamTip:
                    return BRALAZA.Earpiece.FoamTip;
                case RecdType.Ha2Earmold:
                case RecdType.Ha1Earmold:
                    return BRALAZA.Earpiece.Earmold;
                case RecdType.None:
                default:
                    return BRALAZA.Earpiece.Earmold;
            }
        }

        /// <summary>
        /// Unknown and unlisted depths are treated as Standard.
        /// </summary>
        private BRALAZA.FittingDepth ConvertDepthEnum(HiDepth depth)
        {
            switch (depth)
            {
                case HiDepth.Deep:
                    return BRALAZA.FittingDepth.Deep;
                case HiDepth.Shallow:
                    return BRALAZA.FittingDepth.Shallow;
                case HiDepth.Unknown:
                case HiDepth.Standard:
                default:
                    return BRALAZA.FittingDepth.Standard;
            }
        }

        /// <summary>
        /// Unknown experience is sent as New.
        /// </summary>
        private BRALAZA.Experience ConvertExperience(HearingAidExperience hearingAidExperience)
        {
            switch (hearingAidExperience)
            {
                case HearingAidExperience.Experienced:
                    return BRALAZA.Experience.Experienced;
                case HearingAidExperience.Unknown:
                case HearingAidExperience.New:
                default:
                    return BRALAZA.Experience.New;
            }
        }

        private BRALAZA.Gender ConvertGender(Common.Interfaces.Enums.Gender gender)
        {
            switch (gender)
            {
                case Common.Interfaces.Enums.Gender.Male:
                    return BRALAZA.Gender.Male;
                case Common.Interfaces.Enums.Gender.Female:
                    return BRALAZA.Gender.Female;
                case Common.Interfaces.Enums.Gender.Unknown:
                default:
                    return BRALAZA.Gender.Unknown;
            }
        }

        /// <summary>
        /// Only pure tone keeps its own signal type. Noise, unknown and unlisted signals are all
        /// sent as speech.
        /// </summary>
        private BRALAZA.InputSignalType ConvertInputSignalType(FittingVerificationSignal verificationSignal)
        {
            switch (verificationSignal)
            {
                case FittingVerificationSignal.PureTone:
                    return BRALAZA.InputSignalType.PureTone;
                case FittingVerificationSignal.Unknown:
                case FittingVerificationSignal.Speech:
                case FittingVerificationSignal.Noise:
                default:
                    return BRALAZA.InputSignalType.Speech;
            }
        }

        private BRALAZA.Language ConvertLanguage(FittingLanguage languageType)
        {
            switch (languageType)
            {
                case FittingLanguage.Tonal:
                    return BRALAZA.Language.Tonal;
                case FittingLanguage.NonTonal:
                default:
                    return BRALAZA.Language.NonTonal;
            }
        }

        /// <summary>
        /// Unknown or unlisted limiting becomes Wideband.
        /// </summary>
        private BRALAZA.Limiting ConvertLimiting(NalLimiting limiting)
        {
            switch (limiting)
            {
                case NalLimiting.Off:
                    return BRALAZA.Limiting.Off;
                case NalLimiting.Wideband:
                    return BRALAZA.Limiting.Wideband;
                case NalLimiting.Multichannel:
                    return BRALAZA.Limiting.Multichannel;
                case NalLimiting.Unknown:
                default:
                    return BRALAZA.Limiting.Wideband;
            }
        }

        /// <summary>
        /// None and unlisted module types fall back to Universal, so a fitting without a chosen
        /// module is calculated as Universal.
        /// </summary>
        private BRALAZA.NL3Module ConvertNL3Module(FittingModuleType nlModule)
        {
            switch (nlModule)
            {
                case FittingModuleType.Balanced:
                    return BRALAZA.NL3Module.Balanced;
                case FittingModuleType.Comfort:
                    return BRALAZA.NL3Module.Comfort;
                case FittingModuleType.None:
                case FittingModuleType.Universal:
                default:
                    return BRALAZA.NL3Module.Universal;
            }
        }

        /// <summary>
        /// Unlike the other converters, an unlisted value throws ArgumentOutOfRangeException.
        /// CreatePredictedREUR and CalcReur do not catch it.
        /// </summary>
        private BRALAZA.MicDirection ConvertReferenceOrientation(NalReferenceOrientation referenceOrientation)
        {
            switch (referenceOrientation)
            {
                case NalReferenceOrientation.Front:
                    return BRALAZA.MicDirection.Degrees0;
                case NalReferenceOrientation.Side:
                    return BRALAZA.MicDirection.Degrees90;
                default:
                    throw new ArgumentOutOfRangeException(nameof(referenceOrientation));
            }
        }

        /// <summary>
        /// Throws for unlisted positions, like ConvertReferenceOrientation, instead of choosing a
        /// default.
        /// </summary>
        private BRALAZA.MicPosition ConvertReferencePosition(NalReferencePosition referencePosition)
        {
            switch (referencePosition)
            {
                case NalReferencePosition.HeadSurface:
                    return BRALAZA.MicPosition.HeadSurface;
                case NalReferencePosition.UndisturbedField:
                    return BRALAZA.MicPosition.UndisturbedField;
                default:
                    throw new ArgumentOutOfRangeException(nameof(referencePosition));
            }
        }

        /// <summary>
        /// Unknown maps to Tubing.None, while None and unlisted values map to ThinTube. Callers
        /// pass Unknown for aid types without a tube, so those aids are sent with no tubing.
        /// </summary>
        private BRALAZA.Tubing ConvertTubingEnum(HiTubing tubing)
        {
            switch (tubing)
            {
                case HiTubing.Libby3:
                    return BRALAZA.Tubing.Libby3;
                case HiTubing.Libby4:
                    return BRALAZA.Tubing.Libby4;
                case HiTubing.Standard:
                    return BRALAZA.Tubing.Standard;
                case HiTubing.Unknown:
                    return BRALAZA.Tubing.None;
                case HiTubing.WideThinTube:
                    return BRALAZA.Tubing.WideThinTube;
                case HiTubing.ThinTube:
                    return BRALAZA.Tubing.ThinTube;
                case HiTubing.None:
                default:
                    return BRALAZA.Tubing.ThinTube;
            }
        }

        /// <summary>
        /// Unknown, Custom and unlisted vents are all sent as Tight.
        /// </summary>
        private BRALAZA.Vent ConvertVentoutEnum(HiVentTypes ventout)
        {
            switch (ventout)
            {
                case HiVentTypes.Vent1mm:
                    return BRALAZA.Vent.Vent1mm;
                case HiVentTypes.Vent2mm:
                    return BRALAZA.Vent.Vent2mm;
                case HiVentTypes.Vent3mm:
                    return BRALAZA.Vent.Vent3mm;
                case HiVentTypes.Occluded:
                    return BRALAZA.Vent.Occluded;
                case HiVentTypes.ClosedDome:
                    return BRALAZA.Vent.ClosedDome;
                case HiVentTypes.OpenDome:
                    return BRALAZA.Vent.OpenDome;
                case HiVentTypes.Tight:
                    return BRALAZA.Vent.Tight;
                case HiVentTypes.Unknown:
                case HiVentTypes.Custom:
                default:
                    return BRALAZA.Vent.Tight;
            }
        }

        /// <summary>
        /// First fills the curve to c_RequiredFrequencies, interpolating when asked. Then it keeps
        /// only points whose status can be used for fitting, keyed by frequency. Returns null when
        /// the filled curve is null or has no usable point. A duplicate frequency would make
        /// Dictionary.Add throw.
        /// </summary>
        private Dictionary<double, double> CreateAudiometricThresholds(AudiometryCurveData curveData, bool interpolate = true)
        {
            curveData = EnsureRequiredThresholds(curveData, c_RequiredFrequencies, interpolate);
            if (curveData == null)
                return null;

            Dictionary<double, double> thresholds = null;
            foreach (var point in curveData)
            {
                if (point.Status.CanUseForFitting())
                {
                    // Created only on the first usable point, so a curve with none gives null
                    // rather than an empty dictionary. Callers read null as "no audiogram".
                    thresholds ??= new Dictionary<double, double>();
                    thresholds.Add(point.Frequency, point.Level);
                }
            }
            return thresholds;
        }

        private BRALAZA.AudiometricThresholds CreateAudiometricThresholds(Earside earside)
        {
            // Air conduction is required. Without usable air thresholds the ear has no measures at
            // all, even if bone data exists.
            var airThresholds = CreateAudiometricThresholds(m_dataSet?.GetCommonAudiogram(earside, Transducer, ThresholdType.Threshold, AudioMode.PureTone), true);
            if (airThresholds == null)
                return null;

            // Bone thresholds are used only when the UseBone output setting is on and the ear has
            // usable bone data.
            var boneThresholds = FittingSettings.FittingOutputSettings.UseBone
                ? CreateAudiometricThresholds(m_dataSet?.GetAudiogram(earside, TransducerType.Bone, AudioMode.PureTone, ThresholdType.Threshold), true)
                : null;

            if (boneThresholds != null)
                return new BRALAZA.AudiometricThresholds(airThresholds.Keys.ToArray(), airThresholds.Values.ToArray(), boneThresholds.Keys.ToArray(), boneThresholds.Values.ToArray());

            return new BRALAZA.AudiometricThresholds(airThresholds.Keys.ToArray(), airThresholds.Values.ToArray());
        }

        /// <summary>
        /// Null when this ear has no usable air thresholds. The opposite ear is added only for
        /// binaural fittings. The library takes left first, then right, so the ear's own thresholds
        /// are placed by side. Example: binaural right gives (opposite, own); monaural left gives
        /// (own, null).
        /// </summary>
        private BRALAZA.AudiometricMeasures? CreateAudiometricMeasures(Earside earside)
        {
            var thresholds = CreateAudiometricThresholds(earside);
            if (thresholds == null)
                return null;

            BRALAZA.AudiometricThresholds oppositeThresholds = null;
            if (GetHearingAidSettings(earside).IsBinaural == true)
                oppositeThresholds = CreateAudiometricThresholds(earside.Opposite());

            return earside.IsLeft()
                ? new BRALAZA.AudiometricMeasures(thresholds, oppositeThresholds)
                : new BRALAZA.AudiometricMeasures(oppositeThresholds, thresholds);
        }

        private BRALAZA.Device CreateHearingAidDevice(Earside earside)
        {
            // Clamps the channel count to 2..18: 1 becomes 2, 24 becomes 18, and 16 stays 16.
            // Limiting comes from the shared NAL settings, not from the ear.
            return new BRALAZA.HearingAid(ConvertLimiting(FittingSettings.FittingNalSettings.Limiting), Math.Max(2, Math.Min(GetHearingAidSettings(earside).NumberOfChannels, 18)));
        }

        private BRALAZA.Devices CreateDevices(Earside earside)
        {
            // An ear gets a hearing aid when the requested side includes it, or when the requested
            // ear's settings are binaural. Example: monaural Left gives (HearingAid, NoDevice),
            // and binaural Left gives two hearing aids.
            var left = earside.Includes(Earside.Left) || GetHearingAidSettings(earside).IsBinaural == true
                ? CreateHearingAidDevice(Earside.Left)
                : new BRALAZA.NoDevice();
            var right = earside.Includes(Earside.Right) || GetHearingAidSettings(earside).IsBinaural == true
                ? CreateHearingAidDevice(Earside.Right)
                : new BRALAZA.NoDevice();

            return new BRALAZA.Devices(left, right);
        }

        private BRALAZA.RealEarAcoustics CreateRealEarAcoustics()
        {
            // Uses whatever CalcReur left in the array. GetTarget fills both entries before
            // calling this.
            return new BRALAZA.RealEarAcoustics(m_nalReur[0], m_nalReur[1]);
        }

        private BRALAZA.CouplerAcoustics CreateCouplerAcoustics()
        {
            // Uses the per-ear RECD left by CalcRecd. GetTarget fills both entries before building
            // coupler targets.
            return new BRALAZA.CouplerAcoustics(m_nalRecd[0], m_nalRecd[1]);
        }

        /// <summary>
        /// Predicts the RECD from the user and the ear's hardware. Tubing is forced to Unknown,
        /// which becomes Tubing.None, when the aid type has no tube. Null without fitting settings.
        /// </summary>
        private BRALAZA.PredictedRECD CreatePredictedRECD(Earside earside)
        {
            if (FittingSettings == null)
                return null;

            var hearingAidSettings = GetHearingAidSettings(earside);
            var aidType = ConvertAidTypeEnum(hearingAidSettings.HearingAidType);
            var depth = ConvertDepthEnum(hearingAidSettings.FittingDepth);
            var tube = ConvertTubingEnum(hearingAidSettings.HearingAidType.HaveTube() ? hearingAidSettings.Tubing : HiTubing.Unknown);
            var vent = ConvertVentoutEnum(hearingAidSettings.VentSize);
            var earpiece = ConvertEarpieceType(FittingSettings.FittingOutputSettings.RecdType);

            return new BRALAZA.PredictedRECD(User, tube, vent, depth, aidType, earpiece);
        }

        /// <summary>
        /// Null without fitting settings. Otherwise it depends on the user and the NAL reference
        /// position and orientation.
        /// </summary>
        private BRALAZA.PredictedREUR CreatePredictedREUR()
        {
            if (FittingSettings == null)
                return null;

            var orientation = ConvertReferenceOrientation(FittingSettings.FittingNalSettings.ReferenceOrientation);
            var position = ConvertReferencePosition(FittingSettings.FittingNalSettings.ReferencePosition);

            return new BRALAZA.PredictedREUR(User, position, orientation);
        }

        /// <summary>
        /// Asks the library which modules suit this user, audiogram and devices. Any reasons given
        /// for the requested module are recorded through SetLastException, even when the module is
        /// still allowed. Returns the module only if it is in the compatible list, otherwise null.
        /// </summary>
        private BRALAZA.NL3Module? ValidateModule(BRALAZA.NL3Module module, BRALAZA.AudiometricMeasures audMeasures, BRALAZA.Devices devices)
        {
            var compatibleModules = BRALAZA.NL3.GetCompatibleModules(User, audMeasures, devices);

            BRALAZA.ApiException[] reasons = null;
            // The null-conditional call with "== true" treats a missing Reasons dictionary the
            // same as having no reasons for this module.
            if (compatibleModules.Reasons?.TryGetValue(module, out reasons) == true)
                SetLastException(reasons[0], module);

            if (!compatibleModules.Modules.Contains(module))
                return null;

            return module;
        }

        /// <summary>
        /// The main target path. It converts settings, builds measures and devices, validates the
        /// module, makes sure REUR/RECD exist, checks the cache, calls the library and converts the
        /// result. It returns null when there is no audiogram, the module is incompatible, or
        /// anything throws; an exception is recorded in LastException.
        /// </summary>
        private IList<FittingPoint> GetTarget(Earside earside, FittingCurveType fittingCurveType, int inputLevel = 0)
        {
            // These local helpers pick the requested ear's half of a library result. A result of
            // the wrong type casts to null, so the helper returns null.
            BRALAZA.RealEarTargets GetRealEarNalTargets(BRALAZA.RealEarResults? nalResults)
                => earside.IsLeft() ? nalResults?.RealEarTargetsLeft : nalResults?.RealEarTargetsRight;

            BRALAZA.SpeechOGramTargets GetSpeechOGramNalTargets(BRALAZA.SpeechOGramResults? nalResults)
                => earside.IsLeft() ? nalResults?.SpeechTargetsLeft : nalResults?.SpeechTargetsRight;

            BRALAZA.CouplerTargets GetCouplerNalTargets(BRALAZA.CouplerResults? nalResults)
                => earside.IsLeft() ? nalResults?.CouplerTargetsLeft : nalResults?.CouplerTargetsRight;

            IList<FittingPoint> result = null;
            // The library takes an array of input levels. With one level, each result has a single
            // row, which ConvertNalTarget reads as row 0.
            var inputLevels = new double[] { inputLevel };
            var hearingAidSettings = GetHearingAidSettings(earside);

            try
            {
                var module = ConvertNL3Module(FittingSettings.ModuleType);
                var audMeasures = CreateAudiometricMeasures(earside);
                if (!audMeasures.HasValue)
                    return null;

                var compressionSpeed = ConvertCompressionSpeed(hearingAidSettings.CompressionSpeed);
                var compressionThreshold = FittingSettings.FittingNalSettings.WidebandSignalCompressionThreshold;
                var signalType = ConvertInputSignalType(FittingSettings.FittingDslSettings.VerificationSignal);
                var devices = CreateDevices(earside);

                // An incompatible module ends here with null. Its reason was already stored by
                // ValidateModule.
                if (!ValidateModule(module, audMeasures.Value, devices).HasValue)
                    return null;

                var parameters = new BRALAZA.TargetParameters(inputLevels, module, compressionSpeed, compressionThreshold, signalType);

                // Runs before the cache lookup because CalcReur and CalcRecd clear m_cache. If
                // either ear is missing, both ears are rebuilt.
                if (m_nalReur[0] == null || m_nalReur[1] == null)
                    CalcReur(Earside.Both);
                if (m_nalRecd[0] == null || m_nalRecd[1] == null)
                    CalcRecd(Earside.Both);

                BRALAZA.RealEarAcoustics? realEarAcoustics = CreateRealEarAcoustics();

                // Captures the raw library result inside ParseNalResults, so it can be cached
                // after the lock even when conversion yields null.
                object lastNalResults = null;

                // Rear uses the REAG values plus the input level, since gain plus input gives
                // output. Example: REAG 20 dB at a 65 dB input becomes 85 dB. Peaks add 10 dB to
                // the RMS, minimum and maximum values alike. SSPL points come straight from the
                // coupler frequencies.
                IList<FittingPoint> ParseNalResults(object nalResults)
                {
                    lastNalResults = nalResults;
                    switch (fittingCurveType)
                    {
                        case FittingCurveType.Reig:
                            return ConvertNalTarget(GetRealEarNalTargets(nalResults as BRALAZA.RealEarResults?)?.REIGValues);
                        case FittingCurveType.Reag:
                            return ConvertNalTarget(GetRealEarNalTargets(nalResults as BRALAZA.RealEarResults?)?.REAGValues);
                        case FittingCurveType.Rear:
                            return ConvertNalTarget(GetRealEarNalTargets(nalResults as BRALAZA.RealEarResults?)?.REAGValues, inputLevel);
                        case FittingCurveType.AidedSpeech:
                        case FittingCurveType.AidedSpeechPeaks:
                        case FittingCurveType.AidedSpeechRange:
                        {
                            double offset = fittingCurveType == FittingCurveType.AidedSpeechPeaks ? 10 : 0;
                            var speechTargets = GetSpeechOGramNalTargets(nalResults as BRALAZA.SpeechOGramResults?);
                            return ConvertNalTarget(speechTargets.SpeechRMSValues, offset, speechTargets.SpeechMinValues, speechTargets.SpeechMaxValues);
                        }
                        case FittingCurveType.Coupler2cc:
                            return ConvertNalTarget(GetCouplerNalTargets(nalResults as BRALAZA.CouplerResults?)?.TwoCCValues);
                        case FittingCurveType.Sspl:
                        {
                            var couplerTargets = GetCouplerNalTargets(nalResults as BRALAZA.CouplerResults?);
                            if (couplerTargets?.Frequencies != null && couplerTargets.Frequencies.Any())
                                return couplerTargets.Frequencies.Zip(couplerTargets.SSPLValues, (f, g) => new FittingPoint((int)f, g)).ToList();
                            break;
                        }
                    }
                    return null;
                }

                // Only curve type, module and input level, plus the measures passed to Find, form
                // the key. That is why OnSettingsChanged clears the cache for every other setting.
                var cacheKey = (fittingCurveType, module, inputLevel);
                var cachedResults = m_cache.Find(audMeasures, cacheKey);
                // A cached result goes through the same conversion as a fresh one, so a cache hit
                // returns the same points.
                if (cachedResults != null)
                    return ParseNalResults(cachedResults);

                if (module == BRALAZA.NL3Module.Comfort && fittingCurveType == FittingCurveType.Coupler2cc)
                    SuiteProps.StartWaitCursor();

                // Library calls that share the User object run one at a time on this calculator
                // instance.
                lock (this)
                {
                    switch (fittingCurveType)
                    {
                        case FittingCurveType.Reig:
                        case FittingCurveType.Reag:
                        case FittingCurveType.Rear:
                            result = ParseNalResults(BRALAZA.NL3.GenerateRealEarTargets(User, parameters, audMeasures.Value, devices, realEarAcoustics));
                            break;
                        case FittingCurveType.AidedSpeech:
                        case FittingCurveType.AidedSpeechPeaks:
                        case FittingCurveType.AidedSpeechRange:
                            result = ParseNalResults(BRALAZA.NL3.GenerateSpeechOGramTargets(User, parameters, audMeasures.Value, devices, realEarAcoustics));
                            break;
                        case FittingCurveType.Coupler2cc:
                        case FittingCurveType.Sspl:
                            result = ParseNalResults(BRALAZA.NL3.GenerateCouplerTargets(User, parameters, audMeasures.Value, devices, CreateCouplerAcoustics(), realEarAcoustics));
                            break;
                        // These curve types are not produced from library results, so result stays
                        // null and nothing is cached.
                        case FittingCurveType.None:
                        case FittingCurveType.PredictedRecd:
                        case FittingCurveType.PredictedReug:
                        case FittingCurveType.ThresholdSpl:
                        case FittingCurveType.UclSpl:
                        case FittingCurveType.Custom:
                            break;
                        default:
                            // Any other type, including Redd, throws here. The catch below records
                            // the exception and returns null.
                            throw new ArgumentOutOfRangeException(nameof(fittingCurveType));
                    }
                }

                // A successful run clears the recorded error, so if the same problem happens again
                // it is reported again.
                SetLastException(null, module);
                if (lastNalResults != null)
                    m_cache.Add(audMeasures, cacheKey, lastNalResults);

                return result;
            }
            catch (Exception e)
            {
                SetLastException(e);
                return null;
            }
        }

        /// <summary>
        /// Maps the first row of a 2-D library array onto c_frequencies19. target.Length counts
        /// every element, which matches the column count only when there is a single row. The
        /// offset is added to the value and to any min/max. Example: 60, 50 and 70 with an offset
        /// of 10 give 70, 60 and 80.
        /// </summary>
        private IList<FittingPoint> ConvertNalTarget(double[,] target, double offset = 0d, double[,] minValues = null, double[,] maxValues = null)
        {
            if (target == null || target.Rank == 0 || target.Length == 0)
                return null;

            var points = new List<FittingPoint>();
            if (minValues != null && maxValues != null)
            {
                for (var i = 0; i < target.Length; i++)
                {
                    points.Add(new FittingPoint(c_frequencies19[i], target[0, i] + offset)
                    {
                        Min = minValues[0, i] + offset,
                        Max = maxValues[0, i] + offset
                    });
                }
            }
            else
            {
                for (var i = 0; i < target.Length; i++)
                    points.Add(new FittingPoint(c_frequencies19[i], target[0, i] + offset));
            }
            return points;
        }

        private IList<FittingPoint> MakeSplAudiogram(AudiometryCurveData curveData)
        {
            // Converts with m_redd as the frequency/gain table, as for the ThresholdSpl and UclSpl
            // curves.
            return MakeSplAudiogram(curveData, m_redd.Select(p => new GainPoint(p.Item1, p.Item2)).ToList());
        }

        private BRALAZA.User CreateUser()
        {
            try
            {
                // This throws if the client settings are missing or invalid. The catch below
                // handles that instead of letting the User property fail.
                return new BRALAZA.User(
                    FittingSettings.FittingClientSettings.DateOfBirth,
                    ConvertGender(FittingSettings.FittingClientSettings.Gender),
                    ConvertExperience(FittingSettings.FittingClientSettings.HearingAidExperience),
                    ConvertLanguage(FittingSettings.FittingClientSettings.LanguageType));
            }
            catch (Exception e)
            {
                SetLastException(e);
                ErrorLogger.Log("NAL-NL3", e);
            }
            // Default user built from fixed arguments, reached only when the client-based user
            // could not be created.
            return new BRALAZA.User(false, BRALAZA.Gender.Unknown, BRALAZA.Experience.New, BRALAZA.Language.NonTonal);
        }
        #endregion // Class Methods

        #region --- IFittingModel Interface Implementation ---
        /// <summary>
        /// Binaural calls recurse once per ear. For each ear, a measured REUR is built from m_reug
        /// when present, filled to c_frequencies19 and sent as values only. Otherwise the predicted
        /// REUR is used. Each ear clears the cache, because cached results were computed with the
        /// old acoustics.
        /// </summary>
        protected override void CalcReur(Earside earside = Earside.Both)
        {
            if (earside.IsBinaural())
            {
                CalcReur(Earside.Left);
                CalcReur(Earside.Right);
            }
            else
            {
                var i = earside.Index();
                // Resetting first means a throw further down leaves the entry null. GetTarget then
                // tries again on its next call.
                m_nalReur[i] = null;

                IList<(int, double)> predictedReur;
                if (m_reug[i] != null)
                {
                    predictedReur = EnsureRequiredPoints(
                        m_reug[i].Select(p => (p.Frequency, p.Gain)).ToList(),
                        c_frequencies19);

                    if (predictedReur != null && FittingSettings != null)
                    {
                        var position = ConvertReferencePosition(FittingSettings.FittingNalSettings.ReferencePosition);
                        var orientation = ConvertReferenceOrientation(FittingSettings.FittingNalSettings.ReferenceOrientation);

                        m_nalReur[i] = new BRALAZA.MeasuredREUR(predictedReur.Select(p => p.Item2).ToArray(), position, orientation);
                    }
                }

                // Falls back to the prediction when there is no measurement, filling failed, or
                // settings are missing. The entry can still end up null when there are no
                // settings.
                m_nalReur[i] ??= CreatePredictedREUR();
                m_cache.Clear();
            }
        }

        /// <summary>
        /// Same per-ear scheme as CalcReur, but uses m_recd and the ear's hardware, coupler and
        /// earpiece. A measured RECD carries the same hardware description as a predicted one.
        /// </summary>
        protected override void CalcRecd(Earside earside = Earside.Both)
        {
            if (earside.IsBinaural())
            {
                CalcRecd(Earside.Left);
                CalcRecd(Earside.Right);
            }
            else
            {
                var i = earside.Index();
                m_nalRecd[i] = null;

                IList<(int, double)> predictedRecd;
                if (m_recd[i] != null)
                {
                    // Only the values are sent to the library. Their order must match
                    // c_frequencies19, which EnsureRequiredPoints fills to.
                    predictedRecd = EnsureRequiredPoints(
                        m_recd[i].Select(p => (p.Frequency, p.Gain)).ToList(),
                        c_frequencies19);

                    if (predictedRecd != null && FittingSettings != null)
                    {
                        var hearingAidSettings = GetHearingAidSettings(earside);

                        var coupler = ConvertCouplerType(FittingSettings.FittingOutputSettings.RecdType);
                        var aidType = ConvertAidTypeEnum(hearingAidSettings.HearingAidType);
                        var depth = ConvertDepthEnum(hearingAidSettings.FittingDepth);
                        var tube = ConvertTubingEnum(hearingAidSettings.HearingAidType.HaveTube() ? hearingAidSettings.Tubing : HiTubing.Unknown);
                        var vent = ConvertVentoutEnum(hearingAidSettings.VentSize);
                        var earpiece = ConvertEarpieceType(FittingSettings.FittingOutputSettings.RecdType);

                        m_nalRecd[i] = new BRALAZA.MeasuredRECD(predictedRecd.Select(p => p.Item2).ToArray(), coupler, tube, vent, depth, aidType, earpiece);
                    }
                }

                m_nalRecd[i] ??= CreatePredictedRECD(earside);
                m_cache.Clear();
            }
        }

        /// <summary>
        /// Public entry point. Library-based curves go to GetTarget. Predicted transforms and SPL
        /// audiograms are answered without the library. Redd returns m_redd as it is. None and
        /// Custom give null, and unknown types throw.
        /// </summary>
        public override IList<FittingPoint> CalculateTarget(Earside earside, FittingCurveType fittingCurveType, int inputLevel)
        {
            switch (fittingCurveType)
            {
                case FittingCurveType.None:
                case FittingCurveType.Custom:
                    return null;
                case FittingCurveType.Reig:
                case FittingCurveType.Reag:
                case FittingCurveType.Rear:
                case FittingCurveType.AidedSpeech:
                case FittingCurveType.AidedSpeechPeaks:
                case FittingCurveType.AidedSpeechRange:
                case FittingCurveType.Coupler2cc:
                case FittingCurveType.Sspl:
                    return GetTarget(earside, fittingCurveType, inputLevel);
                case FittingCurveType.PredictedReug:
                    return GetPredictedReug();
                case FittingCurveType.PredictedRecd:
                    return GetPredictedRecd(earside);
                case FittingCurveType.ThresholdSpl:
                    return GetACAudiogramInSpl(earside);
                case FittingCurveType.UclSpl:
                    return GetUclAudiogramInSpl(earside);
                case FittingCurveType.Redd:
                    return m_redd.Select(p => new FittingPoint(p.Item1, p.Item2)).ToList();
                default:
                    throw new ArgumentOutOfRangeException(nameof(fittingCurveType));
            }
        }

        /// <summary>
        /// Only Comfort is checked further; every other module is accepted. Comfort is rejected for
        /// children and when neither ear has usable thresholds. Otherwise the library decides with
        /// devices on both ears. Its reasons may be stored in LastException.
        /// </summary>
        public override bool ValidateModule(FittingModuleType moduleType)
        {
            var module = ConvertNL3Module(moduleType);
            if (module == BRALAZA.NL3Module.Comfort)
            {
                if (User.AgeGroup == BRALAZA.AgeGroup.Child)
                    return false;

                var leftThresholds = CreateAudiometricThresholds(Earside.Left);
                var rightThresholds = CreateAudiometricThresholds(Earside.Right);
                if (leftThresholds == null && rightThresholds == null)
                    return false;

                var audMeasures = new BRALAZA.AudiometricMeasures(leftThresholds, rightThresholds);
                var devices = CreateDevices(Earside.Both);
                return ValidateModule(module, audMeasures, devices).HasValue;
            }
            return true;
        }

        protected override void UpdateTargets(IList<FittingCurveType> changedCurves = null)
        {
            if (!CanInvokeTargetsUpdated)
                return;

            // A null list means every target in c_allTargets may have changed.
            changedCurves ??= c_allTargets;
            InvokeTargetsUpdated(changedCurves);
        }

        /// <summary>
        /// ModuleType is part of the cache key, so changing only the module leaves entries for
        /// other modules valid.
        /// </summary>
        protected override void OnSettingsChanged(string propName)
        {
            if (propName != "ModuleType")
                m_cache.Clear();

            base.OnSettingsChanged(propName);
        }

        /// <summary>
        /// A new client changes the user data, the audiogram basis and which errors are still new.
        /// All three are reset before the base class reacts.
        /// </summary>
        protected override void OnClientChanged()
        {
            m_nalUser = null;
            m_lastErrorCode = null;
            m_cache.Clear();
            base.OnClientChanged();
        }

        public override void Dispose()
        {
            // Cached library results are released before the base class disposes.
            m_cache.Clear();
            base.Dispose();
        }
        #endregion // ITargetCalculator Interface Implementation
    }
}
