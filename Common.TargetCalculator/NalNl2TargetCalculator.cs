/*
 * Builds NAL-NL2 prescription curves for one ear by turning the client's fitting settings and
 * stored audiogram into integer codes and arrays for the NalNl2Imports calls. CalculateTarget is
 * the entry point: gain and output curves go through GetTarget; predicted RECD and REUR curves go
 * through the Calc/Get pairs; audiogram curves are converted to SPL using the REDD values.
 * GetTarget fills the threshold arrays with InitializeArrays, then, under a lock on the instance,
 * sets client, channel, compression, REUR and RECD data before the curve-specific call. It
 * corrects thresholds for the output transducer in AdjustAudiogram, then reads back 19-band
 * results. In every result array, 999 marks a band with no value; those bands are dropped from the
 * returned points.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Common.Config.TestSettings.Rem.Fitting.Enum;
using Common.Data.Aud.Audiometry;
using Common.Data.Helpers;
using Common.Interfaces;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Common.SuiteTools;
using NalNlTools;

namespace Common.TargetCalculator
{
    /// <summary>
    /// Prescription calculator for the NAL-NL2 rule; all library access goes through NalNl2Imports,
    /// and most settings reach it as small integer codes produced by the Convert methods below.
    /// </summary>
    internal class NalNl2TargetCalculator : BaseNalTargetCalculator
    {
        /// <summary>
        /// Data-source flags passed to the REUR/RECD import calls: PREDICTED_DATA asks for
        /// predicted values, while CLIENT_DATA is used when supplying or reading the client's own
        /// values.
        /// </summary>
        private const int PREDICTED_DATA = 0;
        private const int CLIENT_DATA = 1;
        private const int NAL2_COUPLER_HA1 = 0;
        private const int NAL2_COUPLER_HA2 = 1;
        private const int NAL2_TARGET_TYPE_REIR = 0;
        private const int NAL2_TARGET_TYPE_REAR = 1;
        private const int NAL2_EARPIECE_TIP = 0;
        private const int NAL2_EARPIECE_MOLD = 1;
        /// <summary>
        /// Sentinel for "no value" in both directions: InitializeArrays pre-fills threshold arrays
        /// with it, and every loop over library results skips bands holding it.
        /// </summary>
        private const double MISSING_VALUE = 999d;
        /// <summary>
        /// Bounds applied in AdjustAudiogram after transducer correction, so a corrected threshold
        /// stays within -10 to 130.
        /// </summary>
        private const double THRESHOLD_LOWER_LIMIT = -10d;
        private const double THRESHOLD_UPPER_LIMIT = 130d;
        /// <summary>
        /// Curve types reported as changed when UpdateTargets is called without an explicit list.
        /// </summary>
        private static readonly FittingCurveType[] c_allTargets = new[]
        {
            FittingCurveType.PredictedReug,
            FittingCurveType.PredictedRecd,
            FittingCurveType.Reig,
            FittingCurveType.Reag,
            FittingCurveType.Reag2Ao,
            FittingCurveType.Reag55A2,
            FittingCurveType.Reag3A2,
            FittingCurveType.SpeechOGramMappingLine,
            FittingCurveType.SpeechOGramMappingArea,
            FittingCurveType.SpeechOGramMappingMaxMin,
            FittingCurveType.Tcc2ccGain,
            FittingCurveType.Mpo2ccAcoustic,
            FittingCurveType.AcAudiogram,
            FittingCurveType.UclAudiogram,
        };

        /// <summary>
        /// Hands the base class the curve types this calculator serves; CalculateTarget handles
        /// each of them.
        /// </summary>
        public NalNl2TargetCalculator()
            : base(new List<FittingCurveType>
            {
                FittingCurveType.Reig,
                FittingCurveType.Reag,
                FittingCurveType.SpeechOGramMappingLine,
                FittingCurveType.SpeechOGramMappingArea,
                FittingCurveType.Reag2Ao,
                FittingCurveType.Reag55A2,
                FittingCurveType.PredictedRecd,
                FittingCurveType.PredictedReug,
                FittingCurveType.AcAudiogram,
                FittingCurveType.UclAudiogram,
                FittingCurveType.Tcc2ccGain,
                FittingCurveType.Mpo2ccAcoustic,
                FittingCurveType.SpeechOGramMappingMaxMin
            })
        {
        }

        /// <summary>
        ///     Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public override string Version
        {
            // Reports the ProductVersion of NAL-NL2.dll in the configured install folder, or null
            // if no configuration resolves or any step throws.
            get
            {
                try
                {
                    var config = SuiteProps.Resolve<IConfiguration>();
                    if (config != null)
                        return
                            FileVersionInfo.GetVersionInfo(Path.Combine(config.InstallPath, "NAL-NL2.dll"))
                                ?.ProductVersion;
                }
                catch
                {
                    // Swallow all exceptions.
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the fitting prescription type.
        /// </summary>
        /// <value>The fitting prescription type.</value>
        public override FittingPrescriptionType FittingType => FittingPrescriptionType.NalNl2;

        /// <summary>
        /// Calculates the prediction recd.
        /// </summary>
        /// <param name="earside">The earside.</param>
        /// <returns>System.Double[].</returns>
        protected override double[] CalcPredictedRecd(Earside earside)
        {
            // Without fitting settings there is no date of birth or hearing-aid data, so no
            // prediction is attempted.
            if (FittingSettings == null)
                return null;

            var hearingAidSettings = GetHearingAidSettings(earside);

            // The date is passed as a yyyymmdd integer; see ConvertDateOfBirth.
            var dob = ConvertDateOfBirth(FittingSettings.FittingClientSettings.DateOfBirth);
            var type = ConvertAidTypeEnum(hearingAidSettings.HearingAidType);
            var depth = ConvertDepthEnum(hearingAidSettings.FittingDepth);
            // For aid types with no tube, the stored tubing is ignored and None (code 5) is sent,
            // so a leftover tubing setting cannot change the prediction.
            var tubing = ConvertTubingEnum(hearingAidSettings.HearingAidType.HaveTube()
                                ? hearingAidSettings.Tubing
                                : HiTubing.None);
            var ventout = ConvertVentoutEnum(hearingAidSettings.VentSize);
            var couplerType = ConvertCouplerType(FittingSettings.FittingOutputSettings.RecdType);

            // The call writes its 19-band result into this array, which is returned as is,
            // including any 999 entries.
            var predictedRecd19 = new double[19];
            NalNl2Imports.GetRECDh_indiv_NL2(predictedRecd19, PREDICTED_DATA, dob, type, tubing, ventout, couplerType,
                depth);
            return predictedRecd19;
        }

        /// <summary>
        /// Gets the predicted recd.
        /// </summary>
        /// <param name="earside">The earside.</param>
        /// <returns>The fitting points.</returns>
        private IList<FittingPoint> GetPredictedRecd(Earside earside)
        {
            // Wraps CalcPredictedRecd as fitting points; unlike the raw array, bands at 999 are
            // dropped and an all-missing result becomes null.
            var recd19 = CalcPredictedRecd(earside);
            if (recd19 == null)
                return null;

            var points = new List<FittingPoint>();
            for (var i = 0; i < recd19.Length; i++)
            {
                if (recd19[i] == MISSING_VALUE)
                    continue;

                points.Add(new FittingPoint(IndexToFrequency19(i), recd19[i]));
            }

            // Callers get null rather than an empty list when no band has a value.
            return points.Count == 0 ? null : points;
        }

        /// <summary>
        /// Calculates the predicted reur.
        /// </summary>
        /// <returns>System.Double[].</returns>
        protected override double[] CalcPredictedReur()
        {
            // Predicted REUR depends only on age and the reference orientation/position settings,
            // not on ear side.
            if (FittingSettings == null)
                return null;

            var dateOfBirth = ConvertDateOfBirth(FittingSettings.FittingClientSettings.DateOfBirth);
            var referenceOrientation = ConvertReferenceOrientation(FittingSettings.FittingNalSettings.ReferenceOrientation);
            var referencePosition = ConvertReferencePosition(FittingSettings.FittingNalSettings.ReferencePosition);

            var predictedReur19 = new double[19];
            NalNl2Imports.GetREURindiv(predictedReur19, PREDICTED_DATA, dateOfBirth, referenceOrientation,
                referencePosition);
            return predictedReur19;
        }

        /// <summary>
        /// Gets the predicted reur.
        /// </summary>
        /// <returns>The fitting points.</returns>
        private IList<FittingPoint> GetPredictedReur()
        {
            // Same shape as GetPredictedRecd: 999 bands are skipped, and an empty result is turned
            // into null.
            var predictedReur19 = CalcPredictedReur();
            if (predictedReur19 == null)
                return null;

            var points = new List<FittingPoint>();
            for (var i = 0; i < predictedReur19.Length; i++)
            {
                if (predictedReur19[i] == MISSING_VALUE)
                    continue;

                points.Add(new FittingPoint(IndexToFrequency19(i), predictedReur19[i]));
            }

            return points.Count == 0 ? null : points;
        }

        /// <summary>
        /// Sets the client.
        /// </summary>
        private void SetClient()
        {
            // Supplies the client data that the later target calls do not take as arguments;
            // GetTarget runs this inside its lock, before any calculation. ConvertToLanguage
            // throws for languages other than English and Chinese, which aborts the whole target
            // calculation.
            NalNl2Imports.SetAdultChild(2,
                ConvertDateOfBirth(FittingSettings.FittingClientSettings.DateOfBirth));
            NalNl2Imports.SetExperience(ConvertHearingAidExperience(FittingSettings.FittingClientSettings
                .HearingAidExperience));
            NalNl2Imports.SetTonalLanguage(ConvertToLanguage(FittingSettings.FittingClientSettings.LanguageType));
            NalNl2Imports.SetGender(ConvertGender(FittingSettings.FittingClientSettings.Gender));
        }

        /// <summary>
        /// Gets the target.
        /// </summary>
        /// <param name="earside">The earside.</param>
        /// <param name="inputLevel">The input level.</param>
        /// <param name="fittingCurveType">Type of the fitting curve.</param>
        /// <returns>The fitting points.</returns>
        private IList<FittingPoint> GetTarget(Earside earside, int inputLevel, FittingCurveType fittingCurveType)
        {
            // Main gain/output calculation: gathers thresholds, configures the library, calls the
            // routine matching fittingCurveType, and converts the 19-band result into points. It
            // returns null when no data set or usable audiogram exists.
            if (DataSet == null)
                return null;

            var points = new List<FittingPoint>();
            var hearingAidSettings = GetHearingAidSettings(earside);

            // Only the speech-o-gram and Reag55A2 paths allocate the max/min arrays; their staying
            // null later tells the point loop not to set Max/Min.
            var gain19 = new double[19];
            double[] gain19Max = null;
            double[] gain19Min = null;
            var thresholds9 = new double[9];
            var boneThresholds9 = new double[9];
            var xoverAd9 = new double[9];
            var compressionThresholds19 = new double[19];
            var recdt19 = new double[19];
            var extraGain = new int[19];

            var age = ConvertDateOfBirth(FittingSettings.FittingClientSettings.DateOfBirth);
            var limit = ConvertLimit(FittingSettings.FittingNalSettings.Limiting);
            var referenceOrientation = ConvertReferenceOrientation(FittingSettings.FittingNalSettings.ReferenceOrientation);
            var referencePosition = ConvertReferencePosition(FittingSettings.FittingNalSettings.ReferencePosition);
            var hearingAidNumber = ConvertHearingAidNumber(hearingAidSettings.IsBinaural == true);
            var type = ConvertAidTypeEnum(hearingAidSettings.HearingAidType);
            var tubing = ConvertTubingEnum(hearingAidSettings.Tubing);
            var ventout = ConvertVentoutEnum(hearingAidSettings.VentSize);
            var earpiece = ConvertRecdEarpiece(FittingSettings.FittingOutputSettings.RecdType);
            var couplerType = ConvertCouplerType(FittingSettings.FittingOutputSettings.RecdType);
            var depth = ConvertDepthEnum(hearingAidSettings.FittingDepth);
            // Offset added to every returned value. It stays 0 except for Reag2Ao, where the input
            // level is added, and Reag55A2, where 10 is added.
            var gainAdjust = 0.0;

            // Every one of the 19 flags is set to 1 before being passed to
            // CompressionThreshold_NL2.
            for (var in19 = 0; in19 < extraGain.Length; in19++)
            {
                extraGain[in19] = 1;
            }

            // The threshold arrays must be filled before the lock, because AdjustAudiogram and the
            // gain calls read them.
            if (!InitializeArrays(earside, thresholds9, boneThresholds9, xoverAd9))
            {
                return null;
            }

            // The Set calls below supply client, channel, compression, REUR and RECD data that the
            // calculation calls take no arguments for. Holding the lock keeps another call on this
            // instance from changing those settings between setup and calculation.
            lock (this)
            {
                SetClient();

                // At least 18 channels are requested even if the aid reports fewer. For example,
                // 12 channels gives 18, and 20 gives 20. The resulting crossover count is passed
                // both to setBWC and to each gain routine as count.
                var xoverFrequencies =
                    CalcXOverFrequencies(earside, Math.Max(18, hearingAidSettings.ActualNumberOfChannels), true)
                        .ToArray();

                var count = xoverFrequencies.Length;
                NalNl2Imports.setBWC(count, xoverFrequencies);

                // Every band starts at the wideband compression threshold; the import call then
                // receives this array together with the target type derived from the curve.
                for (var i = 0; i < compressionThresholds19.Length; i++)
                {
                    compressionThresholds19[i] = FittingSettings.FittingNalSettings.WidebandSignalCompressionThreshold;
                }

                NalNl2Imports.CompressionThreshold_NL2(compressionThresholds19, 0,
                    (int)ConvertToTargetType(fittingCurveType), FittingSettings.FittingNalSettings.WidebandSignalCompressionThreshold,
                    type, referenceOrientation, referencePosition, extraGain);

                NalNl2Imports.SetCompSpeed(ConvertCompressionSpeed(hearingAidSettings.CompressionSpeed));

                // The stored per-ear RECD/REUR curves are indexed by earside.Index(). If either
                // side is missing, both sides are recalculated together before one is handed to
                // the library.
                if (m_internalRecd[0] == null || m_internalRecd[1] == null)
                    CalcRecd(Earside.Binaural);

                if (m_internalReur[0] == null || m_internalReur[1] == null)
                    CalcReur(Earside.Binaural);

                // The client's REUR for this ear is supplied as CLIENT_DATA, so the REUR read back
                // in AdjustAudiogram's free-field branch reflects it.
                NalNl2Imports.SetREURindiv(m_internalReur[earside.Index()], CLIENT_DATA, age,
                    referenceOrientation, referencePosition);
                NalNl2Imports.SetRECDh_indiv_NL2(m_internalRecd[earside.Index()]);
                // The transducer RECD is first read out as a prediction, then set back as the
                // individual value. This keeps the library's RECD data consistent with the current
                // aid, tubing, vent, earpiece and depth.
                NalNl2Imports.GetRECDt_indiv_NL2(recdt19, 0, age, type, tubing, ventout, earpiece,
                    couplerType, depth);
                NalNl2Imports.SetRECDt_indiv_NL2(recdt19);
                // REDD is set with no individual data, so REDD read later (GetRedd9/GetRedd19 and
                // AdjustAudiogram) comes from the library's own values.
                NalNl2Imports.SetREDDindiv(null, 0);

                // Thresholds are corrected for the test transducer only after all acoustic data
                // above is in place, because the correction reads RECD, REDD and REUR back from
                // the library.
                AdjustAudiogram(earside, thresholds9, xoverAd9);

                switch (fittingCurveType)
                {
                    case FittingCurveType.Reig:
                        NalNl2Imports.RealEarInsertionGain_NL2(gain19, thresholds9, boneThresholds9, inputLevel, limit, count,
                            referenceOrientation, referencePosition, xoverAd9, hearingAidNumber);
                        break;

                    case FittingCurveType.Reag:
                        NalNl2Imports.RealEarAidedGain_NL2(gain19, thresholds9, boneThresholds9, inputLevel, limit, count,
                            referenceOrientation, referencePosition, xoverAd9, hearingAidNumber);
                        break;

                    // Same call as Reag. Adding the input level converts gain into aided output:
                    // for example, a gain of 20 dB at input 65 becomes a point at 85.
                    case FittingCurveType.Reag2Ao:
                        NalNl2Imports.RealEarAidedGain_NL2(gain19, thresholds9, boneThresholds9, inputLevel, limit, count,
                            referenceOrientation, referencePosition, xoverAd9, hearingAidNumber);
                        gainAdjust = inputLevel;
                        break;

                    // One speech-o-gram call serves three curves: gain19 holds the line,
                    // gain19Max/gain19Min the area bounds, and the fourth output is discarded.
                    case FittingCurveType.SpeechOGramMappingLine:
                    case FittingCurveType.SpeechOGramMappingArea:
                    case FittingCurveType.Reag55A2:
                        gain19Max = new double[19];
                        gain19Min = new double[19];
                        var dummyArray19 = new double[19];
                        NalNl2Imports.Speech_o_Gram_NL2(gain19, gain19Max, gain19Min, dummyArray19, thresholds9, boneThresholds9,
                            inputLevel, limit, count,
                            referenceOrientation, referencePosition, xoverAd9, hearingAidNumber);
                        if (fittingCurveType == FittingCurveType.Reag55A2)
                            gainAdjust = 10;
                        break;

                    case FittingCurveType.Tcc2ccGain:
                        // The 2cc coupler gain also needs aid type, tubing and vent, plus the
                        // male/other code from ConvertNALTargetType.
                        NalNl2Imports.TccCouplerGain_NL2(gain19, thresholds9, boneThresholds9, inputLevel, limit, count,
                            referenceOrientation, referencePosition, ConvertNALTargetType(), type, xoverAd9,
                            hearingAidNumber, tubing, ventout, 0, new int[19]);
                        break;

                    case FittingCurveType.Mpo2ccAcoustic:
                        NalNl2Imports.getMPO_NL2(gain19, 1, thresholds9, boneThresholds9, count, limit);
                        break;
                }
            }

            // Bands where the main result is 999 are skipped. For example, if gain19[3] is 999, no
            // point exists for that frequency, even when Max/Min would have values.
            for (var i = 0; i < gain19.Length; i++)
            {
                if (gain19[i] == MISSING_VALUE)
                    continue;

                var point = new FittingPoint(IndexToFrequency19(i), gain19[i] + gainAdjust);

                // Max/Min are set only when both bounds exist for this band; otherwise the point
                // carries just its main value.
                if (gain19Max != null && gain19Min != null &&
                    gain19Max[i] != MISSING_VALUE &&
                    gain19Min[i] != MISSING_VALUE)
                {
                    point.Max = gain19Max[i] + gainAdjust;
                    point.Min = gain19Min[i] + gainAdjust;
                }

                points.Add(point);
            }

            return points;
        }

        /// <summary>
        /// Converts to language.
        /// </summary>
        /// <param name="languageType">Type of the language.</param>
        /// <returns>System.Int32.</returns>
        /// <exception cref="System.ArgumentException"></exception>
        private int ConvertToLanguage(FittingLanguage languageType)
        {
            // Only English (0) and Chinese (1) map to codes; any other value throws
            // ArgumentException.
            switch (languageType)
            {
                case FittingLanguage.English:
                    return 0;
                case FittingLanguage.Chinese:
                    return 1;
                default:
                    throw new ArgumentException("Cannot be undefined: " + languageType);
            }
        }

        /// <summary>
        /// Returns the library's REDD at the 9 audiogram frequencies, with no filtering of missing
        /// values.
        /// </summary>
        private IList<GainPoint> GetRedd9()
        {
            var reddPoints = new List<GainPoint>();
            var redd = new double[9];
            NalNl2Imports.GetREDDindiv9(redd, 0);
            for (var i = 0; i < redd.Length; i++)
            {
                reddPoints.Add(new GainPoint(IndexToFrequency9(i), redd[i]));
            }

            return reddPoints;
        }

        /// <summary>
        /// Returns REDD at all 19 bands, unfiltered. It is used for SPL audiogram conversion and
        /// returned directly as the SpeechOGramMappingMaxMin curve.
        /// </summary>
        private IList<GainPoint> GetRedd19()
        {
            var reddPoints = new List<GainPoint>();
            var redd = new double[19];
            NalNl2Imports.GetREDDindiv(redd, 0);
            for (var i = 0; i < redd.Length; i++)
            {
                reddPoints.Add(new GainPoint(IndexToFrequency19(i), redd[i]));
            }

            return reddPoints;
        }

        /// <summary>
        /// Shifts thresholds9 and xoverAd9 in place so they reflect the client's own ear acoustics
        /// for the transducer used in testing. Bands at 999 are left untouched, and each corrected
        /// value is clamped to the threshold limits.
        /// </summary>
        private void AdjustAudiogram(Earside earside, double[] thresholds9, double[] xoverAd9)
        {
            var age = ConvertDateOfBirth(FittingSettings.FittingClientSettings.DateOfBirth);
            switch (FittingSettings.FittingOutputSettings.FittingTransducer)
            {
                case FittingTransducer.Phone1:
                case FittingTransducer.Phone2:
                    // Headphone path. adj adds the REDD and the difference between this client's
                    // predicted RECD and a default-ear prediction.
                    var recdPatientData = new double[9];
                    var recdDataBaseEarDefault = new double[9];
                    var reddPatientData = new double[9];
                    var adj = new double[9];
                    var hearingAidSettings = GetHearingAidSettings(earside);
                    var hearingAidType = ConvertAidTypeEnum(hearingAidSettings.HearingAidType);
                    var hearingAidTubing = ConvertTubingEnum(hearingAidSettings.Tubing);
                    var ventout = ConvertVentoutEnum(hearingAidSettings.VentSize);
                    var fittingDepth = ConvertDepthEnum(hearingAidSettings.FittingDepth);
                    var recdType = ConvertRecdEarpiece(FittingSettings.FittingOutputSettings.RecdType);
                    var couplerType = ConvertCouplerType(FittingSettings.FittingOutputSettings.RecdType);
                    NalNl2Imports.GetRECDt_indiv9_NL2(recdPatientData, PREDICTED_DATA, age, hearingAidType, hearingAidTubing, ventout, recdType, couplerType, fittingDepth);
                    // Same prediction as above, but with a fixed date value and fixed tubing and
                    // vent codes in place of the client's. It serves as the baseline RECD that the
                    // client's RECD is compared against.
                    NalNl2Imports.GetRECDt_indiv9_NL2(recdDataBaseEarDefault, PREDICTED_DATA, 99990101, hearingAidType, 2, 1, recdType, couplerType, fittingDepth);
                    NalNl2Imports.GetREDDindiv9(reddPatientData, 0);
                    for (var f = 0; f < thresholds9.Length; f++)
                        adj[f] = reddPatientData[f] + recdPatientData[f] - recdDataBaseEarDefault[f];

                    // Because adj already contains the REDD, subtracting it again leaves threshold
                    // + client RECD − baseline RECD. For example, threshold 70, RECD 12, baseline
                    // 10, REDD 8: 70 + (8 + 12 − 10) − 8 = 72.
                    for (var i = 0; i < thresholds9.Length; i++)
                    {
                        if (thresholds9[i] != MISSING_VALUE)
                            thresholds9[i] = Math.Max(THRESHOLD_LOWER_LIMIT,
                                                Math.Min(THRESHOLD_UPPER_LIMIT,
                                                    thresholds9[i] + adj[i] - reddPatientData[i]));

                        if (xoverAd9[i] != MISSING_VALUE)
                            xoverAd9[i] = Math.Max(THRESHOLD_LOWER_LIMIT,
                                                Math.Min(THRESHOLD_UPPER_LIMIT,
                                                    xoverAd9[i] + adj[i] - reddPatientData[i]));
                    }
                    break;
                case FittingTransducer.Ff1:
                case FittingTransducer.Ff2:
                case FittingTransducer.Ff3:
                    // Free-field path: thresholds move by the client's REUR (as set in GetTarget)
                    // minus a predicted REUR for a fixed date value. For example, 50 + 14 − 11 =
                    // 53.
                    var actualReurPatientData = new double[9];
                    var predictedReurCommonData = new double[9];
                    var referencePosition = ConvertReferencePosition(FittingSettings.FittingNalSettings.ReferencePosition);
                    var referenceOrientation = ConvertReferenceOrientation(FittingSettings.FittingNalSettings.ReferenceOrientation);
                    NalNl2Imports.GetREURindiv9(predictedReurCommonData, PREDICTED_DATA, 19700101, referenceOrientation, referencePosition);
                    NalNl2Imports.GetREURindiv9(actualReurPatientData, CLIENT_DATA, age, referenceOrientation, referencePosition);

                    for (var i = 0; i < thresholds9.Length; i++)
                    {
                        if (thresholds9[i] != MISSING_VALUE)
                            thresholds9[i] = Math.Max(THRESHOLD_LOWER_LIMIT,
                                Math.Min(THRESHOLD_UPPER_LIMIT,
                                    thresholds9[i] + actualReurPatientData[i] - predictedReurCommonData[i]));

                        if (xoverAd9[i] != MISSING_VALUE)

                            xoverAd9[i] = Math.Max(THRESHOLD_LOWER_LIMIT,
                                Math.Min(THRESHOLD_UPPER_LIMIT,
                                    xoverAd9[i] + actualReurPatientData[i] - predictedReurCommonData[i]));
                    }
                    break;
                // For these transducers the thresholds are passed on uncorrected. Any transducer
                // not listed throws.
                case FittingTransducer.BOTH:
                case FittingTransducer.ER37R:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Reduces a curve type to the three target types used for the compression-threshold call.
        /// Curves that GetTarget is not used for fall to the throw.
        /// </summary>
        private NalNl2Imports.TARGET_TYPE ConvertToTargetType(FittingCurveType fittingCurveType)
        {
            switch (fittingCurveType)
            {
                case FittingCurveType.Reig:
                    return NalNl2Imports.TARGET_TYPE.REIG;

                case FittingCurveType.Reag:
                case FittingCurveType.Reag2Ao:
                case FittingCurveType.SpeechOGramMappingLine:
                case FittingCurveType.SpeechOGramMappingArea:
                case FittingCurveType.Reag55A2:
                    return NalNl2Imports.TARGET_TYPE.REAG;

                case FittingCurveType.Tcc2ccGain:
                case FittingCurveType.Mpo2ccAcoustic:
                    return NalNl2Imports.TARGET_TYPE.TWOCCGAIN;

                default:
                    throw new ArgumentOutOfRangeException("fittingCurveType");
            }
        }

        /// <summary>
        /// Both reference mappings throw for any value other than their two named ones, so an unset
        /// setting stops the calculation rather than defaulting.
        /// </summary>
        private int ConvertReferencePosition(NalReferencePosition referencePosition)
        {
            switch (referencePosition)
            {
                case NalReferencePosition.NoseToHeadDistance:
                    return 1;
                case NalReferencePosition.AreaUnderHeadphone:
                    return 0;
                default:
                    throw new ArgumentOutOfRangeException("referencePosition");
            }
        }

        private int ConvertReferenceOrientation(NalReferenceOrientation referenceOrientation)
        {
            switch (referenceOrientation)
            {
                case NalReferenceOrientation.HeadFree:
                    return 0;
                case NalReferenceOrientation.HeadFixed:
                    return 1;
                default:
                    throw new ArgumentOutOfRangeException("referenceOrientation");
            }
        }

        /// <summary>
        /// Packs a date as a yyyymmdd integer, for example 15 March 1984 → 1984·10000 + 3·100 + 15
        /// = 19840315. The time of day is ignored.
        /// </summary>
        private int ConvertDateOfBirth(DateTime dateOfBirth)
        {
            return dateOfBirth.Year * 10000 + dateOfBirth.Month * 100 + dateOfBirth.Day;
        }

        /// <summary>
        /// The coupler depends only on the HA1/HA2 part of the RECD type; any other value falls
        /// back to HA2.
        /// </summary>
        private int ConvertCouplerType(RecdType type)
        {
            switch (type)
            {
                case RecdType.CouplerHa1:
                case RecdType.TransducerHa1:
                    return NAL2_COUPLER_HA1;
                case RecdType.CouplerHa2:
                case RecdType.TransducerHa2:
                    return NAL2_COUPLER_HA2;
            }

            return NAL2_COUPLER_HA2;
        }

        /// <summary>
        /// Coupler RECD types map to the tip code and transducer types to the mold code; anything
        /// else falls back to tip.
        /// </summary>
        private static int ConvertRecdEarpiece(RecdType type)
        {
            switch (type)
            {
                case RecdType.CouplerHa1:
                case RecdType.CouplerHa2:
                    return NAL2_EARPIECE_TIP;

                case RecdType.TransducerHa1:
                case RecdType.TransducerHa2:
                    return NAL2_EARPIECE_MOLD;
            }

            return NAL2_EARPIECE_TIP;
        }

        /// <summary>
        /// CIC, ITC, BTND, Unknown and any unlisted type all send code 0, so the library cannot
        /// distinguish them.
        /// </summary>
        private int ConvertAidTypeEnum(HiType type)
        {
            switch (type)
            {
                case HiType.CIC:
                    return 0;
                case HiType.ITC:
                case HiType.BTND:
                    return 0;
                case HiType.ITE:
                    return 1;
                case HiType.BTE:
                    return 2;
                case HiType.RIC:
                    return 3;
                case HiType.Unknown:
                    return 0;
                default:
                    return 0;
            }
        }

        private int ConvertDepthEnum(HiDepth depth)
        {
            switch (depth)
            {
                case HiDepth.CanalHa1:
                    return 0;
                case HiDepth.CanalHa2:
                    return 1;
                case HiDepth.FlushHa2:
                    return 2;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The codes do not follow the enum order, so each mapping must be kept as written.
        /// Unlisted values send 0, the same code as Norm_T_HA.
        /// </summary>
        private int ConvertTubingEnum(HiTubing tubing)
        {
            switch (tubing)
            {
                case HiTubing.Norm_T_HA:
                    return 0;
                case HiTubing.Thin_T_HA:
                    return 1;
                case HiTubing.NarrowBore_T_HA_1_5:
                    return 6;
                case HiTubing.NarrowBore_T_HA:
                    return 7;
                case HiTubing.NormAcrossActualNumberOfChannels_T_HA:
                    return 2;
                case HiTubing.NormHal7200_T_HA:
                    return 8;
                case HiTubing.NormHal7206_T_HA:
                    return 9;
                case HiTubing.Slim_T_HA:
                    return 3;
                case HiTubing.UltraSlim:
                    return 4;
                case HiTubing.None:
                    return 5;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Ventout1–6 map to 0–5 and OPEN to 6; anything else sends 0, the same as Ventout1.
        /// </summary>
        private int ConvertVentoutEnum(HiVentTypes ventout)
        {
            switch (ventout)
            {
                case HiVentTypes.Ventout1:
                    return 0;
                case HiVentTypes.Ventout2:
                    return 1;
                case HiVentTypes.Ventout3:
                    return 2;
                case HiVentTypes.Ventout4:
                    return 3;
                case HiVentTypes.Ventout5:
                    return 4;
                case HiVentTypes.Ventout6:
                    return 5;
                case HiVentTypes.OPEN:
                    return 6;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Only Male gives 0; every other coupler target type, including unset, gives 1.
        /// </summary>
        private int ConvertNALTargetType()
        {
            var targetType = FittingSettings.FittingNalSettings.CouplerTargetType;
            return targetType == NalCouplerTargetType.Male ? 0 : 1;
        }

        /// <summary>
        /// Off, On and Nl3 map to 0, 1 and 2; unlisted values send 0, so they behave as Off.
        /// </summary>
        private int ConvertLimit(NalLimiting limit)
        {
            switch (limit)
            {
                case NalLimiting.Off:
                    return 0;
                case NalLimiting.On:
                    return 1;
                case NalLimiting.Nl3:
                    return 2;
                default:
                    return 0;
            }
        }

        private int ConvertHearingAidNumber(bool isBinaural)
        {
            return isBinaural ? 1 : 0;
        }

        /// <summary>
        /// Male is 1, Female 2; unknown or unlisted values send 0.
        /// </summary>
        private int ConvertGender(Gender gender)
        {
            switch (gender)
            {
                case Gender.Male:
                    return 1;
                case Gender.Female:
                    return 2;
                case Gender.Unknown:
                    return 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Ages from 15 to 18 and "15 years older" give 0; every other age, including unlisted
        /// ones, gives 1.
        /// </summary>
        private int ConvertClientAgeToType(FittingAge age)
        {
            switch (age)
            {
                case FittingAge.A15Years:
                case FittingAge.A15YearsOlder:
                case FittingAge.A16Years:
                case FittingAge.A17Years:
                case FittingAge.A18Years:

                    return 0;
                case FittingAge.A1Years:
                case FittingAge.A2Years:
                case FittingAge.A3Years:
                case FittingAge.A6Months:
                    return 1;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Only Experienced sends 1; any other value counts as no experience.
        /// </summary>
        private int ConvertHearingAidExperience(HearingAidExperience hearingAidExperience)
        {
            switch (hearingAidExperience)
            {
                case HearingAidExperience.NoExperience:
                    return 0;
                case HearingAidExperience.Experienced:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Unlisted speeds send 0, the same as Fast.
        /// </summary>
        private int ConvertCompressionSpeed(HiCompressionSpeed compressionSpeed)
        {
            switch (compressionSpeed)
            {
                case HiCompressionSpeed.Fast:
                    return 0;
                case HiCompressionSpeed.Medium:
                    return 1;
                case HiCompressionSpeed.Slow:
                    return 2;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Fills the 9-band air, bone and crossover threshold arrays for one ear from the current
        /// data set. It returns false when no data set or usable air audiogram is available. Bands
        /// without usable data keep the 999 sentinel set by the first loop.
        /// </summary>
        private bool InitializeArrays(Earside earside, double[] thresholds9, double[] boneThresholds9, double[] xoverAd9)
        {
            for (var i = 0; i < thresholds9.Length; i++)
            {
                thresholds9[i] = boneThresholds9[i] = xoverAd9[i] = MISSING_VALUE;
            }

            var dataSet = m_dataSet;

            if (dataSet == null)
                return false;

            // The air audiogram must pass EnsureRequiredThresholds for c_RequiredFrequencies; a
            // null result means no target can be computed.
            var audiogramData = EnsureRequiredThresholds(dataSet.GetCommonAudiogram(earside, Transducer, ThresholdType.Threshold, AudioMode.Conventional),
                c_RequiredFrequencies, true);

            if (audiogramData == null)
            {
                return false;
            }

            if (audiogramData != null)
            {
                foreach (var data in audiogramData)
                {
                    // Points whose status is not usable for fitting are skipped, and frequencies
                    // outside the 9-point grid give index -1 and are also skipped.
                    if (!data.Status.CanUseForFitting())
                        continue;

                    var index = FrequencyToIndex9(data.Frequency);
                    if (index == -1)
                        continue;

                    thresholds9[index] = data.Level;
                }
            }

            if (xoverAd9 != null)
            {
                // The opposite ear's thresholds are looked up with the same transducer as this
                // ear's audiogram and become the crossover array. If none pass the check, the
                // crossover array stays all 999.
                var xoverAudiogramData = EnsureRequiredThresholds(dataSet.GetCommonAudiogram(earside.Opposite(), audiogramData.TransducerData?.Transducer, ThresholdType.Threshold, AudioMode.Conventional),
                    c_RequiredFrequencies, true);

                if (xoverAudiogramData != null)
                {
                    foreach (var data in xoverAudiogramData)
                    {
                        if (!data.Status.CanUseForFitting())
                            continue;

                        var index = FrequencyToIndex9(data.Frequency);
                        if (index == -1)
                            continue;

                        xoverAd9[index] = data.Level;
                    }
                }
            }


            // Bone thresholds are used only when this ear has usable bone values at both 500 Hz
            // and 2000 Hz. Otherwise boneThresholds9 stays all 999, even if other bone frequencies
            // exist.
            if (FittingSettings.FittingOutputSettings.UseBone)
            {
                var bcHaDataSet =
                    dataSet.FirstOrDefault(n =>
                        n.TransducerData?.Transducer?.Type == TransducerType.Bone && n.Earside == earside &&
                        n.ThresholdType.IsThreshold());

                var levels = bcHaDataSet?.Where(p => p.Status.CanUseForFitting());
                var thresholdConventional500 = levels?.Any(n => n.Frequency == 500);
                var thresholdConventional2k = levels?.Any(n => n.Frequency == 2000);

                if (thresholdConventional500 == true && thresholdConventional2k == true)
                {
                    foreach (var lev in levels)
                    {
                        if (!lev.Status.CanUseForFitting())
                            continue;

                        var index = FrequencyToIndex9(lev.Frequency);
                        if (index == -1)
                            continue;

                        boneThresholds9[index] = lev.Level;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Converts an audiogram curve to SPL using the 19-band REDD as the correction.
        /// </summary>
        private IList<FittingPoint> MakeSplAudiogram(AudiometryCurveData curveData)
        {
            return MakeSplAudiogram(curveData, GetRedd19());
        }

        /// <summary>
        /// Returns the conventional air-conduction audiogram for this ear in SPL. With no data set,
        /// null is passed on to the conversion.
        /// </summary>
        private IList<FittingPoint> ACAudiogramInSpl(Earside earside)
        {
            return MakeSplAudiogram(m_dataSet?.GetCommonAudiogram(earside, Transducer, ThresholdType.Threshold, AudioMode.Conventional));
        }

        /// <summary>
        /// Takes the first UCL curve found for this ear.
        /// </summary>
        private IList<FittingPoint> UclAudiogramInSpl(Earside earside)
        {
            return MakeSplAudiogram(m_dataSet?.FirstOrDefault(n => n.Earside == earside && n.ThresholdType == ThresholdType.UCL));
        }

        /// <summary>
        /// Calculates the target.
        /// </summary>
        /// <param name="earside">The earside.</param>
        /// <param name="fittingCurveType">Type of the fitting curve.</param>
        /// <param name="inputLevel">The input level.</param>
        /// <returns>The fitting points.</returns>
        /// <exception cref="ArgumentOutOfRangeException">fittingCurveType</exception>
        public override IList<FittingPoint> CalculateTarget(Earside earside, FittingCurveType fittingCurveType, int inputLevel)
        {
            // Dispatches each curve type to its calculation. Predicted RECD/REUR and the audiogram
            // curves bypass GetTarget and its library setup. AssistiveListeningDevice and Reag3A2
            // yield null, and any other type throws.
            switch (fittingCurveType)
            {
                case FittingCurveType.Reig:
                case FittingCurveType.Reag:
                case FittingCurveType.Reag2Ao:
                case FittingCurveType.Reag55A2:
                    return GetTarget(earside, inputLevel, fittingCurveType);

                case FittingCurveType.PredictedRecd:
                    return GetPredictedRecd(earside);

                case FittingCurveType.PredictedReug:
                    return GetPredictedReur();

                case FittingCurveType.AcAudiogram:
                    return ACAudiogramInSpl(earside);

                case FittingCurveType.UclAudiogram:
                    return UclAudiogramInSpl(earside);

                case FittingCurveType.SpeechOGramMappingLine:
                    return GetTarget(earside, inputLevel, fittingCurveType);

                case FittingCurveType.SpeechOGramMappingArea:
                    return GetTarget(earside, inputLevel, fittingCurveType);

                case FittingCurveType.SpeechOGramMappingMaxMin:
                    // Here the REDD curve itself is returned, converted from gain points to
                    // fitting points.
                    var redd19 = GetRedd19();
                    return redd19?.Select(p => (FittingPoint)p).ToList();

                case FittingCurveType.Tcc2ccGain:
                    return GetTarget(earside, inputLevel, fittingCurveType);

                case FittingCurveType.Mpo2ccAcoustic:
                    return GetTarget(earside, inputLevel, fittingCurveType);

                case FittingCurveType.AssistiveListeningDevice:
                case FittingCurveType.Reag3A2:
                    return null;

                default:
                    throw new ArgumentOutOfRangeException("fittingCurveType");
            }
        }

        /// <summary>
        /// Notifies listeners about changed curves; a null list stands for every type in
        /// c_allTargets. Nothing happens while CanInvokeTargetsUpdated is false.
        /// </summary>
        protected override void UpdateTargets(IList<FittingCurveType> changedCurves = null)
        {
            if (!CanInvokeTargetsUpdated)
                return;


            if (changedCurves == null)
                changedCurves = c_allTargets;

            InvokeTargetsUpdated(changedCurves);
        }
    }
}
