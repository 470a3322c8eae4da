/*
 * Wraps a DSLmio-backed wrapper in the shared target-calculator base so that DSL, half-gain,
 * open-ear and HL90 curves, predicted RECD/REUG values and SPL-converted audiograms can be
 * requested per ear. Both ears share one wrapper instance. Every target or audiogram request
 * except the predicted values therefore first pushes that ear's air, bone and UCL audiometry, plus
 * any stored RECD/REUG, into the wrapper inside a lock on the calculator, and only then reads the
 * result. Settings assignments are forwarded to the wrapper, and property changes on the DSL
 * settings raise a settings change. The RECD and REUG setters only store their lists, which reach
 * the wrapper on the next calculation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Config.TestSettings.Rem.Fitting.Enum;
using Common.Data.Aud.Audiometry;
using Common.Fitting;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.TargetCalculator
{
    /// <summary>
    /// Target calculator for the 'DSL v6.2, v6.3, v6.4, v6.5, and v6.6' prescriptive fitting method
    /// </summary>
    internal class DslTargetCalculator : BaseTargetCalculator
    {
        /// <summary>
        /// The actual DSLmio worker behind our calculations
        /// </summary>
        private readonly DslWrapper m_dslWrapper;

        /// <summary>
        /// One RECD list per ear slot, indexed by earside.Index(). A slot stays null until SetRecd
        /// stores a list, and UpdateAudiometryData hands the slot to the wrapper as it is, null
        /// included.
        /// </summary>
        private readonly IList<GainPoint>[] m_recd = new IList<GainPoint>[2];
        /// <summary>
        /// Per-ear REUG slots, filled by SetReug and read the same way as the RECD slots.
        /// </summary>
        private readonly IList<GainPoint>[] m_reug = new IList<GainPoint>[2];

        /// <summary>
        /// Reads the product version of DSLmio.dll from the configured install path. That path is
        /// resolved separately from the directory the constructor gives the wrapper. Returns null
        /// when no configuration resolves or when reading the file fails in any way, because every
        /// exception is swallowed.
        /// </summary>
        public override string Version
        {
            get
            {
                try
                {
                    var configuration = SuiteTools.SuiteProps.Resolve<IConfiguration>();
                    if (configuration != null)
                    {
                        var dsLmioPath = Path.Combine(configuration.InstallPath, "DSLmio.dll");
                        // GetVersionInfo throws FileNotFoundException when the file is missing;
                        // the catch turns that into a null version.
                        var versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(dsLmioPath);
                        if (versionInfo != null)
                        {
                            return versionInfo.ProductVersion;
                        }
                    }
                }
                catch
                {
                    // ignored
                }

                return null;
            }
        }

        /// <summary>
        /// List of available frequencies for all transducers (19)
        /// For all transducers: 'the number' is the index in this list AND 'the number' is 1 less than the range constraint [1-19]
        /// </summary>
        private static readonly short[] c_freqs =
        {
            125,
            160,
            250,
            320,
            500,
            630,
            750,
            800,
            1000,

            1250,
            1500,
            1600,
            2000,
            2500,
            3000,
            3150,
            4000,

            5000,
            6000,
        };

        /// <summary>
        /// These are the curves UpdateTargets announces when no explicit list is passed. It holds
        /// the six DSL-specific curves and leaves out HalfGain and OpenEar, which the constructor
        /// also registers with the base.
        /// </summary>
        private static readonly FittingCurveType[] c_allTargets =
        {
            FittingCurveType.DslSoftTarget,
            FittingCurveType.DslNormalTarget,
            FittingCurveType.Dsl1,
            FittingCurveType.Dsl2,
            FittingCurveType.RECD,
            FittingCurveType.REUG
        };

        /// <summary>
        /// Constructor of class <see cref="DslTargetCalculator"/>
        /// </summary>
        public DslTargetCalculator()
            : base(new List<FittingCurveType>
            {
                FittingCurveType.DslSoftTarget,
                FittingCurveType.DslNormalTarget,
                FittingCurveType.Dsl1,
                FittingCurveType.Dsl2,
                FittingCurveType.RECD,
                FittingCurveType.REUG,
                FittingCurveType.HalfGain,
                FittingCurveType.OpenEar
            })
        {
            // The wrapper is pointed at the folder that holds this assembly, taken from the
            // assembly's file location.
            m_dslWrapper = new DslWrapper
            {
                ApplicationInstallPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
            };
        }

        /// <summary>
        /// The type of fitting formula
        /// </summary>
        public override FittingPrescriptionType FittingType => FittingPrescriptionType.Dsl;

        /// <summary>
        /// Loads one ear's inputs into the shared wrapper: the common uncorrected monaural
        /// audiogram for the current transducer, bone thresholds only when UseBone is set, and
        /// UCLs. Each is filtered to points usable for fitting and copied as frequency/level
        /// GainPoints. Missing data gives empty lists, not null, but the RECD and REUG slots are
        /// passed on even when null. Callers must hold the lock, because these inputs overwrite
        /// whatever the other ear left in the wrapper.
        /// </summary>
        private void UpdateAudiometryData(Earside earside)
        {
            var airConductionPoints = m_dataSet?.GetCommonAudiogram(earside, Transducer, ThresholdType.Uncort, AudioMode.Monaural);
            IList<GainPoint> commonAc = new List<GainPoint>();
            if (airConductionPoints != null)
            {
                foreach (var item in airConductionPoints)
                {
                    if (item.Status.CanUseForFitting())
                    {
                        commonAc.Add(new GainPoint(item.Frequency, item.Level));
                    }
                }
            }

            IList<GainPoint> commonBc = new List<GainPoint>();
            if (FittingSettings.FittingOutputSettings.UseBone)
            {
                // Takes the first dataset entry for this ear that is uncorrected and measured with
                // a bone transducer; any further bone curves are not read.
                var boneConductionAudiometryCurveData =
                    m_dataSet?.FirstOrDefault(n => n.TransducerData?.Transducer?.Type == TransducerType.Bone && n.Earside == earside && n.ThresholdType == ThresholdType.Uncort);
                if (boneConductionAudiometryCurveData != null)
                {
                    foreach (var item in boneConductionAudiometryCurveData)
                    {
                        if (item.Status.CanUseForFitting())
                        {
                            commonBc.Add(new GainPoint(item.Frequency, item.Level));
                        }
                    }
                }
            }

            // UCL data is matched by ear and threshold type only, so the first UCL entry is used
            // whatever its transducer.
            var uclAudiometry = m_dataSet?.FirstOrDefault(n => n.Earside == earside && n.ThresholdType == ThresholdType.UCL);
            IList<GainPoint> uclAc = new List<GainPoint>();
            if (uclAudiometry != null)
            {
                foreach (var item in uclAudiometry)
                {
                    if (item.Status.CanUseForFitting())
                    {
                        uclAc.Add(new GainPoint(item.Frequency, item.Level));
                    }
                }
            }

            m_dslWrapper.ACAudiogram = commonAc;
            m_dslWrapper.BCAudiogram = commonBc;
            m_dslWrapper.UCLAudiogram = uclAc;

            m_dslWrapper.RECDValues = m_recd[earside.Index()];
            m_dslWrapper.REUGValues = m_reug[earside.Index()];
        }

        /// <summary>
        /// Returns null when no audiometry dataset is loaded. Otherwise it loads the ear and maps
        /// the curve type onto a wrapper target request, passing inputLevel through for every curve
        /// except HL90.
        /// </summary>
        private IList<FittingPoint> GetTarget(Earside earside, int inputLevel, FittingCurveType fittingCurveType)
        {
            if (m_dataSet == null) { return null; }

            // The wrapper inputs are set inside the lock, so two callers for different ears cannot
            // overwrite each other's inputs before the calculation runs.
            lock (this)
            {
                UpdateAudiometryData(earside);
                switch (fittingCurveType)
                {
                    case FittingCurveType.DslSoftTarget:
                        return m_dslWrapper.GetTargetCurve(earside, FittingCurveType.DslSoftTarget, inputLevel);

                    case FittingCurveType.DslNormalTarget:
                        return m_dslWrapper.GetTargetCurve(earside, FittingCurveType.DslNormalTarget, inputLevel);

                    case FittingCurveType.Dsl1:
                    // Both DSL variants request the Dsl2 curve from the wrapper, so they produce
                    // the same target.
                    case FittingCurveType.Dsl2:
                        return m_dslWrapper.GetTargetCurve(earside, FittingCurveType.Dsl2, inputLevel);

                    case FittingCurveType.RECD:
                        return m_dslWrapper.GetTargetCurve(earside, FittingCurveType.RECD, inputLevel);

                    case FittingCurveType.REUG:
                        return m_dslWrapper.GetTargetCurve(earside, FittingCurveType.REUG, inputLevel);

                    case FittingCurveType.OpenEar:
                        return m_dslWrapper.GetTargetCurve(earside, FittingCurveType.OpenEar, inputLevel);

                    case FittingCurveType.HalfGain:
                        return m_dslWrapper.GetTargetCurve(earside, FittingCurveType.HalfGain, inputLevel);

                    case FittingCurveType.HL90:
                        // HL90 is always requested at level 90, whatever inputLevel was given.
                        return m_dslWrapper.GetTargetCurve(earside, FittingCurveType.HL90, 90);

                    // These types get no wrapper target curve here. CalculateTarget sends the
                    // predicted and audiogram types to other methods before they reach this
                    // switch.
                    case FittingCurveType.None:
                    case FittingCurveType.PredictedRecd:
                    case FittingCurveType.PredictedReug:
                    case FittingCurveType.AcAudiogram:
                    case FittingCurveType.UclAudiogram:
                        return null;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(fittingCurveType));
                }
            }
        }

        /// <summary>
        /// Reads the wrapper's predicted RECD as it stands, without loading audiometry first, so
        /// the values follow the wrapper's most recent inputs. Each point is converted to
        /// FittingPoint with an explicit cast.
        /// </summary>
        private IList<FittingPoint> PredictedRecdValues(Earside earside)
        {
            var predictedRecd = m_dslWrapper.PredictedRECDValues;
            if (predictedRecd == null) { return null; }

            var target = predictedRecd.Select(p => (FittingPoint) p);
            if (target == null) { return null; }

            return target.ToList();
        }

        /// <summary>
        /// Uses the same conversion as PredictedRecdValues, applied to the wrapper's predicted
        /// REUG.
        /// </summary>
        private IList<FittingPoint> PredictedReugValues()
        {
            var predictedReug = m_dslWrapper.PredictedREUGValues;
            if (predictedReug == null) { return null; }

            var target = predictedReug.Select(p => (FittingPoint) p);
            if (target == null) { return null; }

            return target.ToList();
        }

        /// <summary>
        /// Get DSL anlyzed ACAudiogram
        /// </summary>
        private IList<FittingPoint> ACAudiogramInSpl(Earside earside)
        {
            // The audiometry must be pushed before reading the SPL conversion, or the result
            // reflects the previously loaded ear; the lock keeps another ear's push out between.
            lock (this)
            {
                UpdateAudiometryData(earside);

                var acAudiogramInSpl = m_dslWrapper.ACAudiogramInSPL;
                if (acAudiogramInSpl == null) { return null; }

                var target = acAudiogramInSpl.Select(p => (FittingPoint) p);
                if (target == null) { return null; }

                return target.ToList();
            }
        }

        /// <summary>
        /// Get DSL analyzed UCLAudiogram
        /// </summary>
        private IList<FittingPoint> UclAudiogramInSpl(Earside earside)
        {
            // Pushes the ear's audiometry under the lock, as ACAudiogramInSpl does, and then reads
            // the wrapper's UCLs converted to SPL.
            lock (this)
            {
                UpdateAudiometryData(earside);

                var uclAudiogramInSpl = m_dslWrapper.UCLAudiogramInSPL;
                if (uclAudiogramInSpl == null) { return null; }

                var target = uclAudiogramInSpl.Select(p => (FittingPoint) p);
                if (target == null) { return null; }

                return target.ToList();
            }
        }

        protected override void UpdateHearingAidSetting()
        {
            base.UpdateHearingAidSetting();
        }

        /// <summary>
        /// Packs the date of birth derived from the fitting age into one integer: year times 10000,
        /// plus month times 100, plus day. For example, month 3 and day 7 fill the last four digits
        /// as 0307.
        /// </summary>
        private int ConvertDateOfBirth(FittingAge age)
        {
            var dateOfBirth = age.ToDateOfBirth();
            // DOB Format is YYYYMMDD
            return (dateOfBirth.Year * 10000) + (dateOfBirth.Month * 100) + dateOfBirth.Day;
        }

        /// <summary>
        /// Maps index 0 to 18 onto c_freqs, so 8 gives 1000 Hz and 18 gives 6000 Hz; -1 or 19 both
        /// fall back to 125 Hz, the same as index 0.
        /// </summary>
        private int GetFrequencyByIndex19(int idx)
        {
            if ((idx < 0) || (idx >= c_freqs.Length)) { return 125; } // an incorrect idx is interpreted as a 125 Hz

            return c_freqs[idx];
        }

        /// <summary>
        /// Upload a new REUG gain to DSLWrapper class
        /// </summary>
        public override bool SetReug(Earside earside, IList<GainPoint> reug)
        {
            // The comparison is by reference. Passing the same list instance again returns false,
            // while a new list with equal contents is stored and returns true. The stored list
            // reaches the wrapper only at the next UpdateAudiometryData.
            if (m_reug[earside.Index()] == reug) { return false; }

            m_reug[earside.Index()] = reug;
            return true;
        }

        /// <summary>
        /// Upload a new RECD gain to DSLWrapper class
        /// </summary>
        public override bool SetRecd(Earside earside, IList<GainPoint> recd)
        {
            // Uses the same reference check as SetReug. A changed RECD is only stored here and is
            // applied on the next calculation for that ear.
            if (m_recd[earside.Index()] == recd) { return false; }

            m_recd[earside.Index()] = recd;
            return true;
        }

        public override ISettings Settings
        {
            get => base.Settings;
            set
            {
                // An identical settings reference returns early, leaving the wrapper and the event
                // subscriptions untouched.
                if (Settings == value) { return; }

                // The wrapper receives null when the value is not a FittingSettings.
                m_dslWrapper.PrescriptionSetting = value as FittingSettings;

                // The handler is removed before the base assignment and added after it. When that
                // assignment changes what FittingSettings returns, the subscription moves from the
                // old DSL settings to the new ones.
                if (FittingSettings?.FittingDslSettings != null)
                {
                    FittingSettings.FittingDslSettings.PropertyChanged -= OnDslSettingsPropertyChanged;
                }

                base.Settings = value;

                if (FittingSettings?.FittingDslSettings != null)
                {
                    FittingSettings.FittingDslSettings.PropertyChanged += OnDslSettingsPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Any DSL settings property change, whatever its name, raises a general settings change.
        /// </summary>
        private void OnDslSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            OnSettingsChanged();
        }

        /// <summary>
        /// Recalculate changed targets
        /// </summary>
        protected override void UpdateTargets(IList<FittingCurveType> changedCurves = null)
        {
            // When the base disallows notification, nothing is announced and the list of changed
            // curves is dropped.
            if (!CanInvokeTargetsUpdated) { return; }

            // Null means every DSL curve changed; HalfGain and OpenEar are not part of that
            // default list.
            if (changedCurves == null) { changedCurves = c_allTargets; }

            InvokeTargetsUpdated(changedCurves);
        }

        protected override void OnClientChanged()
        {
            base.OnClientChanged();
        }

        /// <summary>
        /// Calculate
        /// </summary>
        public override IList<FittingPoint> CalculateTarget(Earside earside, FittingCurveType fittingCurveType, int inputLevel)
        {
            // DSL and RECD/REUG targets, plus OpenEar, HalfGain and HL90, go through GetTarget
            // under the lock. Predicted curves come straight from the wrapper, and the audiogram
            // types go through their SPL readers.
            switch (fittingCurveType)
            {
                case FittingCurveType.DslSoftTarget:
                case FittingCurveType.DslNormalTarget:
                case FittingCurveType.Dsl1:
                case FittingCurveType.Dsl2:
                case FittingCurveType.RECD:
                case FittingCurveType.REUG:
                    return GetTarget(earside, inputLevel, fittingCurveType);

                case FittingCurveType.PredictedRecd:
                    return PredictedRecdValues(earside);

                case FittingCurveType.PredictedReug:
                    return PredictedReugValues();

                case FittingCurveType.AcAudiogram:
                    return ACAudiogramInSpl(earside);

                case FittingCurveType.UclAudiogram:
                    return UclAudiogramInSpl(earside);

                case FittingCurveType.OpenEar:
                    return GetTarget(earside, inputLevel, FittingCurveType.OpenEar);

                case FittingCurveType.HalfGain:
                    return GetTarget(earside, inputLevel, FittingCurveType.HalfGain);

                case FittingCurveType.HL90:
                    // HL90 is requested at 90 here as well, ignoring inputLevel.
                    return GetTarget(earside, 90, FittingCurveType.HL90);

                // Unknown yields null while None yields an empty list, so a caller can tell the
                // two apart.
                case FittingCurveType.Unknown:
                    return null;

                case FittingCurveType.None:
                    return new List<FittingPoint>();

                // Any other curve type throws ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException(nameof(fittingCurveType));
            }
        }

        /// <summary>
        /// dispose the current DSLMio resources
        /// </summary>
        public override void Dispose()
        {
            // Detaching the handler stops the settings object from holding a reference to this
            // calculator and from calling it after disposal.
            if (FittingSettings?.FittingDslSettings != null)
            {
                FittingSettings.FittingDslSettings.PropertyChanged -= OnDslSettingsPropertyChanged;
            }

            base.Dispose();
        }
    }
}
