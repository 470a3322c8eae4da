using System;

namespace Common.SuiteTools
{
    public static class StringExtensions
    {
        /// <summary>The enum value of that name; throws for an unknown name.</summary>
        public static T Parse<T>(this string value) where T : struct, Enum
        {
            return Enum.Parse<T>(value);
        }
    }
}
