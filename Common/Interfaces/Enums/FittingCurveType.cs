/*
 * Kinds of curves that a target calculator can be asked for and can report as supported. None and
 * Unknown stand for a missing or unrecognized kind; the other values name measurements,
 * audiograms, speech mapping and prescription targets.
 */
namespace Common.Interfaces.Enums
{
    public enum FittingCurveType
    {
        None,
        Unknown,
        Reig,
        Reag,
        /// <summary>real-ear aided response: aided gain plus input level</summary>
        Reag2Ao,
        Reag55A2,
        Reag3A2,
        REOG,
        RECD,
        REUG,
        RESS,
        IRIG,
        IRSS,
        PredictedRecd,
        PredictedReug,
        SpeechOGramMappingLine,
        SpeechOGramMappingArea,
        SpeechOGramMappingMaxMin,
        Tcc2ccGain,
        Mpo2ccAcoustic,
        AcAudiogram,
        UclAudiogram,
        AssistiveListeningDevice,
        DslSoftTarget,
        DslNormalTarget,
        Dsl1,
        Dsl2,
        HalfGain,
        OpenEar,
        HL90,
    }
}
