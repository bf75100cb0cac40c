using System;
using System.Data;
using System.Collections.Generic;
using System.Text;


namespace QuaviRex.Helpers
{
    /// <summary>
    /// Parses delimited text into rows of string fields, optionally splitting off a header row, and
    /// writes tables back out.
    /// </summary>
    public class CSVParser
    {
        private const string TAG = "CSVParser";
        List<string> m_arrayHeaders = new List<string>();
        List<List<string>> m_arrayData = new List<List<string>>();
        public IReadOnlyList<List<string>> Rows => m_arrayData;

        public bool ParseData(string sData)
        {
            return ParseData(sData, null);
        }

        // Returns true if data or headers were found and all records are consistent
        public bool ParseData(string sData, string[] sExpectedHeaders, char cFieldDelimiter = ',')
        {
            if (sData == null || sData.Length == 0)
            {
                Log.d(TAG, "parseData() failed, no data available");
                return false;
            }

            string[] arrayLines = null;
            List<string> arrayLineData = null;
            string sBuf = null;
            int iStart = 0;
            int iEnd = 0;
            int i = 0;
            char c = '\0';
            char cLast = '\0';
            bool bInQuotes = false;

            // Previous results are cleared first, so a failed parse still replaces any earlier
            // table.
            m_arrayData.Clear();
            m_arrayHeaders.Clear();
            bool bSuccess = false;
            bool bJustAddedComma = false;
            
            // All line breaks become "\n" before scanning, so a quoted field that contained "\r\n"
            // comes back with "\n" only.
            sData = sData.Replace("\r\n", "\n");
            sData = sData.Replace("\r", "\n");

          
            arrayLines = Utility.StringToArray(sData, "\n");
            if(arrayLines != null && arrayLines.Length > 0)
            {
                // Tab is chosen only when the first line has no instance of the requested
                // delimiter but does contain a tab.
                if(arrayLines[0].IndexOf(cFieldDelimiter) < 0 && arrayLines[0].IndexOf('\t') >= 0)
                {
                    // auto detect, is this tab delimited?
                    cFieldDelimiter = '\t';
                }
            }
            arrayLines = null;

            int iDataLength = sData.Length;

            // Each pass of this loop reads one record; the inner loop stops after an unquoted "\n"
            // with i already past it.
            while (i < iDataLength && i >= 0)
            {
                arrayLineData = new List<string>();
                sBuf = "";
                iStart = i;
                iEnd = iDataLength;
                for (; i < iEnd; i++)
                {
                    cLast = c;
                    c = sData[i];
                    if (c == '"')
                    {
                        // A quote counts as syntax only at the start of a field or while inside
                        // quotes; elsewhere it is kept as literal text, e.g. ab"c stays ab"c.
                        if (
                                (cLast == 0 || cLast == cFieldDelimiter || sBuf.Length == 0) // first character of a field
                                || 
                                bInQuotes // omit using isInQuote above check for end quotes not immediatly followed by comma
                            )
                        {


                            // A doubled quote inside quotes adds one literal quote; at the start of
                            // a field a quote opens the field first, so """a" gives "a and "" is
                            // an empty field.
                            if (bInQuotes && i + 1 < iEnd && sData[i + 1] == '\"')
                            {
                                // this is a escaped quote
                                sBuf += '\"';
                                i += 1;
                                bJustAddedComma = false;
                                continue;
                            }
                            else if (bInQuotes == false)
                            {
                                bInQuotes = true;
                            }
                            else if (bInQuotes == true)
                            {
                                bInQuotes = false;
                            }
                            // A quote adds no text, so a field begun by a delimiter stays pending
                            // even when it is an empty quoted field, as in x,"".
                            continue;
                        }
                    }

                    if (c == cFieldDelimiter)
                    {
                        if (!bInQuotes)
                        {
                            // A field that ended up as a lone quote character is stored as empty.
                            if (sBuf.Equals("\"", StringComparison.InvariantCultureIgnoreCase))
                            {
                                sBuf = "";
                            }
                            arrayLineData.Add(sBuf);
                            sBuf = "";
                            bJustAddedComma = true;
                        }
                        else
                        {
                            sBuf += c;
                            bJustAddedComma = false;
                        }
                    }
                    else if (c == '\n')
                    {
                        if (!bInQuotes)
                        {
                            i++;
                            break;
                        }
                        else
                        {
                            sBuf += c;
                            bJustAddedComma = false;
                        }
                    }
                    else
                    {
                        sBuf += c;
                        bJustAddedComma = false;
                    }
                }
                // A trailing delimiter still yields one last empty field, e.g. "a,b," gives three
                // fields.
                if (sBuf.Length > 0 || bJustAddedComma)
                {
                    if (sBuf.Equals("\"", StringComparison.InvariantCultureIgnoreCase))
                    {
                        sBuf = "";
                    }
                    arrayLineData.Add(sBuf);
                    sBuf = "";
                }
                // A line that is blank or only whitespace gives no record, so blank lines are
                // skipped.
                if (arrayLineData.Count == 1 && string.IsNullOrWhiteSpace(arrayLineData[0]))
                {
                    arrayLineData.RemoveAt(0);
                }
                if (arrayLineData.Count > 0)
                {
                    m_arrayData.Add(arrayLineData);
                }    
                
            }

            if (sExpectedHeaders != null)
            {
                VerifyHeaders(sExpectedHeaders);
            }

            if (m_arrayData.Count > 0 || m_arrayHeaders.Count > 0)
            {
                bSuccess = true;
            }

            if (bSuccess)
            {
                // The first record sets the expected column count; with headers already split off
                // that is the first data row.
                int iColumnCount = -1;

                // remove any empty column data from the end of the records
                foreach (List<string> arrayRecord in m_arrayData)
                {
                    if (iColumnCount == -1)
                    {
                        iColumnCount = arrayRecord.Count;
                    }
                    // One extra blank trailing field is dropped, e.g. a row of "a,b,c," matching a
                    // 3-column first row; two extra fields still fail the count check.
                    if (arrayRecord.Count == (iColumnCount + 1) &&
                        string.IsNullOrWhiteSpace(arrayRecord[arrayRecord.Count - 1]))
                    {
                        arrayRecord.RemoveAt(arrayRecord.Count - 1);
                    }
                }

                // verify that all records have the same number of columns
                foreach (List<string> arrayRecord in m_arrayData)
                {
                    if (iColumnCount == -1)
                    {
                        iColumnCount = arrayRecord.Count;
                    }

                    if (iColumnCount != arrayRecord.Count)
                    {
                        Log.d(TAG, "parseData() failed, some records do not have same number of columns (" + iColumnCount + " vs " + arrayRecord.Count+")");
                        Log.d(TAG, "Row: " + Utility.ListToString(arrayRecord, ","));
                        bSuccess = false;
                        break;
                    }
                }

                if (bSuccess && iColumnCount >= 0 &&
                    m_arrayHeaders.Count > 0 && iColumnCount != m_arrayHeaders.Count)
                {
                    Log.d(TAG, "parseData() failed, some columns do not have same number of header rows (" + iColumnCount + " vs " + m_arrayHeaders.Count + ")");
                    bSuccess = false;
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Headers are taken from the first row when any of its fields matches an expected name,
        /// case-insensitively; otherwise the expected names become headers only when their count
        /// equals the first row's width.
        /// </summary>
        public void VerifyHeaders(string[] sExpectedHeaders)
        {
            if (m_arrayHeaders == null)
            {
                m_arrayHeaders = new List<string>();
            }
            if (m_arrayHeaders.Count > 0)
            {
                Log.d(TAG, "verifyHeaders() already has headers set, ignoring");
                return;
            }

            if (m_arrayData != null && m_arrayData.Count > 0 &&
                 sExpectedHeaders != null && sExpectedHeaders.Length > 0)
            {
                List<string> arrayFirstRow = m_arrayData[0];
                int iFoundHeaderCount = 0;
                foreach (string sField in arrayFirstRow)
                {
                    foreach (string sExpected in sExpectedHeaders)
                    {
                        if(sField != null && sExpected != null && sExpected.Equals(sField, StringComparison.InvariantCultureIgnoreCase))
                        {
                            iFoundHeaderCount++;
                            break;
                        }
                    }
                }
                // A single matching field is enough to treat the whole first row as headers.
                if (iFoundHeaderCount > 0)
                {
                    m_arrayData.RemoveAt(0);
                    m_arrayHeaders.AddRange(arrayFirstRow);
                }
                // When the first row was the only row and was just removed, m_arrayData[0] throws
                // here.
                if (m_arrayHeaders.Count == 0 && sExpectedHeaders.Length == m_arrayData[0].Count)
                {
                    foreach (string sHeader in sExpectedHeaders)
                    {
                        m_arrayHeaders.Add(sHeader);
                    }
                }
            }
        }

        /// <summary>
        /// Case-insensitive lookup; -1 for an empty name, no headers or no match, and the first
        /// match wins with duplicates.
        /// </summary>
        public int IndexOfHeader(string sName)
        {
            if (sName == null || sName.Length == 0)
            {
                return -1;
            }
            if (m_arrayHeaders == null || m_arrayHeaders.Count == 0)
            {
                return -1;
            }
            int iCount = 0;
            int i = 0;
            int iIndex = -1;
            string sHeader = null;

            iCount = m_arrayHeaders.Count;
            for (i = 0; i < iCount; i++)
            {
                sHeader = m_arrayHeaders[i];
                if (sHeader != null && sHeader.Equals(sName, StringComparison.InvariantCultureIgnoreCase))
                {
                    iIndex = i;
                    break;
                }
            }
            return iIndex;
        }

        public List<string> GetRow(int iIndex)
        {
            if (m_arrayData == null || m_arrayData.Count == 0)
            {
                return null;
            }
            if (iIndex < 0 || iIndex >= m_arrayData.Count)
            {
                return null;
            }
            return m_arrayData[iIndex];
        }

        public int Count
        {
            get
            {
                if (m_arrayData == null)
                {
                    return 0;
                }
                return m_arrayData.Count;
            }
        }

        public List<string> Headers
        {
            get
            {
                return m_arrayHeaders;
            }
        }

        /// <summary>
        /// Existing headers always win; the first row is moved into headers only when none are set.
        /// </summary>
        public void MakeFirstRowHeaders()
        {
            if (m_arrayHeaders == null)
            {
                m_arrayHeaders = new List<string>();

            }
            if (m_arrayData == null || m_arrayData.Count == 0)
            {
                return;
            }
            if (m_arrayHeaders.Count > 0)
            {
                return; // have headers, use them and ignore any others
            }
            List<string> arrayList = null;

            arrayList = m_arrayData[0];
            m_arrayHeaders.AddRange(arrayList);
            m_arrayData.RemoveAt(0);
        }

        /// <summary>
        /// Adds the column to every row loaded so far with the default value; returns the new
        /// column index, or -1 if the name exists (case-sensitive, unlike IndexOfHeader).
        /// </summary>
        public int AddHeader(string sHeaderName, string sDefaultValue = "")
        {
            if (!Headers.Contains(sHeaderName))
            {
                Headers.Add(sHeaderName);
                foreach (List<string> arrayData in m_arrayData)
                {
                    arrayData.Add(sDefaultValue);
                }
            }
            else
            {
                return -1;
            }
            return Headers.Count - 1;
        }

        public bool HasHeader(string sHeaderName)
        {
            return Headers.Contains(sHeaderName);
        }

        // returns a TAB delimited value version of the record values
        //  with TAB, CR, LF encoded as \t, \n
        private string Encode(string sValue, bool bQuoteValues = false, string sFieldDelimiter = ",")
        {
            if (sValue == null)
            {
                return "";
            }

            if (!bQuoteValues)
            {
                // encode delemiter manually since tab is our record sep char
                // encode crlf manually since cr is our record sep char
                sValue = sValue.Replace("\t", "\\t");
                sValue = sValue.Replace("\r\n", "\n");
                sValue = sValue.Replace("\r", "\n");
                sValue = sValue.Replace("\n", "\\n");
            }
            sValue = sValue.Replace("\"", "\"\"");
            // A value holding the field delimiter or a quote is quoted, which ParseData reads back
            // as one field.
            if (!bQuoteValues && (sValue.Contains(sFieldDelimiter) || sValue.Contains("\"")))
            {
                sValue = "\"" + sValue + "\"";
            }
            return sValue;
        }

        /// <summary>
        /// Reverses Encode, but a value that held a literal backslash-n or backslash-t before
        /// encoding decodes to a real newline or tab.
        /// </summary>
        public static string Decode(string sValue, bool bQuoteValues = false)
        {
            if (string.IsNullOrEmpty(sValue))
            {
                return sValue;
            }

            if (!bQuoteValues)
            {
                // decode delemiter manually since tab is our record sep char
                // decode crlf manually since cr is our record sep char
                sValue = sValue.Replace("\\t", "\t");
                sValue = sValue.Replace("\\n", "\n");
            }
            sValue = sValue.Replace("\"\"", "\"");
            return sValue;
        }


        public string ToTableString(string sFieldDelimiter = ",", string sRecordDelimiter = "\r\n", bool bQuoteValues = false)
        {
            StringBuilder buf = new StringBuilder();

            int iColumnCount = 0;
            int iCount = 0;
            int iCountInRow = 0;

            // Headers is never null in practice, so the header line and record delimiter are
            // always written, even with no headers.
            if (Headers != null)
            {
                foreach (string sHeader in Headers)
                {
                    if (buf.Length > 0)
                    {
                        buf.Append(sFieldDelimiter);
                    }
                    // Header names are written through Encode, like the field values.
                    if (bQuoteValues)
                    {
                        buf.Append("\"");
                    }
                    buf.Append(Encode(sHeader, bQuoteValues, sFieldDelimiter));
                    if (bQuoteValues)
                    {
                        buf.Append("\"");
                    }
                }
                // always use the header count if we have headers
                iColumnCount = Headers != null ? Headers.Count : -1;

                buf.Append(sRecordDelimiter);

                foreach (List<string> arrRow in m_arrayData)
                {
                    if (iCount > 0)
                    {
                        buf.Append(sRecordDelimiter);
                    }
                    iCount++;
                    iCountInRow = 0;
                    foreach (string sField in arrRow)
                    {
                        if (iCountInRow > 0)
                        {
                            buf.Append(sFieldDelimiter);
                        }
                        iCountInRow++;
                        // Blank fields are left unquoted, so an empty value comes out as nothing
                        // between delimiters.
                        if (bQuoteValues && !string.IsNullOrWhiteSpace(sField))
                        {
                            buf.Append("\"");
                        }
                        buf.Append(Encode(sField, bQuoteValues, sFieldDelimiter));
                        if (bQuoteValues && !string.IsNullOrWhiteSpace(sField))
                        {
                            buf.Append("\"");
                        }
                    }
                    // Short rows are padded with empty fields up to the header count; longer rows
                    // are written in full.
                    while (iCountInRow < iColumnCount)
                    {
                        buf.Append(sFieldDelimiter);
                        iCountInRow++;
                    }
                }
            }

            return buf.ToString();
        }

        public void AddRow(List<string> row)
        {
            m_arrayData.Add(row);
        }

        /// <summary>
        /// Do not use if you plan on adding more rows or headers (adding them here will
        ///  will add them the DataTable columns but the Table's row count won't change,
        ///  but adding new values to a row via CSVParser will add the values to a row but
        ///  the new row will not be added to a used DataTable
        /// </summary>
        /// <returns></returns>
        public DataTable ToDataTable()
        {
            DataTable dt = new DataTable();
            foreach (string sHeader in m_arrayHeaders)
            {
                dt.Columns.Add(sHeader, typeof(string));
            }

            // Each value fills the next column by position; a row wider than the headers throws.
            foreach (List<string> arrData in Rows)
            {
                DataRow row = dt.NewRow();
                int i = 0;
                foreach (string sValue in arrData)
                {
                    row[i++] = sValue;
                }
                dt.Rows.Add(row);
            }

            return dt;
        }
    }
}
