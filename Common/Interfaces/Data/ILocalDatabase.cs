namespace Common.Interfaces.Data
{
    /// <summary>A database kept in a local file.</summary>
    public interface ILocalDatabase
    {
    }
}
