using System.Collections.Generic;
using System.Text;

namespace QuaviRex.Extensions
{
    public static class ListExtensions
    {
        public static List<T> RemoveEmpty<T>(this List<T> list)
        {
            if (list == null) { return list; }
            // Iterates backwards so removing an item does not shift entries still to be checked.
            // The list is changed in place and returned.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (list[i] == null || (list[i] is string && string.IsNullOrEmpty(list[i] as string)))
                {
                    list.RemoveAt(i);
                }
            }
            return list;
        }

        /// <summary>
        /// This method constructs and returns a string that lists the elements of the generic List, separated
        /// by the separator character.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        public static string ListToString<T>(this List<T> list, string separator = ",")
        {
            if (list == null) { return string.Empty; }
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                // A null element throws here, so call RemoveEmpty first if nulls are possible.
                builder.Append(list[i].ToString());
                if (i < list.Count - 1)
                {
                    builder.Append(separator);
                }
            }
            return builder.ToString();
        }
    }
}
