namespace QuaviRex.Helpers
{
	using System;
	/*
		This is class represents a vCard parameter in format <PNAME>=<PVALUE> or <PARAMETER>
	*/
	public class VParam
	{
		public string Name;
		public string Value;

		public VParam()
		{
		}
		public VParam(string sName, string sValue)
		{
			Name = sName;
			Value = sValue;
		}
		/// <summary>
		/// Values holding a space or comma are wrapped in double quotes. Embedded quotes are
		/// backslash-escaped before TranslateValueToVCal runs, so that backslash is then doubled
		/// too.
		/// </summary>
		public string toVCalString()
		{
			bool fQuote = false;
			string sValue = null;

			if (Value.Contains(" ") || Value.Contains(",")) // can't just startswith for those darn phone numbers with dashes in the name!
				fQuote = true;

			sValue = Value.Replace("\"", "\\\"");
			sValue = VCalData.TranslateValueToVCal(sValue);

			if (fQuote)
				sValue = "\"" + sValue + "\"";

			return Name + "=" + sValue;
		} // toVCalString

		// Returns the parameter as "Name: Value"
		public override string ToString()
		{
			return Name + ": " + Value;
		}
	} // class VParam
} // namespace QuaviRex.Helpers
