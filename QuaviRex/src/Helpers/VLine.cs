namespace QuaviRex.Helpers
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	/*
		This class represents a vCard line (no BEGIN or END lines)

	*/
	public class VLine
	{
		private const string TAG = "VLine";

		public string Name;
		public string Value;
		public List<VParam> Params = new List<VParam>();

		public VLine()
		{
		}
		public VLine(string sName, string sValue)
		{
			Name = sName;
			Value = sValue;
		}
		public VLine(string sName, string sValue, VParam param1)
		{
			Name = sName;
			Value = sValue;
			Params.Add(param1);
		}
		public VLine(string sName, string sValue, VParam param1, VParam param2)
		{
			Name = sName;
			Value = sValue;
			Params.Add(param1);
			Params.Add(param2);
		}

		// Returns the first parameter with the supplied name
		public VParam GetParam(string sName)
		{
			VParam param = null;
			int iCount = Params.Count;
			int iIndex = 0;
			bool fFound = false;

			for (iIndex = 0; iIndex < iCount; iIndex++)
			{
				param = Params[iIndex];
				if (param.Name.Equals(sName, StringComparison.InvariantCultureIgnoreCase))
				{
					fFound = true;
					break;
				}
			}

			if (!fFound)
				param = null;

			return param;
		} // GetParam

		// Parse a vCard 1.0 line into Name, Param(s) and Value
		public int ParseLine(List<string> arrayLines, int iLineIndex, string sVersion)
		{
			int iIndex = iLineIndex;
			int iCount = arrayLines.Count;
			int iSplit = 0;
			string sLine = null;
			string sNextLine = null;

			try
			{
				sLine = arrayLines[iLineIndex];
				if (iIndex + 1 < iCount)
					sNextLine = arrayLines[iIndex + 1];

				// collate with next line if necessary; a trailing '=' is a soft line break only in a
				// quoted-printable value
				bool bQuotedPrintable = sLine.IndexOf(':') > 0 && sLine.Substring(0, sLine.IndexOf(':')).IndexOf("QUOTED-PRINTABLE", StringComparison.InvariantCultureIgnoreCase) >= 0;
				while (sNextLine != null && (sNextLine.StartsWith(" ") || sNextLine.StartsWith("\t") || (bQuotedPrintable && sLine.EndsWith("="))))
				{
					if (bQuotedPrintable && sLine.EndsWith("="))
						sLine = sLine.Substring(0, sLine.Length - 1) + sNextLine;
					else
						sLine += sNextLine.Substring(1);
					iIndex++;
					if (iIndex + 1 < iCount)
						sNextLine = arrayLines[iIndex + 1];
					else
						break;
				}

				// Name and params must be parsed first to find the colon that starts the value.
				iSplit = ParseNameParam(sLine, sVersion);
				if (iSplit >= 0)
				{
					Value = sLine.Substring(iSplit + 1);

					// strip "" around the value if necessary
					if (Value.StartsWith("\""))
					{
						Value = Value.Substring(1);
						if (Value.EndsWith("\""))
							Value = Value.Substring(0, Value.Length - 1);
					}

					Value = VCalData.TranslateValue(Value, sVersion);
				}
			}
			catch (Exception e)
			{
				Log.e(TAG, "parseLine()", e);
				iIndex = -1;
			}

			return iIndex;
		} // ParseLine

		// Parses the name and param(s) from a vCard line Format: NAME[;PARAM1=PVALUE(;PARAM2;PARAM2=PVALUE)]:VALUE
		public int ParseNameParam(string sLine, string sVersion)
		{
			if (string.IsNullOrWhiteSpace(sLine))
				return -1;

			int iIndex = 0;
			int iAt = 0;
			int iSemi = 0;
			int iColon = 0;
			int iEnd = 0;
			VParam param = null;

			try
			{
				iAt = sLine.IndexOf(";");
				iColon = sLine.IndexOf(":");

				if (iAt >= 0 && (iAt < iColon || iColon < 0))
				{
					Name = sLine.Substring(0, iAt);
					iAt++;
					iSemi = sLine.IndexOf("=", iAt);
					while (iSemi >= 0)
					{
						param = new VParam();
						param.Name = sLine.Substring(iAt, iSemi - iAt);
						iSemi++;

						// strip "" if necessary
						if (sLine.Substring(iSemi, 1).Equals("\""))
						{
							iSemi++;
							iEnd = sLine.IndexOf("\"", iSemi);
							if (iEnd >= 0)
								param.Value = sLine.Substring(iSemi, iEnd - iSemi);
							iEnd++;
							iSemi = sLine.IndexOf(",", iEnd);
							iColon = sLine.IndexOf(":", iEnd);
							// Stops at the colon unless a comma comes first, so the comma
							// separates this quoted param from the next one.
							if (iSemi >= 0 && iSemi < iColon) // found a comma?
							{
								iAt = iSemi + 1;
								iSemi = sLine.IndexOf("=", iAt);
							}
							else
							{
								iSemi = -1;
								iIndex = iColon;
							}
						}
						else
						{
							iEnd = sLine.IndexOf(",", iSemi);
							iColon = sLine.IndexOf(":", iSemi);
							int iTemp = sLine.IndexOf(";", iSemi);
							// Whichever of ',' or ';' comes first ends this param value.
							if (iTemp >= 0 && (iTemp < iEnd || iEnd < 0))
								iEnd = iTemp;

							if (iEnd >= 0 && iEnd < iColon)
							{
								param.Value = sLine.Substring(iSemi, iEnd - iSemi);
								iAt = iEnd + 1;
								iSemi = sLine.IndexOf("=", iAt);
							}
							else
							{
								param.Value = sLine.Substring(iSemi, iColon - iSemi);
								iSemi = -1;
								iIndex = iColon;
							}
						}

						param.Value = VCalData.TranslateValue(param.Value, sVersion);
						Params.Add(param);
					}
				}
				else
				{
					iIndex = iColon;
					Name = sLine.Substring(0, iIndex);
				}
				// Index 0 means no value separator was found, so the whole line minus its last
				// character is treated as the name part.
				if (iIndex == 0)
					iIndex = sLine.Length - 1;
			}
			catch (Exception e)
			{
				Log.e(TAG, "parseNameParam()", e);
				Log.d(TAG, "Line: " + sLine);
				Log.d(TAG, "Version: " + sVersion);
				iIndex = -1;
			}

			return iIndex;
		} // ParseNameParam

		public string ToVCalString()
		{
			string iOutput = "";
			int iCount = 0;
			int iIndex = 0;
			string sParam = null;
			string sValue = null;
			int iStart = 0;
			int iRead = 0; // number of characters to read
			int iLen = 0;
			// The limit is measured in UTF-8 bytes, not chars: a 26-char line of 3-byte characters
			// is 78 bytes and gets folded.
			int maxLineLength = 75;
			string sOutput = null;

			iCount = Params.Count;
			iOutput = Name;

			if (iCount > 0)
			{
				iOutput += ";";
				for (iIndex = 0; iIndex < iCount; iIndex++)
				{
					if (iIndex > 0)
						iOutput += ",";
					iOutput += Params[iIndex].toVCalString();
				}
			}

			sValue = Value;
			sValue = sValue.Replace("\\", "\\\\");
			sValue = sValue.Replace("\r\n", "\r");
			sValue = sValue.Replace("\r", "\n");
			sValue = sValue.Replace("\n", "\\n");
			sValue = sValue.Replace(",", "\\,");

			iOutput += ":" + sValue;

			try
			{
				if (System.Text.Encoding.UTF8.GetBytes(iOutput).Length > maxLineLength)
				{
					sOutput = "";
					iLen = iOutput.Length;
					while (iStart < iLen)
					{
						iRead = maxLineLength;
						if (iStart + iRead > iLen)
							iRead = iLen - iStart;
						sParam = iOutput.Substring(iStart, iRead);

						// Shrinks the chunk in steps of 5 chars until it fits, and never ends a
						// chunk on a backslash, so an escape like "\n" is not split across a fold
						// (the last chunk may: nothing follows it).
						while ((System.Text.Encoding.UTF8.GetBytes(sParam)).Length > maxLineLength || (sParam.EndsWith("\\") && iStart + iRead < iLen))
						{
							if (sParam.EndsWith("\\")) // don't cut off the \ and leave it in there by itself
								iRead--;
							else
								iRead -= 5;
							sParam = iOutput.Substring(iStart, iRead);
						}

						// Later chunks follow a CRLF and tab, so their limit is one byte lower.
						maxLineLength = 74; // the \t only takes up 1 character but shows up as 4 chars so we can save 1 char for part 2 and later lines
						if (sOutput.Length > 0)
							sOutput += "\r\n\t"; // this is the iPhone style...
						sOutput += sParam;
						iStart += iRead;
					}
					iOutput = sOutput;
				}
			}
			catch (Exception e)
			{
			}

			return iOutput;
		} // ToVCalString

		// Returns the line as "Name: Value" followed by its params
		public override string ToString()
		{
			string sReturn = Name + ": " + Value;
			if (Params != null)
			{
				foreach (VParam vParam in Params)
				{
					sReturn += " [" + vParam.ToString() + "]";
				}
			}
			return sReturn;
		}
	}
} // namespace QuaviRex.Helpers
