namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    public static class HiTypeExtensions
    {
        /// <summary>Behind-the-ear aids bring the sound through a tube.</summary>
        public static bool HaveTube(this HiType type)
        {
            return type == HiType.BTE;
        }
    }
}
