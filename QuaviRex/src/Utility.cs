/*
 * A static set of helpers for a WPF desktop app. It joins and splits delimited strings, converts
 * colors between RGB and HSL, and moves stream and file contents to and from bytes or text. It
 * also offers byte-order helpers, string, path and file tests, and a browser launcher. Most
 * methods stand alone, but some chain: StringToList goes through StringToArray, StreamToString and
 * StreamToBytes through StreamToMemoryStream, StringToFileUTF8 through BinaryToFile, and
 * IsColorLight/IsColorDark through the RGB-to-HSL ConvertColor. The only shared state is the
 * cached OS-version flag behind IsWindows7OrLower.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;									
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.IO;
using System.Security.Permissions;
using System.Text;
using System.Net.Http;
using System.Windows.Controls;

namespace QuaviRex
{
	//===================================================================
	public class Utility
	//===================================================================
	{
		/// <summary>
		/// Win32 call that returns the system double-click interval in milliseconds.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int GetDoubleClickTime();

		public const string TAG = "Utility";

		/// <summary>
		/// Returns null, not "", for a null or zero-length array, so callers must test for null.
		/// Null elements add nothing when concatenated, so {"a", null, "b"} with "," gives "a,,b".
		/// </summary>
		public static string ArrayToString(string[] sArray, string sDelimiter)
		{
			string	sResult = null;
			int		iCount = 0;
			int		i = 0;

			if(sArray != null && sArray.Length != 0) {
				sResult = "";
				iCount = sArray.Length;
				for(i = 0; i < iCount; i++) {
					// A separator is added before every element after the first, so leading empty
					// elements are kept: {"", "a"} gives ",a".
					if(i > 0) {
						sResult += sDelimiter;
					}
					sResult += sArray[i];
				}
			}
			return sResult;
		}
		
		/// <summary>
		/// Same joining as the string overload, but each element goes through ToString, so a null
		/// reference element throws; {1, 2, 3} with "-" gives "1-2-3".
		/// </summary>
		public static string ArrayToString<T>(T[] sArray, string sDelimiter)
		{
			string	sResult = null;
			int		iCount = 0;
			int		i = 0;

			if(sArray != null && sArray.Length != 0) {
				sResult = "";
				iCount = sArray.Length;
				for(i = 0; i < iCount; i++) {
					if(i > 0) {
						sResult += sDelimiter;
					}
					sResult += sArray[i].ToString();
				}
			}
			return sResult;
		}

		/// <summary>
		/// A null or empty list gives null; null items add nothing to the result, as string
		/// concatenation treats them as empty.
		/// </summary>
		public static string ListToString(List<string> list, string sDelimiter)
		{
			if(list == null || list.Count == 0) {
				return null;
			}

			string sResult = "";
			bool bFirst = true;
			foreach(string sItem in list) {
				if(!bFirst) {
					sResult += sDelimiter;
				}
				bFirst = false;
				sResult += sItem;
			}
			return sResult;
		}

		/// <summary>
		/// A List&lt;string&gt; argument binds to the non-generic overload above, because overload
		/// resolution prefers it, so this version runs only for other element types.
		/// </summary>
		public static string ListToString<T>(List<T> list, string sDelimiter)
		{
			if(list == null || list.Count == 0) {
				return null;
			}

			string sResult = "";
			bool bFirst = true;
			foreach(T item in list) {
				// As with the array version, every item after the first gets a separator, and null
				// items throw.
				if(!bFirst) {
					sResult += sDelimiter;
				}
				bFirst = false;
				sResult += item.ToString();
			}
			return sResult;
		}

		/// <summary>
		/// Trims at most one leading and one trailing delimiter before splitting, so ",a,b," with
		/// "," gives {"a", "b"}.
		/// </summary>
		public static string[] StringToArray(string sData, string sDelimiter)
		{
			return StringToArray(sData, sDelimiter, true);
		}

		/// <summary>
		/// Null or empty input gives null; otherwise the list holds the same pieces StringToArray
		/// returns.
		/// </summary>
		public static List<string> StringToList(string sData, string sDelimiter)
		{
			string[]			sArray = null;

			sArray = StringToArray(sData, sDelimiter);
			if(sArray == null) {
				return null;
			}
			return sArray.ToList<string>();
		}

		/// <summary>
		/// With bTrimDelimiter false the edge fields stay: ",a," gives {"", "a", ""}. With true
		/// only one copy is trimmed per end, so ",,a" becomes ",a" and gives {"", "a"}.
		/// </summary>
		public static string[] StringToArray(string sData, string sDelimiter, bool bTrimDelimiter)
		{
			string		s;

			// Empty input returns null, not an empty array.
			if(sData == null || sData.Length == 0) {
				return null;
			}

			if(bTrimDelimiter) {
				s = sData;
				if(s.StartsWith(sDelimiter)) {
					s = s.Substring(sDelimiter.Length);
				}
				// This test runs on the already trimmed text, so an input that is just the
				// delimiter, such as ",", becomes "" and splits to a one-element array holding an
				// empty string.
				if(s.EndsWith(sDelimiter)) {
					s = s.Substring(0, s.Length - sDelimiter.Length);
				}
				sData = s;
			}
			// sDelimiter is taken literally, so "|" or "." split like any other text. Empty fields
			// between adjacent delimiters are kept.
			return System.Text.RegularExpressions.Regex.Split(sData, System.Text.RegularExpressions.Regex.Escape(sDelimiter));
		}

		// taken from this stackoverflow.com post http://stackoverflow.com/questions/2353211/hsl-to-rgb-color-conversion
		public class ColorHSL
		{
			/// <summary>
			/// ConvertColor(Color) fills h in degrees from 0 up to but not including 360, and s and
			/// l as fractions from 0 to 1. ConvertColor(ColorHSL) expects the same ranges.
			/// </summary>
			public double h;
			public double s;
			public double l;
		}

		/// <summary>
		/// Scales each channel to 0..1 and ignores alpha. Lightness is the midpoint of the largest
		/// and smallest channel. Pure red (255,0,0) gives max 1 and min 0, so l 0.5, s = 1/(2-1-0)
		/// = 1 and h 0.
		/// </summary>
		public static ColorHSL ConvertColor(System.Windows.Media.Color color)
		{
			ColorHSL		hsl = new ColorHSL();
			double			r = color.R / 255.0;
			double			g = color.G / 255.0;
			double			b = color.B / 255.0;
			double			min = Math.Min(Math.Min(r,g),b);
			double			max = Math.Max(Math.Max(r,g),b);
			
			hsl.l = (max + min) / 2.0;
			// Grays have equal channels; saturation and hue are set to zero here, since the
			// formulas below would divide by zero.
			if(max == min) {
				hsl.s = 0.0;
				hsl.h = 0.0;
			}
			else {
				if(hsl.l < 0.5) {
					hsl.s = (max - min) / (max + min);
				}
				else {
					hsl.s = (max - min) / (2.0 - max - min);
				}
				// The largest channel picks the hue sector, offset 0, 2 or 4 sixths of the circle.
				// Green (0,255,0) gives 2 + 0 = 2, times 60 = 120. (255,0,128) gives about -0.5,
				// which becomes -30 and then 330.
				if(r == max) {
					hsl.h = (g - b) / (max - min);
				}
				else if(g == max) {
					hsl.h = 2.0 + (b - r) / (max - min);
				}
				else if(b == max) {
					hsl.h = 4.0 + (r - g) / (max - min);
				}
				hsl.h *= 60.0;
				if(hsl.h < 0.0) {
					hsl.h += 360.0;
				}
			}
			return hsl;
		}

		/// <summary>
		/// Inverse of the conversion above; alpha is always 255. Channels are truncated, not
		/// rounded, so a gray with l 0.5 gives 127 (127.5 cut down).
		/// </summary>
		public static Color ConvertColor(ColorHSL hsl)
		{
			Color			color = Color.FromArgb(255, 0, 0, 0);
			int				i;
			int				iRed = 0;
			int				iGreen = 0;
			int				iBlue = 0;
			double			v;
			double			v1 = 0.0, v2 = 0.0;
			double			vH = 0.0;
			double			vR = 0.0;
			double			vG = 0.0;
			double			vB = 0.0;

			if(hsl.s == 0) {								//HSL values = 0 ÷ 1
				iRed = (int)(hsl.l * 255.0);               //RGB results = 0 ÷ 255
				iGreen  = (int)(hsl.l * 255.0);
				iBlue  = (int)(hsl.l * 255.0);
			}
			else {
				// v2 and v1 are the highest and lowest channel values the color can reach; they
				// always sum to 2l.
				if(hsl.l < 0.5) {
					v2 = hsl.l * (1.0 + hsl.s);
				}
				else {
					v2 = (hsl.l + hsl.s) - (hsl.l * hsl.s);
				}
				v1 = 2.0 * hsl.l - v2;
				vH = hsl.h / 360.0;
				// Each channel samples the hue a third of the circle apart: red ahead, blue
				// behind.
				vR = vH + (1.0 / 3.0);
				vG = vH;
				vB = vH - (1.0 / 3.0);

				for(i = 0; i < 3; i++) {
					switch(i) {
					case 0:
						v = vR;
						break;
					case 1:
						v = vG;
						break;
					case 2:
						v = vB;
						break;
					default:
						v = 0.0;
						break;
					}

					// A single wrap brings the shifted hue back into 0..1, which is enough when h
					// lies in 0..360.
					if(v < 0.0) {
						v += 1.0;
					}
					if(v > 1.0) {
						v -= 1.0;
					}
					// Piecewise curve: rising ramp over the first sixth, v2 up to one half,
					// falling ramp up to two thirds, v1 after. For h 0, s 1, l 0.5: v2 = 1 and v1
					// = 0. Red at 1/3 lands on the plateau and gives 255. Green at 0 starts the
					// ramp and gives 0. Blue wraps to 2/3 and gives v1, so 0.
					if((6.0 * v) < 1.0) {
						v = v1 + (v2 - v1) * 6.0 * v;
					}
					else if((2.0 * v) < 1.0) {
						v = v2;
					}
					else if((3.0 * v) < 2.0) {
						v = v1 + (v2 - v1) * ((2.0/3.0) - v) * 6;
					}
					else {
						v = v1;
					}
					switch(i) {
					case 0:
						iRed = (int) (v * 255.0f);
						break;
					case 1:
						iGreen = (int) (v * 255.0f);
						break;
					case 2:
						iBlue = (int) (v * 255.0f);
						break;
					default:
						break;
					}
				}
			}

			// The byte casts keep the low eight bits of each int, which hold the channel when h, s
			// and l are in range.
			color = Color.FromArgb(255, (byte)iRed, (byte)iGreen, (byte)iBlue);
			return color;
		}

		/// <summary>
		/// The whole stream is decoded as UTF-8; a leading byte-order mark comes through as a
		/// U+FEFF character.
		/// </summary>
		public static string StreamToString(Stream stream)
		{
			byte[]						b = StreamToBytes(stream);
			System.Text.UTF8Encoding	encoding = new System.Text.UTF8Encoding();

			return encoding.GetString(b, 0, b.Length);
		}

		public static byte[] StreamToBytes(Stream stream)
		{
			return StreamToMemoryStream(stream).ToArray();
		}

		/// <summary>
		/// Seekable streams are rewound first, so their whole content is copied; others are read
		/// from where they stand. The returned stream is left positioned at its end, so readers
		/// must seek to 0, though ToArray ignores position. The source stream is not closed.
		/// </summary>
		public static MemoryStream StreamToMemoryStream(Stream stream)
		{
			MemoryStream		memStream = null;
			byte[]				b = new byte[4096];
			int					iRead = 0;

			memStream = new MemoryStream();
			if(stream.CanSeek) {
				stream.Seek(0, SeekOrigin.Begin);
			}
			while(true) {
				// Copies in 4096-byte chunks until Read reports no more bytes.
				iRead = stream.Read(b, 0, 4096);
				if (iRead <= 0) {
					break;
				}
				memStream.Write(b, 0, iRead);
			}
			return memStream;
		}

		/// <summary>
		/// Writes big-endian: 0x01020304 puts 01, 02, 03, 04 at offset through offset + 3, which
		/// must all lie inside the buffer.
		/// </summary>
		public static void IntToByteArray(int value, ref byte[] buffer, int offset)
		{
			buffer[offset] = (byte)((value >> 0x18) & 0xff);
			buffer[offset + 1] = (byte)((value >> 0x10) & 0xff);
			buffer[offset + 2] = (byte)((value >> 8) & 0xff);
			buffer[offset + 3] = (byte)(value & 0xff);
		}

		public static int SwabInt(int v)
		{
			// Reverses byte order, e.g. 0x11223344 becomes 0x44332211. Shifts work on the
			// unsigned value, so negative inputs swap the same way.
			return (int)(((uint)v >> 0x18) | ((uint)v << 0x18) | (((uint)v << 8) & 0x00ff0000) | (((uint)v >> 8) & 0x0000ff00));
		}

		/// <summary>
		/// Light means HSL lightness strictly above 0.5, so pure red at exactly 0.5 counts as dark.
		/// </summary>
		public static bool IsColorLight(System.Windows.Media.Color color)
		{
			bool					bLight = false;
			Utility.ColorHSL		hsl = null;

			hsl = Utility.ConvertColor(color);
			if(hsl != null) {
				if(hsl.l > 0.5) {
					bLight = true;
				}
			}
			return bLight;
		}

		public static bool IsColorDark(System.Windows.Media.Color color)
		{
			return !IsColorLight(color);
		}

		/// <summary>
		/// With bNullsAsEmpty, null matches "". Without it, null matches only null, and null
		/// against "" is false. Ignoring case uses the current culture's rules.
		/// </summary>
		public static bool IsStringSame(string sValue1, string sValue2, bool bCaseInsensative, bool bNullsAsEmpty)
		{
			bool bSame = false;

			if(bNullsAsEmpty) {
				if(sValue1 == null) {
					sValue1 = "";
				}
				if(sValue2 == null) {
					sValue2 = "";
				}
			}
			if(sValue1 == null && sValue2 == null) {
				bSame = true;
			}
			else if(sValue1 != null && sValue2 != null) {	
				if(bCaseInsensative) {
					bSame = sValue1.Equals(sValue2, StringComparison.CurrentCultureIgnoreCase);
				}
				else {
					bSame = sValue1.Equals(sValue2);
				}
			}
			return bSame;
		}

		/// <summary>
		/// Only the ASCII digits 0 to 9 count; other Unicode digits return false.
		/// </summary>
		public static bool isNumber(char cChar)
		{
			bool	bNumber = false;

			switch(cChar) {
			case '0':
			case '1':
			case '2':
			case '3':
			case '4':
			case '5':
			case '6':
			case '7':
			case '8':
			case '9':
				bNumber = true;
				break;
			}
			return bNumber;
		}

		/// <summary>
		/// An empty string returns true because the loop never runs; null throws. Signs and decimal
		/// points make it false.
		/// </summary>
		public static bool isNumber(string sString)
		{
			bool	bNumber = true;

			foreach(char c in sString) {
				if(!isNumber(c)) {
					bNumber = false;
					break;
				}
			}
			return bNumber;
		}
	
		/// <summary>
		/// FileMode.Create makes a new file or truncates an existing one. Failures are logged and
		/// return false instead of throwing. An IOException whose text mentions "used by another
		/// process" is logged at debug level, others as errors.
		/// </summary>
		public static bool BinaryToFile(string sPath, byte[] cbData)
		{
			bool		bSuccess = false;
			FileStream	fileStream = null;
			BinaryWriter writer = null;

			try {
				fileStream = new FileStream(sPath, FileMode.Create);
				writer = new BinaryWriter(fileStream);
				writer.Write(cbData);
				bSuccess = true;
			}
			catch(IOException exIO) {
				if(exIO.ToString().IndexOf("used by another process") >= 0) {
					Log.d(TAG, "BinaryToFile(" + sPath + ") " + exIO.ToString());
				}
				else {
					Log.e(TAG, "BinaryToFile(" + sPath + ") ", exIO);
				}
			}
			catch(Exception ex) {
				Log.e(TAG, "BinaryToFile(" + sPath + ") ", ex);
			}
			finally {
				// The writer is closed before its stream; closing the writer also closes the
				// stream, and the second Close has no further effect.
				if(writer != null) {
					writer.Close();
				}
				if(fileStream != null) {
					fileStream.Close();
				}
			}
			return bSuccess;
		}
		
		/// <summary>
		/// Sizes the array from the file length and reads it with one Read call. Any exception is
		/// logged and leaves the result null.
		/// </summary>
		public static byte[] FileToBinary(string sPath)
		{
			byte[]		cbData = null;

			try {
				using(FileStream fstream = new FileStream(sPath, FileMode.Open, FileAccess.Read)) {
					cbData = new byte[fstream.Length];
					fstream.Read(cbData, 0, (int)fstream.Length);
				}
			}
			catch(Exception ex) {
				Log.e(TAG, "FileToBinary(" + sPath + ")", ex);
			}
			return cbData;
		}

		// TokenWord is a very dumb function in that it assumes that all sWord occurances happen at the beginning
		// of a line, or at least ignores whatever comes before sWord.   ONLY USE THIS FUNCTION WHEN YOU KNOW THAT THE COMMAND
		// YOU ARE TAKING APPLIES TO THE REST OF THE LINE!!  DON'T USE THIS FOR SIMPLY SPLITTING WORDS WITHIN A COMMAND LINE
		// THAT ARE SEPARATED BY A SPECIFIC RECURRING WORD.
		public static string TokenWord(ref string sLine, string sWord)
		{
			// Finds the first case-insensitive match of sWord, returns the text before it and
			// moves sLine past it. sLine "Set Color Red" with "color" returns "Set " and leaves "
			// Red". With no match, the whole line is returned and sLine becomes "".
			string	sRight = null;
			int		iIndex = 0;
			string	sLineLC = sLine.ToLower();
			string	sWordLC = sWord.ToLower();

			iIndex = sLineLC.IndexOf(sWordLC);
			if(iIndex != -1) {
				sRight = sLine.Substring(0, iIndex);
				sLine = sLine.Substring(iIndex + sWord.Length);
			}
			else {
				sRight = sLine;
				sLine = "";
			}
			return sRight;
		}

		// dumb function.
		public static string TokenWordFromIndex(ref string sLine, string sWord, int iMinIndex)
		{
			string	sRight = null;
			int		iIndex = 0;
			string	sLineLC = sLine.ToLower();
			string	sWordLC = sWord.ToLower();

			// The search starts at iMinIndex, but the returned text still starts at 0. "a=b=c"
			// with "=" and 2 finds index 3, returns "a=b" and leaves "c".
			iIndex = sLineLC.IndexOf(sWordLC, iMinIndex);
			if(iIndex != -1) {
				sRight = sLine.Substring(0, iIndex);
				sLine = sLine.Substring(iIndex + sWord.Length);
			}
			else {
				sRight = sLine;
				sLine = "";
			}
			return sRight;
		}

		/// <summary>
		/// These overloads work on a copy, so the caller keeps its line and gets only the text
		/// before the word.
		/// </summary>
		public static string TokenWord(string sLine, string sWord)
		{
			return TokenWord(ref sLine, sWord);
		}

		public static string TokenWordFromIndex(string sLine, string sWord, int iMinIndex)
		{
			return TokenWordFromIndex(ref sLine, sWord, iMinIndex);
		}

		/// <summary>
		/// A missing file gives null with a debug log. StreamReader picks the encoding from a
		/// byte-order mark, otherwise UTF-8.
		/// </summary>
		public static string FileToString(string sFile)
		{
			string		sData = null;

			if(!File.Exists(sFile)) {
				Log.d(TAG, "FileToString(" + sFile + ") failed, file does not exist");
				return null;
			}
			try {
				using(StreamReader streamReader = new StreamReader(sFile)) {
					sData = streamReader.ReadToEnd();
				}
			}
			catch(Exception ex) {
				Log.e(TAG, "FileToString(" + sFile + ") failed", ex);
			}
			return sData;
		}

		/// <summary>
		/// -1 means not yet checked, 1 true, 0 false. The first get fills it, and concurrent first
		/// reads can only store the same value.
		/// </summary>
		private static int _IsWindows7OrLower = -1;
		public static bool IsWindows7OrLower
		{
			get {
				if(_IsWindows7OrLower == -1) {
					Version osVersion = Environment.OSVersion.Version;
					// Major below 6, or major 6 with minor up to 1, covers Windows 7 and earlier.
					if(osVersion.Major < 6 || (osVersion.Major == 6 && osVersion.Minor <= 1)) {
						_IsWindows7OrLower = 1;
					}
					else {
						_IsWindows7OrLower = 0;
					}
				}
				return (_IsWindows7OrLower == 1);
			}
		}

		/// <summary>
		/// Encoding.UTF8.GetBytes adds no byte-order mark; the file is overwritten through
		/// BinaryToFile, and false means the write failed.
		/// </summary>
		public static bool StringToFileUTF8(string sFileName, string sData)
		{
			return BinaryToFile(sFileName, System.Text.Encoding.UTF8.GetBytes(sData));
		}

		/// <summary>
		/// A folder that does not exist counts as empty. Otherwise any file or subfolder, hidden
		/// ones included, makes it non-empty.
		/// </summary>
		public static bool IsFolderEmpty(string sFolder)
		{
			bool			bEmpty = false;
			string[]		sFiles = null;
			string[]		sDirs = null;
			List<string>	sValidFiles = new List<string>();
			List<string>	sValidDirs = new List<string>();

			if(Directory.Exists(sFolder)) {
				sFiles = Directory.GetFiles(sFolder);
				if(sFiles != null) {
					foreach(string s in sFiles) {
						if(!s.Equals(".") && !s.Equals("..")) {
							sValidFiles.Add(s);
						}
					}
				}

				sDirs = Directory.GetDirectories(sFolder);
				if(sDirs != null) {
					foreach(string s in sDirs) {
						if(!s.Equals(".") && !s.Equals("..")) {
							sValidDirs.Add(s);
						}
					}
				}
				if(sValidFiles.Count == 0 && sValidDirs.Count == 0) {
					bEmpty = true;
				}
			}
			else {
				bEmpty = true;
			}
			return bEmpty;
		}

		//===================================================================
		public static bool IsNetworkPath(string sPath)
		//===================================================================
		{
			// A path that starts with two backslashes counts as a UNC path. Otherwise the first
			// drive whose root, such as "C:\", begins the path decides: any type but Fixed returns
			// true, removable and optical drives included. Relative paths return false.
			bool	bIsNetwork = false;
			DriveInfo[]	drives = null;   

			if(string.IsNullOrWhiteSpace(sPath)) {
				return false;
			}

			// UNC Path?
			if(sPath.StartsWith("\\\\")) {
				return true;
			}

			// drive mapped path?
			drives = DriveInfo.GetDrives();
			if(drives != null) {							// this shouldn't be null...
				foreach(DriveInfo drive in drives) {          
					if(sPath.StartsWith(drive.Name, StringComparison.InvariantCultureIgnoreCase)) {
						if(drive.DriveType != DriveType.Fixed) {
							bIsNetwork = true;
						}
						break;
					}
				}
			}

			return bIsNetwork;
		}

		//===================================================================
		public static string RemoveInvalidFileNameCharacters(string sFileName)
		//===================================================================
		{
			// Splits on every invalid character and joins the pieces, which drops them: "a:b?.txt"
			// becomes "ab.txt". A null name throws.
			return string.Concat(sFileName.Split(Path.GetInvalidFileNameChars()));
		}

		// IsPathEqual does what you would expect except for if you have two identical folders, only one of 
		// which has a trailing backslash.  This function accounts for that fact that the paths might be the
		// same even with the extra backslash.   i.e. we return true if original strings are
		// 'c:\temp' and 'c:\temp\'
		public static bool IsPathEqual(string sPath1, string sPath2)
		{
			// Whitespace-only counts as empty: two blank paths are equal, one blank and one not
			// are different.
			if(string.IsNullOrWhiteSpace(sPath1) != string.IsNullOrWhiteSpace(sPath2)) {
				return false;
			}
			if(string.IsNullOrWhiteSpace(sPath1) && string.IsNullOrWhiteSpace(sPath2)) {
				return true;
			}
			// GetFullPath resolves relative parts against the current directory, so
			// "c:\temp\..\temp" equals "C:\Temp"; case is ignored.
			return Path.GetFullPath(sPath1).TrimEnd('\\').Equals(Path.GetFullPath(sPath2).TrimEnd('\\'), StringComparison.InvariantCultureIgnoreCase);
		}

		//===================================================================
		public static void LaunchBrowserURL(string sURL)
		//===================================================================
		{
			if(string.IsNullOrWhiteSpace(sURL)) {
				return;
			}
			// Text starting with "http:" or "https:" is left unprefixed; everything else gets https.
			if(!sURL.StartsWith("http:", StringComparison.InvariantCultureIgnoreCase) && !sURL.StartsWith("https:", StringComparison.InvariantCultureIgnoreCase)) {
				sURL = "https://" + sURL;
			}
			Log.d(TAG, "LaunchBrowserURL(" + sURL + ")");

			// diagnostic
			if(sURL.StartsWith("http:", StringComparison.InvariantCultureIgnoreCase)) {
				// This only logs at error level; the http link is still opened below.
				Log.e(TAG, "LaunchBrowserURL() Using non-https link!");
			}
			Process.Start(sURL);
		}

		// IsFileLocked returns true if some OTHER application currently has this file locked.   If our application is
		// the one with the file locked, it returns false.  This is useful for waiting for a file to be ready to be
		// opened after the application tht already was opened it has finished writing it.   The problem is, the OS file
		// system appears not to be super-instantaneous.
		//===================================================================
		public static bool IsFileLocked(string sFile)
		//===================================================================
		{
			bool	bLocked = false;

			// FileShare.None succeeds only if no other handle is open. Any IOException counts as
			// locked, including FileNotFoundException, so a missing file returns true; other
			// exceptions propagate.
			try {
				FileInfo fileInfo = new FileInfo(sFile);
				using(FileStream stream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.None)) {	
					stream.Close();
				}
			}
			catch(IOException) {
				bLocked = true;
			}
			return bLocked;
		}

		//===================================================================
		public static bool IsEmail(string sValue)
		//===================================================================
		{
			bool			bLooksLikeEmail = false;

			if(string.IsNullOrWhiteSpace(sValue)) {
				return false;
			}
			if(sValue.IndexOf("@") < 0) {
				return false;
			}

			try {
				System.Net.Mail.MailAddress	address = new System.Net.Mail.MailAddress(sValue);
				bLooksLikeEmail = true;
			}
			catch(FormatException) {
			}
			return bLooksLikeEmail;
		}

		// IsURL is not a foolproof algorithm for recognizing all URLs
		//===================================================================
		public static bool IsURL(string sText)
		//===================================================================
		{
			if(sText == null || sText.Length == 0) {
				return false;
			}
			sText = sText.ToLower();

			return sText.Contains("www.") || sText.Contains("http:") || sText.Contains("https:") || sText.Contains(".com");
		}

	} // end Utility

}
