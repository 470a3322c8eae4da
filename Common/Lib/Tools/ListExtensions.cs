using System;
using System.Collections.Generic;

namespace Common.Lib.Tools
{
    public static class ListExtensions
    {
        /// <summary>Inserts the item before the first larger one, so a sorted list stays sorted.</summary>
        public static void AddSorted<T>(this IList<T> list, T item) where T : IComparable<T>
        {
            int index = 0;
            while (index < list.Count && list[index].CompareTo(item) <= 0)
                index++;
            list.Insert(index, item);
        }
    }
}
