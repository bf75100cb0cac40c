using System;
using DraneBex;
using DraneBex.Helpers;

namespace AlraViaPC
{
    /// <summary>
    /// Extension forms of the add-in's date formatting (DraneBex.DateTimeFormatter), used by its
    /// converters.
    /// </summary>
    public static class DateTimeExtensions
    {
        public static string MediumDate(this DateTime dtValue)
        {
            return DateTimeFormatter.MediumDate(dtValue);
        }

        public static string MediumDateTime(this DateTime dtValue)
        {
            return DateTimeFormatter.MediumDateTime(dtValue);
        }

        public static string GetRelativeDate(this DateTime dtValue, bool bIncludeTime)
        {
            return DateTimeFormatter.GetRelativeDate(dtValue, bIncludeTime);
        }
    }

    /// <summary>
    /// Extension form of ThemeInfo.ConvertColor: a theme colour as a WPF colour.
    /// </summary>
    public static class ColorExtensions
    {
        public static System.Windows.Media.Color ConvertColor(this System.Drawing.Color color)
        {
            return ThemeInfo.ConvertColor(color);
        }
    }
}
