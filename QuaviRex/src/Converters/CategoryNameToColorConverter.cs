/*
 * Converts a category name into a solid brush of that category's color, or, with parameter 1, into
 * a white or black text brush chosen by whether that color is dark. Unknown names and non-string
 * values use the color of the None special category. Each instance owns its own CategoryManager,
 * which RefreshCategories reloads, logging any failure instead of throwing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Helpers;

namespace QuaviRex.Converters
{
    public class CategoryNameToColorConverter : IValueConverter
    {
        private const string TAG = "CategoryNameToColorConverter";
        private const int PARAMETER_BACKGROUND = 0;
        private const int PARAMETER_FOREGROUND = 1;

        /// <summary>
        /// Each converter instance keeps its own manager, so RefreshCategories reloads only this
        /// instance's categories.
        /// </summary>
        private CategoryManager CategoryManager = new CategoryManager();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color color = Colors.Transparent;
            // Only a boxed int switches the mode; null or any other parameter type means
            // background.
            int iParameter = parameter != null && parameter is int ? (int)parameter : PARAMETER_BACKGROUND;

            if (value is string)
            {
                Record category = CategoryManager.GetCategory((string)value);

                if (category != null)
                {
                    color = CategoryManager.GetColor(category);
                }
                else
                {
                    // A name with no matching record is shown in the None category's color rather
                    // than transparent.
                    color = CategoryManager.GetColor(CategoryManager.GetCategory(Categories.SpecialCode.None));
                }
            }
            else
            {
                color = CategoryManager.GetColor(CategoryManager.GetCategory(Categories.SpecialCode.None));
            }

            // Foreground mode: dark category colors get white text and all others get black.
            if (iParameter == PARAMETER_FOREGROUND)
            {
                if (Utility.IsColorDark(color))
                    color = Colors.White;
                else
                    color = Colors.Black;
            }

            return new SolidColorBrush(color);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public void RefreshCategories()
        {
            try
            {
                Log.d(TAG, "RefreshCategories()");
                CategoryManager.Refresh();
            }
            catch (Exception ex)
            {
                Log.e(TAG, "RefreshCategories()", ex);
            }
        }
    }
}
