namespace Common.Interfaces.Enums
{
    /// <summary>The reward screen (or toy) beside the child.</summary>
    public enum ScreenSide
    {
        Left,
        Right,
    }
}
