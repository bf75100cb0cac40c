/*
 * Returns the alarm emoji when the bound time lies in the future and the binding target is a
 * string, and null in every other case. A long value is treated as a stored timestamp and changed
 * to local time through BaseTable.ToDateTime. A DateTime value is used as given. The parameter
 * decides which long means "not set": -1 when it equals PARAMETER_IS_EVENT, and 0 otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using QuaviRex.Database;

namespace QuaviRex.Converters
{
	class AlarmSymbolConverter : IValueConverter
	{
		private const string EMOJI_ALARM = "⏰";
		public const int PARAMETER_IS_EVENT = 1;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Starting at MinValue means an unset or unrecognised value compares as past, so no
			// symbol is shown.
			DateTime result = DateTime.MinValue;
			DateTime now = DateTime.Now;
			bool bIsEvent = false;
			if ((parameter != null) && (parameter is int))
			{
				bIsEvent = ((int)parameter == PARAMETER_IS_EVENT);
			}

			if (value is long)
			{
				long iValue = (long)value;
                if (bIsEvent == true) {
			        if (iValue != -1) {
				        result = BaseTable.ToDateTime(iValue).ToLocalTime();
			        }
                }
                else {
			        if (iValue != 0) {
				        result = BaseTable.ToDateTime(iValue).ToLocalTime();
			        }
                }
			}
			else
			if (value is DateTime)
			{
				DateTime dtValue = (DateTime)value;
                if ((dtValue != DateTime.MinValue) && (dtValue != BaseTable.DateNotSet)) {
                    result = dtValue;
                }

			}

			object symbol = null;
			// Only string targets get the symbol, so any other target type receives null even for
			// a future time.
			if ((targetType == typeof(string)) && (result > now))
			{
				symbol = EMOJI_ALARM;
			}

			return symbol;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
