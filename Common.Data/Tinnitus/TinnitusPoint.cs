namespace Common.Data.Tinnitus
{
    /// <summary>A tinnitus match shown on the audiogram.</summary>
    public class TinnitusPoint
    {
    }
}
