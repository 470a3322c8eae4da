/*
 * Client gender; Unknown is 0, which is also the type's default value.
 */
namespace Common.Interfaces.Enums
{
    /// <summary>Stored by number.</summary>
    public enum Gender
    {
        Unknown = 0,
        Male = 1,
        Female = 2,
    }
}
