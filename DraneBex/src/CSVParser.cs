using System;
using System.Collections.Generic;
using System.Text;

namespace DraneBex
{
/// <summary>
/// Holds one parsed table: an optional header list plus rows of string cells. Each ParseData call
/// clears both lists before filling them again.
/// </summary>
public class CSVParser
{
  const string TAG = "CSVParser";

  List<string> m_arrayHeaders = new List<string>();
  List<List<String>> m_arrayData = new List<List<String>>();
  
  /// <summary>
  /// Constructor
  /// </summary>
  public CSVParser()
  {
  }
  
  /// <summary>
  /// Parse data
  /// </summary>
  /// <param name="sData">Data</param>
  /// <returns>True if parsed</returns>
  public bool ParseData(string sData)
  {
    // Uses comma delimiting with no expected headers, so no header row is detected and every line,
    // including any header line, stays a data row.
    return ParseData(sData, null, ',');
  }

  /// <summary>
  /// Parse data according to field delimiter
  /// </summary>
  /// <param name="sData">Data</param>
  /// <param name="sExpectedHeaders">Expected Headers</param>
  /// <param name="cFieldDelimiter">Field Delimiter</param>
  /// <returns>True if parsed</returns>
  public bool ParseData(string sData, string[] sExpectedHeaders, char cFieldDelimiter = ',')
  {
    string[] arrayLines = null;
    string sCell = null;
    int iLength = 0;
    bool bResult = false;
    char cValue = '\0';
    char c = '\0';
    bool bString = false;
    List<string> rgo = null;
    
    if (sData == null || sData.Length == 0)
    {
      Log.d(TAG, "parseData() failed, no data available");
      return false;
    }
    
    // Normalize data to Linux style New Record
    sData = sData.Replace("\r\n", "\n");
    // Runs after the CRLF replace so a Windows line end becomes one break, not two. Lone CRs are
    // then treated as line ends too.
    sData = sData.Replace("\r", "\n");

    // Create new buffers
    m_arrayData.Clear();
    m_arrayHeaders.Clear();

    // Get separate lines
    arrayLines = Utility.StringToArray(sData, "\n");
   
    // Check to see if user is using tabs?
    if (arrayLines != null && arrayLines.Length > 0 && arrayLines[0].IndexOf(cFieldDelimiter) < 0 && arrayLines[0].IndexOf('\t') >= 0)
      cFieldDelimiter = '\t';

    // Go through each line
    foreach (string sLine in arrayLines)
    {
      // Create record line
      rgo = new List<string>();

      // Create buffer and parse
      sCell = "";
      c = '\0';
      bString = false;

      // A quoted field that spans several lines is not rejoined, because the data is split on
      // breaks before quote handling.
      iLength = sLine.Length;
      
      for (int j = 0; j < iLength; j++)
      {
        // Skip weird case on Java phone [sync_n70c_20150512]
        if (String.IsNullOrEmpty(sLine) || sLine.Equals("\"\"", StringComparison.InvariantCultureIgnoreCase))
          continue;

        // Get data
        cValue = c;
        c = sLine[j];
        
        if (c == '"')
        {
          // A quote only opens or closes a field at the start of a line, right after a delimiter,
          // or while already inside quotes. A quote in mid-field, such as in ab"c, is kept as a
          // literal character.
          if ((cValue == '\0' || cValue == cFieldDelimiter) || bString)
          {
            // A doubled quote inside quotes gives one literal quote, so "a""b" parses as a"b. At
            // field start a quote opens the field first, so """a" parses as "a and "" is empty.
            if (bString && j + 1 < iLength && sLine[j + 1] == '"')
            {
              sCell += "\"";
              j++;
              continue;
            }
            if (!bString)
            {
              bString = true;
              continue;
            }
            else if (bString)
            {
              bString = false;
              continue;
            }
          }
        }
        
        // Create new field
        if (c == cFieldDelimiter && !bString)
        {
          // A cell made up of only a stray quote is treated as empty.
          if (sCell.Equals("\"", StringComparison.InvariantCultureIgnoreCase))
            sCell = "";
          
          rgo.Add(sCell);
          sCell = "";
        }
        else
        {
          sCell += c.ToString();
        }
      }

      // The last cell is added when it is non-empty or follows a delimiter, so a trailing delimiter
      // as in a,b, gives three cells, the last one empty. A blank line gives no cells.
      if (sCell.Length > 0 || rgo.Count > 0)
      {
        // Handle special case of only single quotes entered [sync_n70] [sync_bb_swivel]
        if (sCell.Equals("\"", StringComparison.InvariantCultureIgnoreCase))
          sCell = "";

        rgo.Add(sCell);
        sCell = "";
      }

      // Skip blank lines
      if (rgo.Count > 0)
        m_arrayData.Add(rgo);
    }

    // Check headers
    if (sExpectedHeaders != null)
      VerifyHeaders(sExpectedHeaders);

    // Verify things are still in tact
    if (m_arrayData.Count > 0 || m_arrayHeaders.Count > 0)
      bResult = true;

    // Also verify that all columns have the same number
    if (bResult)
    {
      // Every data row must have the same cell count as the first row. The first mismatch makes
      // the whole parse return false, but the parsed rows and headers are kept.
      int iCount = -1;

      foreach (List<string> rgv in m_arrayData)
      {
        if (iCount == -1)
          iCount = rgv.Count;

        if (iCount != rgv.Count)
        {
          Log.d(TAG, "parseData() failed, some columns do not have same number of rows (" + iCount + " vs " + rgv.Count + ")");
          Log.d(TAG, "Row: " + Utility.ListToString(rgv, ","));

          bResult = false;
          break;
        }
      }

      // [sync_n75c2] Verify that it matches headers but only if there are rows
      if (bResult && iCount >= 0 && m_arrayHeaders.Count > 0 && iCount != m_arrayHeaders.Count)
      {
        Log.d(TAG, "parseData() failed, some columns do not have same number of header rows (" + iCount + " vs " + m_arrayHeaders.Count + ")");
        bResult = false;
      }
    }
          
    return bResult;
  }

