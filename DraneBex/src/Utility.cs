using System.Collections.Generic;
using System.Linq;

namespace DraneBex
{
    /// <summary>
    /// The add-in's string and list helpers. Joining an empty or missing list gives null, and
    /// splitting an empty or missing string gives null.
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// Joins names or addresses of recipients with ";", the separator the program splits them on.
        /// </summary>
        public static string ListToString(List<string> list)
        {
            return ListToString(list, ";");
        }

        public static string ListToString<T>(List<T> list, string sDelimiter)
        {
            if (list == null || list.Count == 0)
                return null;
            return string.Join(sDelimiter, list);
        }

        public static string ArrayToString<T>(T[] array, string sDelimiter)
        {
            if (array == null || array.Length == 0)
                return null;
            return string.Join(sDelimiter, array);
        }

        /// <summary>
        /// Splits at each delimiter after dropping one leading and one trailing delimiter, so
        /// "a\nb\n" gives ["a", "b"]; empty fields between two delimiters are kept.
        /// </summary>
        public static string[] StringToArray(string sData, string sDelimiter)
        {
            if (string.IsNullOrEmpty(sData))
                return null;
            if (sData.StartsWith(sDelimiter))
                sData = sData.Substring(sDelimiter.Length);
            if (sData.EndsWith(sDelimiter))
                sData = sData.Substring(0, sData.Length - sDelimiter.Length);
            return sData.Split(new[] { sDelimiter }, System.StringSplitOptions.None);
        }

        public static List<string> StringToList(string sData, string sDelimiter)
        {
            string[] array = StringToArray(sData, sDelimiter);
            return array == null ? null : array.ToList();
        }

        public static bool isNumber(char cChar)
        {
            return cChar >= '0' && cChar <= '9';
        }
    }
}
