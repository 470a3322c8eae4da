/*
 * Maps an output kind to a transducer kind. Bone maps to Bone and free field maps to FF;
 * headphones, inserts and any other value map to air conduction (AC).
 */
namespace Common.Interfaces.Enums
{
    public static class OutputTypeExtensions
    {
        /// <summary>The kind of transducer an output drives.</summary>
        public static TransducerType TransducerType(this OutputType outputType)
        {
            switch (outputType)
            {
                case OutputType.Bone:
                    return Enums.TransducerType.Bone;
                case OutputType.FreeField:
                    return Enums.TransducerType.FF;
                default:
                    return Enums.TransducerType.AC;
            }
        }
    }
}
