using System;
using System.Globalization;
using System.Windows.Data;

namespace QuaviRex.Converters
	{
	public class GrossTotalEnabledConverter : IMultiValueConverter
		{
		/// <summary>
		/// Expects four values: sales, shipping and tax as strings, then a bool flag at index 3.
		/// Returns false if there are fewer values, if a cast throws, or if a currency conversion
		/// throws.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
			{
			bool bEnabled = false;
			if(values != null && values.Length > 0)
				{
				try
					{
					if((bool)values[3])
						{
						// Anything set makes us enabled
						decimal sales = Database.Expenses.CurrencyToDecimal(values[0] as string);
						decimal shipping;
						shipping = 0;
						// Shipping is parsed as a currency string like the other fields; a value
						// that fails to parse, such as an empty one, counts as 0.
						decimal.TryParse(values[1] as string, NumberStyles.Currency, CultureInfo.CurrentCulture, out shipping);
						decimal tax = Database.Expenses.CurrencyToDecimal(values[2] as string);
						bEnabled = (sales != 0 || shipping != 0 || tax != 0);
						}
					else
						{
						bEnabled = false;
						}
					}
				catch(Exception)
					{
					}
				}
			return bEnabled;
			}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
			{
			throw new NotSupportedException();
			}
		}
	}
