using System;

namespace Common.Interfaces.Enums
{
    public static class EarsideExtensions
    {
        /// <summary>The channel index of a single side: Left 0, Right 1.</summary>
        public static int Index(this Earside earside)
        {
            return earside == Earside.Right ? 1 : 0;
        }

        public static Earside ToEarside(this int index)
        {
            return (Earside)index;
        }

        public static bool IsBinaural(this Earside earside)
        {
            return earside == Earside.Binaural;
        }

        /// <summary>Whether the side is handled as both sides: anything but a single side.</summary>
        public static bool IsLikeDualSide(this Earside earside)
        {
            return !earside.IsSingleSide();
        }

        public static bool IsSingleSide(this Earside earside)
        {
            return earside == Earside.Left || earside == Earside.Right;
        }

        /// <summary>Whether the side plays on the channel: Binaural includes both 0 and 1.</summary>
        public static bool Includes(this Earside earside, int channel)
        {
            return earside.IsBinaural() ? channel == 0 || channel == 1 : earside.IsSingleSide() && earside.Index() == channel;
        }

        public static Earside Opposite(this Earside earside)
        {
            switch (earside)
            {
                case Earside.Left:
                    return Earside.Right;
                case Earside.Right:
                    return Earside.Left;
                default:
                    throw new ArgumentOutOfRangeException(nameof(earside), earside, null);
            }
        }
    }
}
