namespace Common.Interfaces.Access
{
    /// <summary>A user of the program.</summary>
    public interface IUser
    {
    }
}
