/*
 * Turns a busy-status number into localized text through App.GetString, for one-way display in
 * bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using static QuaviRex.Database.Events;

namespace QuaviRex.Converters
{
	public class BusyStatusConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string s = "";

			// Only a boxed long is accepted; an int, the enum itself, or a number matching none of
			// the five cases gives an empty string.
			if (value is long)
			{
				switch((BusyStatus)(long)value)
				{
					case BusyStatus.Free:
						s = App.GetString("BusyStatusFree");
						break;
					case BusyStatus.Tentative:
						s = App.GetString("BusyStatusTentative");
						break;
					case BusyStatus.Busy:
						s = App.GetString("BusyStatusBusy");
						break;
					case BusyStatus.OutOfOffice:
						s = App.GetString("BusyStatusOutOfOffice");
						break;
					case BusyStatus.WorkingElsewhere:
						s = App.GetString("BusyStatusWorkingElsewhere");
						break;
				}
			}

			return s;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Converting text back to a status is not supported and throws.
			throw new NotSupportedException();
		}
	}
}
