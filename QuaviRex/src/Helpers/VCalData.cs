namespace QuaviRex.Helpers
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text;

	/*
		This class parses a VCard format as defined at http://www.imc.org/pdi/vcal-10.txt
	*/
	public class VCalData
	{
		private const string TAG = "VCalData";
		public List<VEntry> Entries = new List<VEntry>();

		// Parse the vCard 1.0 data into our data objects
		public bool Parse(string sVCalStream)
		{
			bool retVal = false;
			try
			{
				List<string> listLines = new List<string>();
				string[] arrayLines = null;
				int iEntryIndex = 0;
				int iEntriesCount = 0;
				VEntry entry = null;
				string sNewLine = "\r\n";


				// is the stream empty?
				if (sVCalStream == null || sVCalStream.Length == 0)
					return false;

				// make sure all lines are terminated with crlf
				if (sVCalStream.IndexOf(sNewLine) < 0)
				{
					// Input without any CRLF is normalised so lone CR and LF both become CRLF
					// before splitting.
					sVCalStream = sVCalStream.Replace("\r", "\n");
					sVCalStream = sVCalStream.Replace("\n", sNewLine);
				}

				// Only reachable when the text already held a CRLF somewhere, so a leading LF-only
				// header switches the split to LF and the stray CRs are trimmed per line below.
				if (sVCalStream.IndexOf("BEGIN:VCALENDAR\n") == 0)
					sNewLine = "\n";

				arrayLines = Utility.StringToArray(sVCalStream, sNewLine);
				iEntriesCount = arrayLines.Length;
				for (iEntryIndex = 0; iEntryIndex < iEntriesCount; iEntryIndex++)
				{
					string sLine = arrayLines[iEntryIndex];

					if (string.IsNullOrWhiteSpace(sLine))
						continue;

					// strip out the line terminator if necessary
					if (sLine.EndsWith("\r"))
						sLine = sLine.Substring(0, sLine.Length - 1);

					if (sLine.Length == 0)
						continue;

					// IPhone have a bug that in older versions while synching using a third party program they will sometimes have several calendar
					// entries a row without a line feed between the lines which will result in this inserted character in the middle of a line
					int iCorruptEntry = sLine.IndexOf("\0" + "BEGIN:VCALENDAR");
					// Keeps only the text after the NUL, dropping whatever came before it on that
					// line.
					if (iCorruptEntry > 0) // don't use >= 0 here since iCorruptEntry if 0 means no (invalid) entry data before begin:vcalendar
					{
						// if a corrupt entry is found then it's index is where the invalid character is at so let's just skip that since
						// it's not needed at all
						listLines.Add(sLine.Substring(iCorruptEntry + 1));
					}
					else
					{
						listLines.Add(sLine);
					}
				}

				iEntriesCount = listLines.Count;
				for (iEntryIndex = 0; iEntryIndex < iEntriesCount; iEntryIndex++)
				{
					// Lines before the first BEGIN, and any left over after a matching END, are
					// skipped here.
					if (listLines[iEntryIndex].ToUpper().StartsWith("BEGIN:"))
					{
						entry = new VEntry();
						// Parse returns the index of the END line, so the loop's increment resumes
						// just past it.
						iEntryIndex = entry.Parse(listLines, iEntryIndex, null);
						if (iEntryIndex == -1)
							break; // error!
						Entries.Add(entry);
					}
				}

				if (iEntryIndex >= 0)
					retVal = true;
			}
			catch (Exception e)
			{
				Log.e(TAG, "Parse()", e);
			}
			return retVal;
		} // IntializeFromVCalStream


		// Translate a value string
		// VCard format allows for encoded strings with =XX where XX is the hexedecimal code for the character, it
		// also allows for strings to contain linefeeds TranslateValue will remove either of these.
		public static string TranslateValue(string sValue, string sVersion)
		{
			int iCount = 0;
			int iIndex = 0;
			string sOutput = "";
			string sHex = null;
			char ch;
			char ch2;
			char ch3;
			List<byte> listBytes = new List<byte>();

			iCount = sValue.Length;
			for (iIndex = 0; iIndex < iCount; iIndex++)
			{
				ch = sValue[iIndex];
				if (ch != '=' && listBytes.Count > 0)
					sOutput += DecodeBytes(listBytes);
				if (sVersion != null && sVersion.Equals("1.0", StringComparison.InvariantCultureIgnoreCase) && ch == '=')
				{
					if (iIndex + 2 < iCount)
					{
						ch2 = sValue[++iIndex];
						ch3 = sValue[++iIndex];

						if (ch2 != '\r' && ch2 != '\n') // not a break code...
						{
							sHex = "";
							sHex += ch2;
							sHex += ch3;
							try
							{
								// The bytes of consecutive "=XX" codes are decoded together.
								listBytes.Add(byte.Parse(sHex, NumberStyles.HexNumber));
							}
							catch (Exception)
							{
								Log.d(TAG, "TranslateValue() failed to parse hex (" + sHex + "), treating as part of string");
								sOutput += DecodeBytes(listBytes) + sHex;
							}
						}
					}
				}
				else if (ch == '\\')
				{
					if (iIndex + 1 < iCount)
					{
						ch2 = sValue[++iIndex];
						if (ch2 == 'r' || ch2 == 'R')
						{
							sOutput += "\r";
						}
						else if (ch2 == 'n' || ch2 == 'N')
						{
							sOutput += "\n";
						}
						else if (ch2 == '\\')
						{
							sOutput += "\\";
						}
						else if (ch2 == ',')
						{
							sOutput += ",";
						}
						else if (ch2 == ';')
						{
							sOutput += ";";
						}
						else
						{
							sOutput += "\\";
							sOutput += ch2;
						}
					}
				}
				else
				{
					sOutput += ch;
				}
			}
			return sOutput + DecodeBytes(listBytes);
		}

		// Quoted-printable bytes are read as UTF-8; bytes that are not valid UTF-8 give one char
		// each, as in ISO-8859-1.
		private static string DecodeBytes(List<byte> listBytes)
		{
			string sText = null;
			try
			{
				sText = new UTF8Encoding(false, true).GetString(listBytes.ToArray());
			}
			catch (ArgumentException)
			{
				sText = Encoding.GetEncoding("ISO-8859-1").GetString(listBytes.ToArray());
			}
			listBytes.Clear();
			return sText;
		}

		/// <summary>
		/// Backslashes must be doubled first, otherwise the escapes added below would be doubled
		/// again. CRLF is collapsed before CR becomes LF so a CRLF pair yields one "\n", not two.
		/// </summary>
		public static string TranslateValueToVCal(string sValue)
		{
			sValue = sValue.Replace("\\", "\\\\");
			sValue = sValue.Replace("\r\n", "\r");
			sValue = sValue.Replace("\r", "\n");
			sValue = sValue.Replace("\n", "\\n");
			sValue = sValue.Replace(",", "\\,");
			sValue = sValue.Replace(";", "\\;");
			return sValue;
		}

		// Returns the calendar entries as a VCal string stream
		public string ToVCalString()
		{
			string sStream = "";
			int iCount = 0;
			int iIndex = 0;
			VEntry entry = null;

			iCount = Entries.Count;
			for (iIndex = 0; iIndex < iCount; iIndex++)
			{
				entry = Entries[iIndex];
				// Entries are separated by CRLF with no trailing newline after the last one.
				if (sStream.Length > 0)
					sStream += "\r\n";
				sStream += entry.ToVCalString();
			}

			return sStream;
		}

		// Adds a calendar entry
		public void Add(VEntry entry)
		{
			Entries.Add(entry);
		} // Add

	} // VCalData
} // namespace QuaviRex.Helpers
