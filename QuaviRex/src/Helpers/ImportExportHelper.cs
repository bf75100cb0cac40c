/*
 * Converts between database rows and CSV text, using a list of field mappings that pairs each
 * database column with a CSV header name and a value format. Export reads each row of a DataTable
 * field by field, turns every value into text through a converter or the field's format type,
 * normalises line breaks and passes the rows to CSVParser. Import parses CSV text, binds each
 * header to the first matching field, and builds one dictionary per data row keyed by database
 * column name. Date and time values move as Int64 numbers converted through BaseTable.ToDateTime,
 * with zero meaning no value in both directions. Export changes the field list it is given,
 * removing unusable fields and renaming duplicate headers, so a caller that reuses the list sees
 * those changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using QuaviRex.Database;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Holds no state of its own; Export and Import are static and share only the nested FieldInfo
    /// and FieldFormatType types.
    /// </summary>
    public class ImportExportHelper
    {
        private const string TAG = "ImportExportHelper";

        /// <summary>
        /// Chooses how a column's value is turned into text and back when no converter is set; the
        /// date and time members act on export only when the column value is an Int64, and on
        /// import they always produce an Int64, using 0 for an empty or unparseable cell.
        /// </summary>
        public enum FieldFormatType
        {
            String,
            DateUtc,
            DateLocal,
            DateTimeUtc,
            DateTimeLocal,
            DateNoonUtc,
            Number,
            TrueFalse,
            TimeUtc,
            TimeLocal,
            DateContact,
        }

        /// <summary>
        /// One column mapping: Export reads DBName (and DBName2) from a row and writes the result
        /// under OutputName, while Import accepts a header equal to OutputName, DBName or any
        /// alternate name and stores the value under DBName.
        /// </summary>
        public class FieldInfo
        {
            public string OutputName;
            public string DBName;
            /// <summary>
            /// Second column read together with DBName and passed with it to MultiConverter; on
            /// import it receives the converter's second output.
            /// </summary>
            public string DBName2;
            public FieldFormatType FormatType;
            /// <summary>
            /// Converter is tried before MultiConverter, and both before FormatType, in Export as
            /// well as Import.
            /// </summary>
            public IValueConverter Converter;
            public IMultiValueConverter MultiConverter;
            /// <summary>
            /// Stays null until the constructor adds a name; names here are matched
            /// case-insensitively by IsAlternateName.
            /// </summary>
            public List<string> AlternateNames;
            public bool Hidden;
            /// <summary>
            /// Export prefixes this field's text with "DPC_".
            /// </summary>
            public bool IsIDField;

            /// <summary>
            /// The output name falls back to the database name, and an underscore form of every
            /// spaced name is added as an alternate so headers written either way match on import.
            /// </summary>
            public FieldInfo(string sDBName, FieldFormatType formatType = FieldFormatType.String, string sOutputName = null, IValueConverter converter = null, string[] sAlternateNames = null, bool bHidden = false, bool bIsIDField = false)
            {
                DBName = sDBName;
                // Both null and "" count as absent, so FieldInfo("Title") gets OutputName "Title".
                if (string.IsNullOrEmpty(sOutputName))
                {
                    OutputName = sDBName;
                }
                else
                {
                    OutputName = sOutputName;
                }
                FormatType = formatType;
                Converter = converter;
                Hidden = bHidden;
                IsIDField = bIsIDField;

                // For example, OutputName "Due Date" adds the alternate "Due_Date"; the name
                // itself is not stored here because Import compares OutputName directly.
                if(OutputName.Contains(" "))
                {
                    if (AlternateNames == null)
                    {
                        AlternateNames = new List<string>();
                    }
                    AlternateNames.Add(OutputName.Replace(" ", "_"));
                }

                if(sAlternateNames != null)
                {
                    if (AlternateNames == null)
                    {
                        AlternateNames = new List<string>();
                    }

                    // Each given name is kept, and a spaced name gains an underscore twin, so
                    // ["Start Time"] yields "Start Time" and "Start_Time".
                    foreach (var sName in sAlternateNames)
                    {
                        AlternateNames.Add(sName);
                        if (sName.Contains(" "))
                        {
                            AlternateNames.Add(sName.Replace(" ", "_"));
                        }
                    }
                }
            }

            /// <summary>
            /// Chains to the first constructor with no single converter, so MultiConverter is the
            /// converter that applies; IsIDField is not passed and keeps its default of false.
            /// </summary>
            public FieldInfo(string sDBName, string sDBName2, FieldFormatType formatType = FieldFormatType.String, string sOutputName = null, IMultiValueConverter converter = null, string[] sAlternateNames = null, bool bHidden = false)
            :this(sDBName, formatType, sOutputName, null, sAlternateNames, bHidden)
            {
                MultiConverter = converter;
                DBName2 = sDBName2;
            }

            /// <summary>
            /// Compares against AlternateNames only, not OutputName or DBName, ignoring case under
            /// the invariant culture; null, empty or whitespace input and a field with no
            /// alternates both give false.
            /// </summary>
            public bool IsAlternateName(string sName)
            {
                if(string.IsNullOrWhiteSpace(sName))
                {
                    return false;
                }

                bool bIsAlternateName = false;

                if(AlternateNames != null && AlternateNames.Count > 0)
                {
                    foreach(var sAlternateName in AlternateNames)
                    {
                        if(string.Equals(sName, sAlternateName, StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            bIsAlternateName = true;
                            break;
                        }
                    }
                }

                return bIsAlternateName;
            }

            /// <summary>
            /// For example, a field built as ("Title", Number) prints "Title [Title] [Number]".
            /// </summary>
            public override string ToString()
            {
                return OutputName + " [" + DBName + "] [" + this.FormatType.ToString() + "]";
            }
        }

        /// <summary>
        /// Returns the whole table as one CSV string with a header row, or null when there are no
        /// rows or no fields; each cell's text comes from the first matching branch below.
        /// </summary>
        public static string Export(System.Data.DataTable records, List<FieldInfo> listFields)
        {
            if(records == null || records.Rows.Count == 0)
            {
                Log.e(TAG, "Export() Invalid record list");
                return null;
            }

            if(listFields == null || listFields.Count == 0)
            {
                Log.e(TAG, "Export() Invalid field list");
                return null;
            }

            object oValue = null;
            object oValue2 = null;
            string sFieldValue = null;
            // The current UI culture is handed to every converter call, so converter output can
            // differ between user language settings.
            var converterCulture = System.Globalization.CultureInfo.CurrentUICulture;
            List<string> listRowValues = null;
            CSVParser csv = new CSVParser();
            // Text written for TrueFalse fields; Import accepts these back case-insensitively.
            var sTrue = "True";
            var sFalse = "False";
            
            // Validate that list fields are actually supported in the record list,
            // removing any fields that aren't
            for(int i = listFields.Count - 1; i >= 0; i--)
            {
                // Walking from the end means RemoveAt never shifts an unvisited item into the
                // current index; entries are removed from the caller's own list, and only DBName
                // is checked, not DBName2.
                if(records.Columns.Contains(listFields[i].DBName) == false)
                {
                    listFields.RemoveAt(i);
                }
            }

            Log.d(TAG, "Export() Exporting " + listFields.Count + " fields");

            // Create headers
            foreach (var field in listFields)
            {
                if (field != null)
                {
                    // A negative result is taken as a duplicate name, and numbered suffixes are
                    // tried from 2 upward, so a second "Notes" header becomes "Notes (2)" and a
                    // third becomes "Notes (3)".
                    if (csv.AddHeader(field.OutputName, "") < 0)
                    {
                        Log.d(TAG, "Export() Duplicate header name detected (" + field.OutputName + "), altering name");
                        var bFoundNewOutputName = false;
                        var iAttempt = 2;
                        while (bFoundNewOutputName == false)
                        {
                            string sNewOutputName = field.OutputName + " (" + iAttempt + ")";
                            if (csv.HasHeader(sNewOutputName) == false)
                            {
                                // The new name is written back into the FieldInfo, so the caller's
                                // field keeps the suffixed name after Export returns.
                                field.OutputName = sNewOutputName;
                                csv.AddHeader(field.OutputName, "");
                                Log.d(TAG, "Export() Using new column name: " + field.OutputName);
                                bFoundNewOutputName = true;
                            }
                            else
                            {
                                iAttempt++;
                            }
                        }
                    }
                }
            }

            Log.d(TAG, "Export() Done building headers, RecordCount=" + records.Rows.Count);

            // Create records
            foreach (System.Data.DataRow row in records.Rows)
            {
                if (row != null)
                {
                    // A fresh list per row, so values are added in listFields order and line up
                    // with the headers built above.
                    listRowValues = new List<string>();

                    foreach (var field in listFields)
                    {
                        if (field != null && records.Columns.Contains(field.DBName) == true)
                        {
                            try
                            {
                                // Get field value
                                oValue = row[field.DBName];
                                // DBName2 is not checked against the table's columns; if reading
                                // it throws, the catch below turns the whole cell into "".
                                oValue2 = string.IsNullOrWhiteSpace(field.DBName2) == false ? row[field.DBName2] : null;

                                // Convert field value to string
                                if (oValue != null && oValue is System.DBNull == false)
                                {
                                    // Branch order matters: a converter wins over every format
                                    // type, and the format branches match on both the runtime type
                                    // and FormatType, so an Int32 column marked as a date falls
                                    // through to the final ToString.
                                    if (field.Converter != null)
                                    {
                                        // A converter result that is not a string becomes null
                                        // here and "" after the null check below.
                                        sFieldValue = field.Converter.Convert(oValue, typeof(string), null, converterCulture) as string;
                                    }

                                    else if(field.MultiConverter != null)
                                    {
                                        sFieldValue = field.MultiConverter.Convert(new object[] { oValue, oValue2 }, typeof(string), null, converterCulture) as string;
                                    }

                                    else if (oValue is string && field.FormatType == FieldFormatType.DateContact)
                                    {
                                        // Contact dates are stored as text; a value the parser
                                        // turns into DateTime.MinValue is written as an empty
                                        // cell.
                                        DateTime date = QuaviRex.Database.Contacts.ConvertBirthdayAnniversary(oValue as string);
                                        if(date != DateTime.MinValue)
                                        {
                                            sFieldValue = DateTimeFormatter.DateCL(date);
                                        }
                                        else
                                        {
                                            sFieldValue = "";
                                        }
                                    }

                                    else if (oValue is string)
                                    {
                                        sFieldValue = oValue as string;
                                    }

                                    else if (oValue is System.Int64 && field.FormatType == FieldFormatType.Number)
                                    {
                                        sFieldValue = ((Int64)oValue).ToString();
                                    }

                                    else if (oValue is System.Int32 && field.FormatType == FieldFormatType.Number)
                                    {
                                        int iValue = (int)oValue;
                                        sFieldValue = iValue.ToString();
                                    }

                                    else if (oValue is System.Int64 && field.FormatType == FieldFormatType.TrueFalse)
                                    {
                                        // Only exactly 1 becomes "True"; 0, 2 or -1 all become
                                        // "False".
                                        sFieldValue = (((Int64)oValue) == 1) ? sTrue : sFalse;
                                    }

									else if (oValue is System.Int32 && field.FormatType == FieldFormatType.TrueFalse)
									{
										sFieldValue = (((Int32)oValue) == 1) ? sTrue : sFalse;
									}

									else if (oValue is System.Int64 && field.FormatType == FieldFormatType.DateUtc)
                                    {
                                        // A stored 0 means no date and gives an empty cell rather
                                        // than the date that 0 would convert to.
                                        if ((Int64)oValue != 0)
                                        {
                                            sFieldValue = DateTimeFormatter.DateCL(BaseTable.ToDateTime((Int64)oValue));
                                        }
                                        else
                                        {
                                            sFieldValue = "";
                                        }
                                    }

									else if (oValue is System.Int64 && field.FormatType == FieldFormatType.DateLocal)
									{
										if ((Int64)oValue != 0)
										{
											// The converted value is shifted with ToLocalTime
											// before formatting, so the written day follows the
											// machine's time zone.
											sFieldValue = DateTimeFormatter.DateCL(BaseTable.ToDateTime((Int64)oValue).ToLocalTime());
										}
										else
										{
											sFieldValue = "";
										}
									}

									else if (oValue is System.Int64 && field.FormatType == FieldFormatType.DateTimeUtc)
                                    {
                                        if ((Int64)oValue != 0)
                                        {
                                            sFieldValue = DateTimeFormatter.DateTimeCL(BaseTable.ToDateTime((Int64)oValue));
                                        }
                                        else
                                        {
                                            sFieldValue = "";
                                        }
                                    }

									else if (oValue is System.Int64 && field.FormatType == FieldFormatType.DateTimeLocal)
									{
										if ((Int64)oValue != 0)
										{
											sFieldValue = DateTimeFormatter.DateTimeCL(BaseTable.ToDateTime((Int64)oValue).ToLocalTime());
										}
										else
										{
											sFieldValue = "";
										}
									}

									else if (oValue is System.Int64 && field.FormatType == FieldFormatType.DateNoonUtc)
                                    {
                                        if ((Int64)oValue != 0)
                                        {
                                            // Only the day of the converted value is kept and
                                            // rebuilt as local midnight, so the written date is
                                            // the same day whatever the time zone; the hour part
                                            // is discarded.
                                            DateTime dt = BaseTable.ToDateTime((Int64)oValue);
                                            dt = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, 0, DateTimeKind.Local);
                                            sFieldValue = DateTimeFormatter.DateCL(dt);
                                        }
                                        else
                                        {
                                            sFieldValue = "";
                                        }
                                    }

                                    else if (oValue is System.Int64 && field.FormatType == FieldFormatType.TimeUtc)
                                    {
                                        if ((Int64)oValue != 0)
                                        {
                                            sFieldValue = DateTimeFormatter.TimeCL(BaseTable.ToDateTime((Int64)oValue));
                                        }
                                        else
                                        {
                                            sFieldValue = "";
                                        }
                                    }

									else if (oValue is System.Int64 && field.FormatType == FieldFormatType.TimeLocal)
									{
										if ((Int64)oValue != 0)
										{
											sFieldValue = DateTimeFormatter.TimeCL(BaseTable.ToDateTime((Int64)oValue).ToLocalTime());
										}
										else
										{
											sFieldValue = "";
										}
									}

									else
                                    {
                                        // Catches every type not matched above, for example a
                                        // Double, an Int64 marked String, or an Int32 marked as a
                                        // date, which is written as its raw number.
                                        sFieldValue = oValue.ToString();
                                    }

                                    if(sFieldValue == null)
                                    {
                                        sFieldValue = "";
                                    }
                                    // Every line break style is first turned into "\n", trailing
                                    // breaks are removed, and all remaining breaks become "\r\n";
                                    // "a\rb\n\n" therefore ends as "a\r\nb".
                                    sFieldValue = sFieldValue.Replace("\r\n", "\n");
                                    sFieldValue = sFieldValue.Replace("\r", "\n");
                                    while(sFieldValue.EndsWith("\n"))
                                    {
                                        sFieldValue = sFieldValue.Substring(0, sFieldValue.Length - 1);
                                    }
                                    sFieldValue = sFieldValue.Replace("\n", "\r\n");

                                    // When enabled, HTML is stripped from every exported field,
                                    // not only note fields.
                                    if (Product.IsHTMLNoteSupported == true)
                                    {
                                        sFieldValue = HtmlHelper.StripHTML(sFieldValue);
                                    }
                                }
                                else
                                {
                                    // A null or DBNull primary value gives "" without calling any
                                    // converter, even when DBName2 holds a value.
                                    sFieldValue = "";
                                }
                            }
                            catch (Exception ex)
                            {
                                // A read or conversion failure empties this cell only, so the row
                                // still has one cell per header.
                                Log.e(TAG, "Export() Failed reading record field: " + field.DBName, ex);
                                sFieldValue = "";
                            }

                            // Applied after the try block, so a failed read or an empty ID is
                            // still written as "DPC_".
                            if(field.IsIDField == true)
                            {
                                sFieldValue = "DPC_" + sFieldValue;
                            }
                            listRowValues.Add(sFieldValue);
                        }
                    }

                    // Only logged; the row is still added as it is.
                    if(listRowValues.Count > listFields.Count)
                    {
                        Log.e(TAG, "Export() Row has more fields than header (Row " + csv.Count + ", " + listRowValues.Count + " vs " + listFields.Count + ")");
                    }


                    csv.AddRow(listRowValues);
                }
            }
            Log.d(TAG, "Export() Done building records");

            // Fields are separated by commas and rows end with "\r\n".
            return csv.ToTableString(",", "\r\n", true);
        }

        /// <summary>
        /// Returns one dictionary per CSV data row, keyed by DBName and DBName2; when the text does
        /// not parse, the list comes back empty rather than null.
        /// </summary>
        public static List<System.Collections.Generic.Dictionary<string, object>> Import(string sData, List<FieldInfo> listFields)
        {
            List<System.Collections.Generic.Dictionary<string, object>> _listRecords = new List<Dictionary<string, object>>();
            System.Collections.Generic.Dictionary<string, object> dictRecord = null;
            CSVParser csv = new CSVParser();
            int iNumHeaders = 0;
            int i = 0;
            int iRecordCount = 0;
            int iRecordCnt = 0;
            List<FieldInfo> listHeaders = new List<FieldInfo>();
            string sColData = null;
            object oValue = null;
            object oValue2 = null;
            var converterCulture = System.Globalization.CultureInfo.CurrentUICulture;
            bool bFound = false;

            if (csv.ParseData(sData))
            {
                // The first parsed row becomes the header names, so csv.Rows holds only data rows
                // after this call.
                csv.MakeFirstRowHeaders();

                iNumHeaders = csv.Headers.Count;
                // Builds listHeaders with exactly one entry per CSV column, so listHeaders[i] is
                // the field for column i.
                for (i = 0; i < iNumHeaders; i++)
                {
                    bFound = false;
                    foreach (FieldInfo field in listFields)
                    {
                        // The first field in listFields that matches wins, with no case
                        // sensitivity; a header "due_date" matches a field whose OutputName is
                        // "Due Date" through its underscore alternate.
                        if (field.OutputName.Equals(csv.Headers[i], StringComparison.InvariantCultureIgnoreCase) || field.DBName.Equals(csv.Headers[i], StringComparison.InvariantCultureIgnoreCase) || field.IsAlternateName(csv.Headers[i]))
                        {
                            listHeaders.Add(field);
                            bFound = true;
                            break;
                        }
                    }

                    if (!bFound)
                    {
                        // The null placeholder keeps the column indexes aligned and causes that
                        // column to be skipped for every row.
                        listHeaders.Add(null);
                        Log.d(TAG, "Import() unsupported field: " + csv.Headers[i]);
                    }
                }

                iRecordCount = csv.Rows.Count;
                foreach (List<string> record in csv.Rows)
                {
                    // Logs progress once every ten rows, at rows 0, 10, 20 and so on.
                    if (iRecordCnt % 10 == 0)
                    {
                        Log.d(TAG, "Import() " + iRecordCnt + " of " + iRecordCount);
                    }
                    iRecordCnt++;
                    // A row whose headers all went unmatched still adds an empty dictionary.
                    dictRecord = new Dictionary<string, object>();
                    for (i = 0; i < iNumHeaders; i++)
                    {
                        FieldInfo field = listHeaders[i];
                        if (field != null)
                        {
                            oValue = null;
                            oValue2 = null;
                            // A row with fewer cells than there are headers reads its missing
                            // cells as empty.
                            sColData = i < record.Count ? record[i] : "";

                            if (field.Converter != null)
                            {
                                // The converter receives the raw cell text, and whatever it
                                // returns is stored as it is.
                                oValue = field.Converter.ConvertBack(sColData, typeof(object), null, converterCulture);
                            }

                            else if(field.MultiConverter != null)
                            {
                                // The first returned value goes to DBName and the second to
                                // DBName2; a null or short array leaves the missing ones null.
                                object[] oValues = field.MultiConverter.ConvertBack(sColData, new Type[] { typeof(object), typeof(object) }, null, converterCulture);
                                oValue = (oValues != null && oValues.Length > 0) ? oValues[0] : null;
                                oValue2 = (oValues != null && oValues.Length > 1) ? oValues[1] : null;
                            }

                            else if (field.FormatType == FieldFormatType.String)
                            {
                                oValue = sColData;
                            }

                            else if (field.FormatType == FieldFormatType.Number)
                            {
                                // TryParse sets the value to 0 when it fails, so "", "12.5" or
                                // "abc" are all stored as 0.
                                Int64 _nValue = 0;
                                Int64.TryParse(sColData, out _nValue);
                                oValue = _nValue;
                            }

                            else if (field.FormatType == FieldFormatType.TrueFalse)
                            {
                                // "True", "Yes", "T", "Y" and "1" in any case give 1, and anything
                                // else, including an empty cell, gives 0.
                                if (string.Equals(sColData, "True", StringComparison.InvariantCultureIgnoreCase) || string.Equals(sColData, "Yes", StringComparison.InvariantCultureIgnoreCase) || string.Equals(sColData, "T", StringComparison.InvariantCultureIgnoreCase) || string.Equals(sColData, "Y", StringComparison.InvariantCultureIgnoreCase) || string.Equals(sColData, "1", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    oValue = (Int64)1;
                                }
                                else
                                {
                                    oValue = (Int64)0;
                                }
                            }

                            else if (field.FormatType == FieldFormatType.DateUtc || field.FormatType == FieldFormatType.DateTimeUtc || field.FormatType == FieldFormatType.DateTimeLocal || field.FormatType == FieldFormatType.DateNoonUtc || field.FormatType == FieldFormatType.TimeUtc || field.FormatType == FieldFormatType.DateLocal || field.FormatType == FieldFormatType.TimeLocal)
                            {
                                // Blank cells become 0, the same value Export writes as an empty
                                // cell.
                                if (string.IsNullOrWhiteSpace(sColData))
                                {
                                    oValue = (Int64)0;
                                }
                                else
                                {
                                    DateTime dt = DateTime.MinValue;
                                    try
                                    {
                                        // Date-and-time and noon fields use the full parser, time
                                        // fields the time parser, and plain date fields the date
                                        // parser.
                                        if (field.FormatType == FieldFormatType.DateTimeUtc || field.FormatType == FieldFormatType.DateNoonUtc || field.FormatType == FieldFormatType.DateTimeLocal)
                                        {
                                            dt = DateTimeFormatter.ParseDateTimeCL(sColData);
                                        }
                                        else if(field.FormatType == FieldFormatType.TimeUtc || field.FormatType == FieldFormatType.TimeLocal)
                                        {
                                            dt = DateTimeFormatter.ParseTimeCL(sColData);
                                        }
                                        else if (field.FormatType == FieldFormatType.DateUtc || field.FormatType == FieldFormatType.DateLocal)
                                        {
                                            dt = DateTimeFormatter.ParseDateCL(sColData);
                                        }
                                    }
                                    catch (FormatException)
                                    {
                                        // Only a FormatException falls back to the general parser;
                                        // if that also fails, dt stays DateTime.MinValue and
                                        // becomes 0 below.
                                        DateTime.TryParse(sColData, out dt);
                                    }

                                    if (dt != DateTime.MinValue)
                                    {
                                        // Only DateTimeLocal is converted to UTC here; the other
                                        // Local formats are stored as parsed.
                                        if (field.FormatType == FieldFormatType.DateTimeLocal)
                                        {
                                            dt = dt.ToUniversalTime();
                                        }

                                        if (field.FormatType == FieldFormatType.DateNoonUtc)
                                        {
                                            // The parsed day is pinned to 12:00:00 UTC, and the
                                            // parsed time of day is dropped.
                                            dt = new DateTime(dt.Year, dt.Month, dt.Day, 12, 0, 0, 0, DateTimeKind.Utc);
                                        }

                                        // The result must be an Int64, because the merge check
                                        // below casts oValue to Int64.
                                        oValue = BaseTable.ToDateTime(dt, true);
                                    }
                                    else
                                    {
                                        oValue = (Int64)0;
                                    }
                                }

                                // When another column already put a non-zero date into the same
                                // DBName, the two are merged: time formats take the earlier day
                                // with the new time, and date formats take the new day with the
                                // earlier time. A date column followed by a time column for one
                                // DBName therefore yields that day at that time, in either column
                                // order.
                                if(dictRecord.ContainsKey(field.DBName) && dictRecord[field.DBName] is Int64)
                                {
                                    Int64 nPreviousValue = (Int64)dictRecord[field.DBName];
                                    if(nPreviousValue != 0 && (Int64)oValue != 0)
                                    {
                                        DateTime dtPrevious = BaseTable.ToDateTime(nPreviousValue);
                                        DateTime dtNewValue = BaseTable.ToDateTime((Int64)oValue);
                                        if (field.FormatType == FieldFormatType.TimeUtc)
                                        {
                                            dtNewValue = new DateTime(dtPrevious.Year, dtPrevious.Month, dtPrevious.Day, dtNewValue.Hour, dtNewValue.Minute, dtNewValue.Second, 0, DateTimeKind.Utc);
                                        }
                                        else if (field.FormatType == FieldFormatType.TimeLocal)
                                        {
                                            dtNewValue = new DateTime(dtPrevious.Year, dtPrevious.Month, dtPrevious.Day, dtNewValue.Hour, dtNewValue.Minute, dtNewValue.Second, 0, DateTimeKind.Local);
                                        }
                                        else if (field.FormatType == FieldFormatType.DateUtc)
                                        {
                                            dtNewValue = new DateTime(dtNewValue.Year, dtNewValue.Month, dtNewValue.Day, dtPrevious.Hour, dtPrevious.Minute, dtPrevious.Second, 0, DateTimeKind.Utc);
                                        }
                                        else if(field.FormatType == FieldFormatType.DateLocal)
                                        {
                                            dtNewValue = new DateTime(dtNewValue.Year, dtNewValue.Month, dtNewValue.Day, dtPrevious.Hour, dtPrevious.Minute, dtPrevious.Second, 0, DateTimeKind.Local);
                                        }
                                        oValue = BaseTable.ToDateTime(dtNewValue);
                                        // Clearing the old entry lets the keep-existing rule below
                                        // store the merged value, since it only replaces null or
                                        // empty-string entries.
                                        dictRecord[field.DBName] = null;
                                    }
                                }
                            }

                            else if (field.FormatType == FieldFormatType.DateContact)
                            {
                                if (string.IsNullOrWhiteSpace(sColData))
                                {
                                    oValue = "";
                                }
                                else
                                {
                                    DateTime dt = DateTime.MinValue;
                                    try
                                    {
                                        // A dash at index 4 or later, as in a year-first
                                        // "yyyy-MM-dd" value, goes to the date parser; other text
                                        // goes to the general parser, and any exception also falls
                                        // back to it.
                                        if (sColData.IndexOf("-") >= 4)
                                        {
                                            dt = DateTimeFormatter.ParseDateCL(sColData);
                                        }
                                        else
                                        {
                                            if(DateTime.TryParse(sColData, out dt) == false)
                                            {
                                                Log.d(TAG, "Import() failed to parse date: " + sColData);
                                            }
                                        }
                                    }
                                    catch(Exception)
                                    {
                                        if(DateTime.TryParse(sColData, out dt) == false)
                                        {
                                            Log.d(TAG, "Import() failed to parse date: " + sColData);
                                        }
                                    }

                                    // When both parsers fail, DateTime.MinValue is passed on
                                    // unchanged.
                                    oValue = QuaviRex.Database.Contacts.ConvertBirthdayAnniversary(dt);
                                }
                            }

                            else
                            {
                                oValue = null;
                            }

                            // Multiple fields could be mapped to the same DB field; keep the pre-existing value unless it is empty
                            if (dictRecord.ContainsKey(field.DBName))
                            {
                                // An existing Int64 0 is neither null nor an empty string, so a
                                // later column mapped to the same DBName cannot replace it.
                                if (dictRecord[field.DBName] == null || (dictRecord[field.DBName] is string && string.IsNullOrEmpty(dictRecord[field.DBName] as string)))
                                {
                                    dictRecord[field.DBName] = oValue;
                                }
                            }
                            else
                            {
                                dictRecord[field.DBName] = oValue;
                            }

                            // Unlike DBName, the second column is always overwritten, so the last
                            // matching column wins.
                            if (string.IsNullOrWhiteSpace(field.DBName2) == false)
                            {
                                dictRecord[field.DBName2] = oValue2;
                            }
                        }
                    }

                    _listRecords.Add(dictRecord);
                }
            }

            return _listRecords;
        }
    }
}
