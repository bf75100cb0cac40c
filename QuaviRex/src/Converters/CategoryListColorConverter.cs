/*
 * Produces brushes for category list items from a multi-binding whose values are the category
 * text, a DataRowView and the hosting element. GetColor resolves one base color: the first
 * category matched through a CategoryManager resource, or through a shared fallback manager, is
 * used together with any nonzero colorInt from the row; failing that, the row's own color; failing
 * that, the Unfiled category. Convert then turns that color into a background brush, a black or
 * white foreground, or a lightness-shifted hover or selected brush, according to the Mode set on
 * the converter instance.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Helpers;

namespace QuaviRex.Converters
{
    public class CategoryListColorConverter : IMultiValueConverter
    {
        private const string TAG = "CategoryListColorConverter";
        /// <summary>
        /// Lightness offsets on the 0 to 1 HSL scale used by ShiftColor; the selected state shifts
        /// twice as far as the hover state.
        /// </summary>
        private const double MOUSEOVER_SHIFT = 0.10;
        private const double SELECTED_SHIFT = 0.20;

        public enum ColorMode
        {
            Background,
            Foreground,
            MouseOver,
            Selected
        }

        /// <summary>
        /// Created on the first conversion that finds no CategoryManager resource, then shared by
        /// every instance because it is static.
        /// </summary>
        private static CategoryManager _FallbackCategoryManager;

        public ColorMode Mode { get; set; }

        /* values:
            [0] - string - category text
            [1] - DataRowView
            [2] - control that was converting (ListBoxItem, or whatever control is using this converter)
         */
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Color color = Colors.Transparent;

            // A failure in GetColor is logged and conversion carries on with Transparent instead
            // of letting the exception reach the binding.
            try
            {
                color = GetColor(values);
            }
            catch (Exception ex)
            {
                Log.e(TAG, "Convert()", ex);
            }

            switch (Mode)
            {
                // Foreground ignores the category color except to choose contrast: black text on
                // light colors, white on dark ones.
                case ColorMode.Foreground:
                    // Calculate if a color is light or dark using the R, G, B values
                    //   http://www.w3.org/TR/AERT#color-contrast

                    return Utility.IsColorLight(color) ? Brushes.Black : Brushes.White;

                case ColorMode.MouseOver:
                    return new SolidColorBrush(ShiftColor(color, MOUSEOVER_SHIFT));

                case ColorMode.Selected:
                    return new SolidColorBrush(ShiftColor(color, SELECTED_SHIFT));

                default:
                    return new SolidColorBrush(color);
            }
        }

        private Color GetColor(object[] values)
        {
            /* values:
                [0] - string - category text
                [1] - DataRowView
                [2] - control that was converting (ListBoxItem, or whatever control is using this converter)
                */
            string strCategory = values.Length > 0 ? values[0] as string : null;
            DataRowView drv = values.Length > 1 ? values[1] as DataRowView : null;
            FrameworkElement control = values.Length > 2 ? values[2] as FrameworkElement : null;


            Color colorSpecified = Colors.Transparent;
            Record[] cats = null;
            // TryFindResource searches the converting element and its ancestors; with no element
            // or no such resource the static fallback manager is used.
            CategoryManager cMgr = control?.TryFindResource("CategoryManager") as CategoryManager;

            if (cMgr == null)
            {
                if (_FallbackCategoryManager == null)
                    _FallbackCategoryManager = new CategoryManager();

                cMgr = _FallbackCategoryManager;
            }

            if (drv != null && drv.Row.Table.Columns.Contains("colorInt"))
            {
                var objColor = drv["colorInt"];

                // Only a nonzero long counts as an explicit row color, 0 meaning none; the long is
                // narrowed to int before ToColorInt.
                if (objColor is long && (long)objColor != 0)
                    colorSpecified = Categories.ToColorInt((int)(long)objColor);
            }

            if (!string.IsNullOrEmpty(strCategory))
                cats = cMgr.GetCategories(strCategory);

            // When the text names several categories, only the first one is used, and the row
            // color is passed along with it.
            if (cats != null && cats.Length > 0)
                return ColorListItem.ColorFromCategory(cats[0], colorSpecified);

            // No category matched, so an explicit row color is used as is.
            if (colorSpecified != Colors.Transparent)
                return colorSpecified;

            // Neither a category nor a row color: fall back to the Unfiled special category.
            return ColorListItem.ColorFromCategory(cMgr.GetCategory(Categories.SpecialCode.Unfiled), colorSpecified);
        }

        /// <summary>
        /// Same as Utility.ShiftColor, but doesn't get overly light or dark
        /// </summary>
        /// <param name="color"></param>
        /// <param name="dAmount"></param>
        /// <returns></returns>
        private static Color ShiftColor(Color color, double dAmount)
        {
            // A null HSL conversion returns the color unchanged. Light colors are darkened and
            // dark colors lightened, clamped to 0..1; for example a light color at lightness 0.95
            // in Selected mode drops to 0.75, and a dark one at 0.10 in MouseOver mode rises to
            // 0.20.
            Utility.ColorHSL hsl = Utility.ConvertColor(color);

            if (hsl == null)
                return color;

            if(Utility.IsColorLight(color))
                hsl.l = Math.Max(0, hsl.l - dAmount);
            else
                hsl.l = Math.Min(1, hsl.l + dAmount);

            return Utility.ConvertColor(hsl);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
