/*
 * Kinds of transducer: air conduction, bone, free field and TDH39 headphones.
 */
namespace Common.Interfaces.Enums
{
    public enum TransducerType
    {
        AC,
        Bone,
        FF,
        TDH39,
    }
}
