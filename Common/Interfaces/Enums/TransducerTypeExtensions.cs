namespace Common.Interfaces.Enums
{
    public static class TransducerTypeExtensions
    {
        /// <summary>Air conduction: the AC kind and the headphones that are of it.</summary>
        public static bool IsAC(this TransducerType type)
        {
            return type == TransducerType.AC || type == TransducerType.TDH39;
        }

        public static bool IsBC(this TransducerType type)
        {
            return type == TransducerType.Bone;
        }

        public static bool IsFF(this TransducerType type)
        {
            return type == TransducerType.FF;
        }
    }
}
