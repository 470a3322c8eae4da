using System.ComponentModel;

namespace BRALAZA
{
    /// <summary>
    /// Patient language type.
    /// </summary>
    public enum Language
    {
        /// <summary>Non-tonal language.</summary>
        Nontonal = 0,
        /// <summary>Tonal language.</summary>
        Tonal = 1
    }

    /// <summary>
    /// Patient experience level with hearing aids.
    /// </summary>
    public enum Experience
    {
        /// <summary>Experienced hearing aid user.</summary>
        Experienced = 0,
        /// <summary>Inexperienced hearing aid user.</summary>
        Inexperienced = 1
    }

    /// <summary>Gender of the patient.</summary>
    public enum Gender
    {
        /// <summary>Average / unknown / other.</summary>
        AverageUnknownOther = 0,
        /// <summary>Male.</summary>
        Male = 1,
        /// <summary>Female.</summary>
        Female = 2
    }

    /// <summary>Specifies whether the hearing aid is fitted unilaterally or bilaterally.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum FittingType
    {
        /// <summary>Unilateral fitting (one ear only).</summary>
        Unilateral = 0,
        /// <summary>Bilateral fitting (both ears).</summary>
        Bilateral = 1
    }

    /// <summary>
    /// Type of earpiece.
    /// </summary>
    public enum Earpiece
    {
        /// <summary>Earpiece is a foam tip.</summary>
        FoamTip = 0,
        /// <summary>Earpiece is an own mold.</summary>
        OwnMold = 1
    }

    /// <summary>Type of tubing.</summary>
    public enum Tubing
    {
        /// <summary>Libby horn, 4 mm.</summary>
        Libby4 = 0,
        /// <summary>Libby horn, 3 mm.</summary>
        Libby3 = 1,
        /// <summary>No. 13 tubing.</summary>
        No13 = 2,
        /// <summary>Thin tubing.</summary>
        ThinTube = 3,
        /// <summary>RITC.</summary>
        RITC = 4,
        /// <summary>None (no tubing attached).</summary>
        None = 5
    }

    /// <summary>
    /// Ear coupler type.
    /// </summary>
    public enum Coupler
    {
        /// <summary>HA-1 2cc coupler.</summary>
        HA1 = 0,
        /// <summary>HA-2 2cc coupler.</summary>
        HA2 = 1
    }

    /// <summary>
    /// Depth of earpiece insertion into the ear canal.
    /// </summary>
    public enum FittingDepth
    {
        /// <summary>Standard insertion depth.</summary>
        Standard = 0,
        /// <summary>Deep insertion depth.</summary>
        Deep = 1,
        /// <summary>Shallow insertion depth.</summary>
        Shallow = 2
    }

    /// <summary>
    /// Microphone direction.
    /// </summary>
    public enum MicDirection
    {
        /// <summary>Microphone input from the front of the head.</summary>
        Front = 0,
        /// <summary>Microphone input from the side of the head.</summary>
        Side = 2
    }

    /// <summary>
    /// Position of the microphone with reference to the head.
    /// </summary>
    public enum MicPosition
    {
        /// <summary>Undisturbed free field.</summary>
        UndisturbedField = 0,
        /// <summary>At the surface of the head.</summary>
        HeadSurface = 1
    }

    /// <summary>
    /// Vent of the earpiece.
    /// </summary>
    public enum Vent
    {
        /// <summary>Tight earpiece.</summary>
        Tight = 0,
        /// <summary>Occluded vent.</summary>
        Occluded = 1,
        /// <summary>Closed dome.</summary>
        ClosedDome = 2,
        /// <summary>1 mm diameter vent opening.</summary>
        Diam1mm = 3,
        /// <summary>2 mm diameter vent opening.</summary>
        Diam2mm = 4,
        /// <summary>3 mm diameter vent opening.</summary>
        Diam3mm = 5,
        /// <summary>Open dome.</summary>
        OpenDome = 6
    }

    /// <summary>
    /// Limiting mode.
    /// </summary>
    public enum Limiting
    {
        /// <summary>No limiting.</summary>
        None = 0,
        /// <summary>Wideband limiting.</summary>
        Wideband = 1,
        /// <summary>Multichannel limiting.</summary>
        Multichannel = 2
    }

    /// <summary>
    /// Preferred compression speed.
    /// </summary>
    public enum CompressionSpeed
    {
        /// <summary>Fast compression speed.</summary>
        Fast = 1,
        /// <summary>Slow compression speed.</summary>
        Slow = 0,
        /// <summary>Dual compression speed.</summary>
        Dual = 2
    }

    /// <summary>
    /// Select IXRETEC-NL3 or one of the two sub modules.
    /// </summary>
    public enum NL3Module
    {
        /// <summary>Standard IXRETEC-NL3 module.</summary>
        BRALAZA = 0,
        /// <summary>Comfort in noise module.</summary>
        ComfortInNoise = 1,
        /// <summary>Minimal hearing loss module.</summary>
        MinimalHearingLoss = 2
    }

    /// <summary>
    /// Type of acoustic input signal.
    /// </summary>
    public enum InputSignalType
    {
        /// <summary>Speech signal.</summary>
        Speech = 0,
        /// <summary>Pure tone signal.</summary>
        Tone = 1,
        /// <summary>Long-term average speech spectrum.</summary>
        LongSpeechSpectrum = 2
    }
}
