/*
 * Maps a task status string to its position in StatusOption.All, for use as a selector index, and
 * maps a selected index back to the status number as text.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Collections.Generic;
using QuaviRex.Options;


namespace QuaviRex.Converters
{
	public class TaskStatusIndexConverter : IValueConverter
	{
		private List<StatusOption> StatusOptions = StatusOption.All;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			int iReturn = -1;
			if (value != null && value is string)
			{
				// Yields -1, meaning no selection, when the value is not a string or when no
				// option matches the status that GetStatus returns.
				long lStatus = (long)StatusOption.GetStatus((string)value);
				int iCount = StatusOptions.Count;
				for (int i = 0; i < iCount; i++)
				{
					if (StatusOptions[i].Status == lStatus)
					{
						iReturn = i;
						break;
					}
				}
			}

			return iReturn;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			long lReturn = 0;
			// Index 2, for example, returns StatusOptions[2].Status as a string, while -1 or an
			// index out of range gives "0".
			if (value != null && value is int && (int)value >= 0 && (int)value < StatusOptions.Count)
				lReturn = StatusOptions[(int)value].Status;

			// Anything but a valid index gives "0".
			return lReturn.ToString();
		}
	}
}
