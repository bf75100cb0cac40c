using System.Collections.Generic;

namespace QuaviRex.Options
{
    /// <summary>
    /// Adds a value the user picked, or a stored one, to a fixed list of options, so that the
    /// picker can show it.
    /// </summary>
    public static class BaseOptionHelper
    {
        /// <summary>
        /// Inserts option before the first entry with a greater value, or at the end; nothing is
        /// added when the list already holds its value.
        /// </summary>
        public static void InsertOptionByValue<T>(IList<BaseOption<T>> options, BaseOption<T> option)
        {
            InsertByValue<BaseOption<T>, T>(options, option);
        }

        /// <summary>
        /// The same for lists of a derived option type, such as the quick option bars'
        /// ObservableCollection of QuickOptionItem.
        /// </summary>
        public static void InsertOptionByValue2<TOption>(IList<TOption> options, TOption option) where TOption : BaseOption<long>
        {
            InsertByValue<TOption, long>(options, option);
        }

        private static void InsertByValue<TOption, T>(IList<TOption> options, TOption option) where TOption : BaseOption<T>
        {
            if (options == null || option == null)
                return;

            Comparer<T> comparer = Comparer<T>.Default;
            int iIndex = options.Count;
            for (int i = 0; i < options.Count; i++)
            {
                int iCompare = comparer.Compare(options[i].Value, option.Value);
                if (iCompare == 0)
                    return;
                if (iCompare > 0 && iIndex == options.Count)
                    iIndex = i;
            }
            options.Insert(iIndex, option);
        }
    }
}
