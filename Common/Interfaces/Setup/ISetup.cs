namespace Common.Interfaces.Setup
{
    /// <summary>A test's setup page: a title and the settings object it edits.</summary>
    public interface ISetup
    {
        string Title { get; }

        object Settings { get; }
    }
}
