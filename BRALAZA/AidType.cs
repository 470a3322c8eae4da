namespace BRALAZA
{
    /// <summary>
    /// Fixed integer codes for aid types; listing order differs from values.
    /// </summary>
    public enum AidType
    {
        BTE = 3,
        CIC = 0,
        ITC = 1,
        ITE = 2,
    }
}
