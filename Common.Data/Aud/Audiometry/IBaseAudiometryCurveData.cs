namespace Common.Data.Aud.Audiometry
{
    /// <summary>A curve of an audiogram as the views hand it around.</summary>
    public interface IBaseAudiometryCurveData
    {
    }
}
