namespace Common.Interfaces.Enums
{
    /// <summary>Response-box buttons and keys as the tests receive them.</summary>
    public enum Commands
    {
        TestDown,
        TestUp,
        StartDown,
        Button1Down,
        Button2Down,
        Button3Down,
        Button4Down,
        Button5Down,
        Button6Down,
        Button7Down,
        CorrectDown,
        ViewNSTResultDown,
    }
}
