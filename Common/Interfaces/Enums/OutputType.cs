/*
 * Kinds of output a signal goes to: headphones, inserts, bone or free field.
 */
namespace Common.Interfaces.Enums
{
    public enum OutputType
    {
        Headphones,
        Inserts,
        Bone,
        FreeField,
    }
}
