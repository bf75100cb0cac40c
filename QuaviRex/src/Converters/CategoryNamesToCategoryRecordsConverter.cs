/*
 * Turns category text, or a category code, into an array of category Records using a
 * CategoryManager passed as the converter parameter. The single-value form looks names up by text;
 * the multi-value form prefers a nonzero long code in the second value and otherwise uses the text
 * in the first. Both log lookup exceptions and, when no array was produced, return a one-element
 * array holding the Unfiled category instead of null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Helpers;

namespace QuaviRex.Converters
{
    public class CategoryNamesToCategoryRecordsConverter : IValueConverter, IMultiValueConverter     // Converts (space separated list of) names to array of Category records
    {
        private string TAG = "CategoryNamesToCategoryRecordsConverter";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Record[] items = null;
            // The parameter has to be the CategoryManager to query; it is cast without any type
            // check.
            CategoryManager cMgr = (CategoryManager)parameter;

            if (value != null && value is string)
            {
                try
                {
                    items = cMgr.GetCategories((string)value);

                    // An empty string is expected to match nothing, so only a nonempty name with
                    // no matches is logged.
                    if (!string.IsNullOrEmpty((value as string)))
                    {
                        if (items == null || items.Length == 0)
                        {
                            Log.d(TAG, "Unable to find category record for category: " + (value as string));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.e(TAG, "Convert()", ex);
                }
            }

            // An empty array from GetCategories is returned as is; only null, from a non-string
            // value or an exception, is replaced with Unfiled.
            if (items == null)
            {
                items = new Record[] { cMgr.GetCategory(Categories.SpecialCode.Unfiled) };
            }

            return items;
        }

        /* values:
            [0] - string - category text
            [1] - long - *optional* - category code (if doesn't exist, order is switched so this is values[0] instead)
         */
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            /* values:
                [0] - string - category text or *optional long* - category code
            */
            string strCategory = values[0] as string;
            // The second value counts only when it is a boxed long; 0, a missing value or any
            // other type means the text is used.
            long lCategoryCode = values.Length > 1 && values[1] is long ? (long)values[1] : 0;

            Record[] items = null;
            CategoryManager cMgr = (CategoryManager)parameter;

            try
            {
                if (lCategoryCode != 0)
                {
                    // The code is cast straight to SpecialCode and wins over the text, so a pair
                    // such as a name plus a nonzero code resolves by code alone.
                    items = new Record[]{ cMgr.GetCategory((Categories.SpecialCode)lCategoryCode) };
                }
                else if (strCategory != null && strCategory.Length > 0)
                {
                    items = cMgr.GetCategories(strCategory);
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "Convert()[]", ex);
            }

            // As in the single-value form, an empty array passes through, while null from a
            // failure or from blank text becomes Unfiled.
            if (items == null)
            {
                items = new Record[] { cMgr.GetCategory(Categories.SpecialCode.Unfiled) };
            }

            return items;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