  ////////// Headers Section //////////
  
  /// <summary>
  /// Verify headers
  /// </summary>
  /// <param name="sExpectedHeaders">Expected Headers</param>
  public void VerifyHeaders(string[] sExpectedHeaders)
  {
    if (m_arrayHeaders == null)
      m_arrayHeaders = new List<string>();

    // Do not overwrite if already set
    if (m_arrayHeaders.Count > 0)
    {
      Log.d(TAG, "verifyHeaders() already has headers set, ignoring");
      return;
    }

    if (m_arrayData != null && m_arrayData.Count > 0 && sExpectedHeaders != null && sExpectedHeaders.Length > 0)
    {
      // The first row is taken as the header row if at least one of its cells matches an expected
      // header, ignoring case. One match is enough, so a data row whose cell happens to equal a
      // header name is also taken as headers.
      List<string> rg = m_arrayData[0];
      int iMatchCount = 0;

      foreach (string sHeader in rg)
      {
        foreach (string sExpectedHeader in sExpectedHeaders)
        {
          if (sHeader != null && sExpectedHeader != null)
          {
            if (sExpectedHeader.Equals(sHeader, StringComparison.InvariantCultureIgnoreCase))
            {
              iMatchCount++;
              break;
            }
          }
        }
      }
    
      // If we have a headers match, then use those
      if (iMatchCount > 0)
      {
        // Remove line
        m_arrayData.RemoveAt(0);

       // The header row keeps its own order and spelling, not the order of the expected headers.
       m_arrayHeaders.AddRange(rg);
      }

      // Default to the expected headers since no headers are available
      // [sync_n75]
      if (m_arrayHeaders.Count == 0 && sExpectedHeaders.Length == m_arrayData[0].Count)
      {
        foreach (string s in sExpectedHeaders)
          m_arrayHeaders.Add(s);
      }
    }
  }
  
  /// <summary>
  /// Index of Header
  /// </summary>
  /// <param name="sName">Name</param>
  /// <returns>Index or -1</returns>
  public int IndexOfHeader(string sName)
  {
    // Returns the first header that matches, ignoring case, or -1 when there are no headers.
    if (sName == null || sName.Length == 0)
      return -1;
    else if (m_arrayHeaders == null || m_arrayHeaders.Count == 0)
      return -1;
    
    int iSize = 0;
    int i = 0;
    int iIndex = -1;
    string s = null;
    
    iSize = m_arrayHeaders.Count;
    
    for (i = 0; i < iSize; i++)
    {
      s = m_arrayHeaders[i];
      
      if (s != null && s.Equals(sName, StringComparison.InvariantCultureIgnoreCase))
      {
        iIndex = i;
        break;
      }
    }
    
    return iIndex;
  }

  ////////// Methods //////////

  /// <summary>
  /// Gets row at index
  /// </summary>
  /// <param name="iIndex">Index</param>
  /// <returns>Contents</returns>
  public List<string> GetRow(int iIndex)
  {
    if (m_arrayData == null || m_arrayData.Count == 0)
      return null;
    else if (iIndex < 0 || iIndex >= m_arrayData.Count)
      return null;
      
    return m_arrayData[iIndex];
  }
  
