namespace QuaviRex.Helpers
{
	using System.Collections.Generic;
	using System;

	/*
		This class represents a vCard entry (starting with BEGIN:xxxx, ending with END:xxxx)
	*/
	public class VEntry
	{
		private const string TAG = "VEntry";

		public string Name;
		public List<VLine> Lines = new List<VLine>();
		public List<VEntry> Entries = new List<VEntry>();
		public List<Object> OrderedData = new List<Object>(0);

		public VEntry()
		{
		} // constructor
		public VEntry(string sName)
		{
			Name = sName;
		} // constructor

		// Parse the vCard 1.0 data into our data objects
		public int Parse(List<string> listLines, int iStartIndex, string sVersion)
		{
			int iIndex = 0;
			int iCount = listLines.Count;
			VLine line = null;
			string sEntryName = null;
			VEntry entry = null;
			int iReturn = -1;

			try
			{
				iIndex = iStartIndex;
				for (; iIndex < iCount; iIndex++)
				{
					line = new VLine();
					iReturn = line.ParseLine(listLines, iIndex, sVersion);
					if (iReturn == -1) // no more lines?
					{
						// A failed first line aborts; a failed later line is skipped.
						if (sEntryName == null)
						{
							break;
						}
						else
						{
							continue;
						}
					}
					iIndex = iReturn;

					// The first BEGIN names this entry; any later BEGIN starts a nested entry.
					if (line.Name.Equals("BEGIN", StringComparison.InvariantCultureIgnoreCase) && sEntryName == null)
					{
						// test for BEGIN:VCALENDAR
						sEntryName = line.Value;
						Name = line.Value;
					}
					else if (line.Name.Equals("END", StringComparison.InvariantCultureIgnoreCase) && line.Value.Equals(sEntryName, StringComparison.InvariantCultureIgnoreCase))
					{
						// found the matching END: - we are done at the end of this entry!
						break;
					}
					else if (line.Name.Equals("BEGIN", StringComparison.InvariantCultureIgnoreCase) && sEntryName != null)
					{
						// BEGIN: again - so, add it to our subentry list
						entry = new VEntry();
						// Resumes after the child's END line, so the child's lines are not reread
						// here.
						iIndex = entry.Parse(listLines, iIndex, sVersion);
						if (iIndex == -1)
							break;

						Entries.Add(entry);
						OrderedData.Add(entry);
					}
					else
					{
						// The first VERSION line seen decides how later values are decoded, so it
						// must come before the lines it affects.
						if (sVersion == null && line.Name.Equals("VERSION", StringComparison.InvariantCultureIgnoreCase))
						{
							sVersion = line.Value;
						}

						Lines.Add(line);
						OrderedData.Add(line);
					}
				}
			}
			catch (Exception e)
			{
				Log.e(TAG, "Parse()", e);
				iIndex = -1;
			}
			return iIndex;
		} // IntializeFromVCal

		// Retrieves the first line with the supplied name
		public VLine GetLine(string sName)
		{
			int iIndex = 0;
			int iCount = 0;
			bool fFound = false;
			VLine line = null;

			iCount = Lines.Count;
			for (iIndex = 0; iIndex < iCount; iIndex++)
			{
				line = Lines[iIndex];
				if (line.Name.Equals(sName, StringComparison.InvariantCultureIgnoreCase))
				{
					fFound = true;
					break;
				}
			}

			if (!fFound)
				line = null;

			return line;
		}

		// Retreives the first child entry with the supplied name
		public VEntry GetEntry(string sName)
		{
			int iIndex = 0;
			int iCount = 0;
			bool fFound = false;
			VEntry entry = null;

			iCount = Entries.Count;
			for (iIndex = 0; iIndex < iCount; iIndex++)
			{
				entry = Entries[iIndex];
				if (entry.Name.Equals(sName, StringComparison.InvariantCultureIgnoreCase))
				{
					fFound = true;
					break;
				}
			}

			if (!fFound)
				entry = null;

			return entry;
		} // GetEntry

		// Adds an entry
		public void Add(VEntry entry)
		{
			Entries.Add(entry);
			OrderedData.Add(entry);
		} // Add

		// Adds a line
		public void Add(VLine line)
		{
			Lines.Add(line);
			OrderedData.Add(line);
		} // Add

		// Returns the calendar entries as a VCal string stream
		public string ToVCalString()
		{
			string sStream = "";
			int iCount = 0;
			int iIndex = 0;
			VEntry entry = null;
			VLine line = null;
			Object item = null;

			// Children are joined with CRLF and the result has no trailing newline, so nested
			// output can be concatenated directly.
			sStream = "BEGIN:" + Name;
			iCount = OrderedData.Count;
			for (iIndex = 0; iIndex < iCount; iIndex++)
			{
				if (!sStream.EndsWith("\r\n"))
					sStream += "\r\n";
				item = OrderedData[iIndex];

				if (item is VEntry)
				{
					entry = (VEntry)item;
					sStream += entry.ToVCalString();
				}
				else if (item is VLine)
				{
					line = (VLine)item;
					sStream += line.ToVCalString();
				}
			}
			sStream += "\r\nEND:" + Name;

			return sStream;
		} // ToVCalString
	} // class VEntry
} // namespace QuaviRex.Helpers
