/*
 * Compression speed held by HearingAidSettings.CompressionSpeed, with Fast as the default.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    public enum HiCompressionSpeed
    {
        Fast,
        Medium,
        Slow,
    }
}
