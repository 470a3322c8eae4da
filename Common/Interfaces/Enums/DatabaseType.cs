namespace Common.Interfaces.Enums
{
    public enum DatabaseType
    {
        SQLite,
        /// <summary>a database file opened read-only</summary>
        SingleFile,
    }
}