  ////////// Properties //////////
  /// <summary>
  /// Count
  /// </summary>
  public int Count
  {
    get
    {
      if (m_arrayData == null)
        return 0;
        
      return m_arrayData.Count;
    }
  }
  
  /// <summary>
  /// List of Headers
  /// </summary>
  public List<string> Headers
  {
    get
    {
      return m_arrayHeaders;
    }
  }
  
  /// <summary>
  /// Take first row and convert it to headers
  /// </summary>
  public void MakeFirstRowHeaders()
  {
    if (m_arrayHeaders == null)
      m_arrayHeaders = new List<string>();

    if (m_arrayData == null || m_arrayData.Count == 0)
      return;

    // Do not overwrite if headers are already set
    if (m_arrayHeaders.Count > 0)
      return;

    List<string> rg = null;

    rg = m_arrayData[0];

    // Add headers
    m_arrayHeaders.AddRange(rg);

    // Remove entry
    m_arrayData.RemoveAt(0);
  }

  /// <summary>
  /// Add header
  /// </summary>
  /// <param name="sHeaderName">Header name to add</param>
  /// <returns>Index of header</returns>
  public int AddHeader(string sHeaderName, string sDefaultValue = "")
  {
    // Contains is case-sensitive, unlike IndexOfHeader, so "Name" and "name" can both be added.
    if (!Headers.Contains(sHeaderName))
    {
      Headers.Add(sHeaderName);

      // Update rows
      foreach (List<string> rgo in m_arrayData)
        rgo.Add(sDefaultValue);
    }

    // Returns the header's position, whether it was just added or already existed.
    return Headers.IndexOf(sHeaderName);
  }

  ////////// Decoding Methods //////////
  
  /// <summary>
  /// Escape tabs and line breaks
  /// </summary>
  /// <param name="sValue">String to encode</param>
  /// <param name="cFieldDelimiter">Field Delimiter</param>
  /// <returns>Escaped string</returns>
  string Encode(string sValue, char cFieldDelimiter)
  {
    if (sValue == null)
      return "";

    // Tabs and line breaks become two-character escapes such as \t and \n, so a value cannot break
    // a row or column in tab output. A value that still holds the field delimiter, or starts with
    // a quote, is quoted, its quotes doubled, so it reads back as one field.
    sValue = sValue.Replace("\t", "\\t");
    sValue = sValue.Replace("\r\n", "\n");
    sValue = sValue.Replace("\r", "\n");
    sValue = sValue.Replace("\n", "\\n");
    if (sValue.IndexOf(cFieldDelimiter) >= 0 || sValue.StartsWith("\""))
      sValue = "\"" + sValue.Replace("\"", "\"\"") + "\"";

    return sValue;
  }

  /// <summary>
  /// Unescape tabs and line breaks
  /// </summary>
  /// <param name="sValue">Escaped string</param>
  /// <returns>Formatted string</returns>
  public static string Decode(string sValue)
  {
    if (String.IsNullOrEmpty(sValue))
      return sValue;

    // Only reverses the \t and \n escapes. A literal backslash followed by t or n in the original
    // text cannot be told apart from an escape.
    sValue = sValue.Replace("\\t", "\t");
    sValue = sValue.Replace("\\n", "\n");

    return sValue;
  }

  ////////// Output Methods //////////

  /// <summary>
  /// Convert rowset into string
  /// </summary>
  /// <param name="cFieldDelimiter">Field Delimiter</param>
  /// <param name="sRecordDelimiter">Record Delimiter</param>
  /// <returns>CSV String</returns>
  public string ToTableString(char cFieldDelimiter = ',', string sRecordDelimiter = "\r\n")
  {
    StringBuilder sb = new StringBuilder();
    int iSize = 0;
    int j = 0;
    int i = 0;

    // Output columns
    if (Headers != null)
    {
      foreach (string s in Headers)
      {
        if (sb.Length > 0)
          sb.Append(cFieldDelimiter);

        sb.Append(Encode(s, cFieldDelimiter));
      }

      iSize = (Headers != null ? Headers.Count : -1);

      sb.Append(sRecordDelimiter);

      // Output rows
      foreach (List<string> rgo in m_arrayData)
      {
        if (i > 0)
          sb.Append(sRecordDelimiter);

        i++;

        // Output columns
        j = 0;
        foreach (string s in rgo)
        {
          if (j > 0)
            sb.Append(cFieldDelimiter);

          j++;

          sb.Append(Encode(s, cFieldDelimiter));
        }

        // Short rows are padded with empty cells up to the header count, so every output row is at
        // least as wide as the header line.
        for (; j < iSize; j++)
        {
          sb.Append(cFieldDelimiter);
        }
      }
    }

    return sb.ToString();
  }
}
}
