/*
 * Converts coordinates between signed decimal degrees and degree-minute-second form with
 * hemisphere letters, parses both forms from text, screens strings that may hold a coordinate, and
 * measures great-circle distance in kilometers with the haversine formula. GpsLocation holds the
 * decimal form and GpsLocationDMS the unsigned parts plus a Direction per axis; GetGpsLocationDMS
 * and GetGpsLocation convert one into the other. IsGpsString checks the first character and, when
 * asked to convert, tries GpsLocation.ParseLocation and then GpsLocationDMS.ParseLocation. The DMS
 * parser calls IsGpsString with conversion off, so the two never call each other in a loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace QuaviRex.Helpers
{
	/// <summary>
	///GpsHelper computes the physical distance between two gps coordinates, using the Haversine Formula.
	/// </summary>
	public class GpsHelper
	{
		#region EMBEDDED CLASSES.

		/// <summary>
		/// Signed decimal degrees: negative latitude is south and negative longitude is west, as
		/// both conversions below assume.
		/// </summary>
		public class GpsLocation
		{
			public double	Longitude;
			public double	Latitude;

			public GpsLocation()
			{
			}

			/// <summary>
			/// Longitude comes first here, while text forms and ToString put latitude first.
			/// </summary>
			public GpsLocation(double dLongitude, double dLatitude)
			{
				this.Longitude = dLongitude;
				this.Latitude = dLatitude;
			}

			/// <summary>
			/// The casts to int cut toward zero, so for a negative value the degrees, minutes and
			/// seconds all come out negative and are made positive only after the hemisphere is
			/// chosen. Example: latitude -33.8675 gives degrees -33, minutes -0.8675 * 60 = -52.05
			/// cut to -52, seconds -0.05 * 60 = -3.0, which ends as S 33° 52' 3".
			/// </summary>
			public GpsLocationDMS GetGpsLocationDMS()
			{
				GpsLocationDMS vaGpsLocationDMS = new GpsLocationDMS();
				double vaMinutesFraction = 0;

				vaGpsLocationDMS.DegreesNS = (int)Latitude;
				vaMinutesFraction = (this.Latitude - vaGpsLocationDMS.DegreesNS) * 60.0;
				vaGpsLocationDMS.MinutesNS = (int)vaMinutesFraction;
				vaGpsLocationDMS.SecondsNS = (vaMinutesFraction - vaGpsLocationDMS.MinutesNS) * 60.0;
				// The hemisphere is read from the original value, not from the degrees, because a
				// value such as -0.5 has 0 whole degrees but must still be South; exactly 0 counts
				// as North.
				vaGpsLocationDMS.DirectionNS = (this.Latitude >= 0) ? GpsLocationDMS.Direction.North : GpsLocationDMS.Direction.South;
				vaGpsLocationDMS.DegreesNS = Math.Abs(vaGpsLocationDMS.DegreesNS);
				vaGpsLocationDMS.MinutesNS = Math.Abs(vaGpsLocationDMS.MinutesNS);
				vaGpsLocationDMS.SecondsNS = Math.Abs(vaGpsLocationDMS.SecondsNS);

				vaGpsLocationDMS.DegreesEW = (int)this.Longitude;
				vaMinutesFraction = (this.Longitude - vaGpsLocationDMS.DegreesEW) * 60.0;
				vaGpsLocationDMS.MinutesEW = (int)vaMinutesFraction;
				vaGpsLocationDMS.SecondsEW = (vaMinutesFraction - vaGpsLocationDMS.MinutesEW) * 60.0;
				vaGpsLocationDMS.DirectionEW = (this.Longitude >= 0) ? GpsLocationDMS.Direction.East : GpsLocationDMS.Direction.West;
				vaGpsLocationDMS.DegreesEW = Math.Abs(vaGpsLocationDMS.DegreesEW);
				vaGpsLocationDMS.MinutesEW = Math.Abs(vaGpsLocationDMS.MinutesEW);
				vaGpsLocationDMS.SecondsEW = Math.Abs(vaGpsLocationDMS.SecondsEW);

				return (vaGpsLocationDMS);
			}

			/// <summary>
			/// Reads a "latitude, longitude" pair with optional surrounding parentheses, splitting
			/// at the comma first and at a space when that does not give exactly two parts. Null,
			/// empty or unparsable text returns null.
			/// </summary>
			public static GpsLocation ParseLocation(string sLocation)
			{
				if ((sLocation == null) || (sLocation.Length == 0))
					return (null);
				GpsLocation vaLocation = null;
				string[] vaLocationParts = null;

				if (sLocation.StartsWith("(") == true)
					sLocation = sLocation.Substring(1);
				if (sLocation.EndsWith(")") == true)
					sLocation = sLocation.Substring(0, sLocation.Length - 1);

				// split up the string based on a comma. If the string does not split, try using a space char.
				vaLocationParts = Utility.StringToArray(sLocation, ",");
				if ((vaLocationParts == null) || (vaLocationParts.Length != 2))
				{
					vaLocationParts = Utility.StringToArray(sLocation, " ");
				}

				// there should be only 2 parts, latitude and longitude
				if ((vaLocationParts != null) && (vaLocationParts.Length == 2))
				{		
					// there should be a valid float in both array elements.
					try
					{
						// The first value is always latitude and the second longitude, the reverse
						// of the constructor's argument order.
						// A decimal comma is only left in parts split at the space, and reads as a point.
						float vaLatitude = float.Parse(vaLocationParts[0].Replace(',', '.'), CultureInfo.InvariantCulture);
						float vaLongitude = float.Parse(vaLocationParts[1].Replace(',', '.'), CultureInfo.InvariantCulture);
						// A zero in either part leaves the result null, so a point whose latitude
						// or longitude is exactly 0 does not parse here. The values are read as
						// float and widened into the double fields.
						if ((vaLatitude != 0.0f) && (vaLongitude != 0.0f))
						{
							vaLocation = new GpsLocation(vaLongitude, vaLatitude);
						}
					}
					catch (FormatException)
					{

					}
				}

				return (vaLocation);
			}

			/// <summary>
			/// Latitude comes first, the same order ParseLocation reads, and the numbers use the
			/// current culture's formatting.
			/// </summary>
			public override string ToString()
			{
				return ("(" + this.Latitude.ToString() + ", " + this.Longitude.ToString() + ")");
			}
		};

		/// <summary>
		/// Each axis is held as unsigned whole degrees and minutes, fractional seconds and a
		/// hemisphere Direction; the sign lives only in the Direction.
		/// </summary>
		public class GpsLocationDMS
		{
			public enum Direction
			{
				North,
				East,
				South,
				West
			};

			public int		DegreesNS;
			public int		MinutesNS;
			public double	SecondsNS;
			public Direction DirectionNS;

			public int		DegreesEW;
			public int		MinutesEW;
			public double	SecondsEW;
			/// <summary>
			/// DirectionNS is left at the enum's first value, North, so a new instance starts as
			/// North and East.
			/// </summary>
			public Direction DirectionEW = Direction.East;

			public GpsLocationDMS()
			{
			}

			public GpsLocationDMS(Direction directionNS, int iDegreesNS, int iMinutesNS, double dSecondsNS,
				Direction directionEW, int iDegreesEW, int iMinutesEW, double dSecondsEW)
			{
				this.DegreesNS = iDegreesNS;
				this.MinutesNS = iMinutesNS;
				this.SecondsNS = dSecondsNS;
				this.DirectionNS = directionNS;

				this.DegreesEW = iDegreesEW;
				this.MinutesEW = iMinutesEW;
				this.SecondsEW = dSecondsEW;
				this.DirectionEW = directionEW;
			}

			/// <summary>
			/// Adds degrees, minutes / 60 and seconds / 3600, then negates for South or West.
			/// Example: S 33° 52' 3" gives 33 + 0.866667 + 0.000833 = 33.8675, returned as
			/// -33.8675.
			/// </summary>
			public GpsLocation GetGpsLocation()
			{
				GpsLocation vaGpsLocation = new GpsLocation();

				vaGpsLocation.Latitude = this.DegreesNS + (double)this.MinutesNS / 60.0 + (double)this.SecondsNS / 3600.0;
				vaGpsLocation.Longitude = this.DegreesEW + (double)this.MinutesEW / 60.0 + (double)this.SecondsEW / 3600.0;
				if (this.DirectionNS == Direction.South)
					vaGpsLocation.Latitude *= -1.0;
				if (this.DirectionEW == Direction.West)
					vaGpsLocation.Longitude *= -1.0;

				return (vaGpsLocation);
			}

			/// <summary>
			/// Parses space-separated text such as "N 51° 30' 26\" W 0° 7' 39\"" or "51 30 26 N 0 7
			/// 39 W", with the hemisphere letter leading or trailing each half. Conversion is
			/// turned off in the IsGpsString call because IsGpsString with conversion on calls back
			/// into this method. Any parse failure returns null.
			/// </summary>
			public static GpsLocationDMS ParseLocation(string sLocation)
			{
				if (sLocation != null) sLocation = sLocation.Trim();
				if (GpsHelper.IsGpsString(sLocation, false) == false)
					return (null);

				GpsLocationDMS vaGpsInfo = null;
				string[] vaLocationParts = null;

				// split up the string based on a space char.
				vaLocationParts = Utility.StringToArray(sLocation, " ");

				// there should be at least 6 parts, latitude and longitude
				if ((vaLocationParts != null) && (vaLocationParts.Length >= 6))
				{
					List<string> vaBeforeDirectionParts = new List<string>();
					List<string> vaAfterDirectionParts = new List<string>();

					int iElements = 0;
					int iIndex = 0;
					int directionCount = 0;
					double d2 = 0.0;
					iElements = vaLocationParts.Length;
					// Splits the tokens into a north-south half and an east-west half. With a
					// leading letter, the E or W token opens the second half; with a trailing
					// letter, the N or S token stays in the first half and the tokens after it
					// start the second. Once directionCount passes 1, further tokens are dropped.
					for (iIndex = 0; iIndex < iElements; iIndex++)
					{
						if (vaAfterDirectionParts.Count == 0)
						{
							// E and W are looked for only until the second half has its first
							// token, so a trailing E or W inside that half does not raise the
							// count.
							if ((vaLocationParts[iIndex].Equals(GpsLocationDMS.Direction.East.ToString().Substring(0, 1), StringComparison.InvariantCultureIgnoreCase)) ||
								(vaLocationParts[iIndex].Equals(GpsLocationDMS.Direction.West.ToString().Substring(0, 1), StringComparison.InvariantCultureIgnoreCase)))
								directionCount++;
						}

						switch (directionCount)
						{
							case 0:
								vaBeforeDirectionParts.Add(vaLocationParts[iIndex]);
								break;
							case 1:
								vaAfterDirectionParts.Add(vaLocationParts[iIndex]);
								break;
						}

						// N or S is counted after its token is stored, and never at the first
						// position, so a leading N or S does not switch halves.
						if (iIndex > 0)
							if ((vaLocationParts[iIndex].Equals(GpsLocationDMS.Direction.North.ToString().Substring(0, 1), StringComparison.InvariantCultureIgnoreCase)) ||
								(vaLocationParts[iIndex].Equals(GpsLocationDMS.Direction.South.ToString().Substring(0, 1), StringComparison.InvariantCultureIgnoreCase)))
								directionCount++;
					}

					// Verify we have all the information we need.
					if ((vaBeforeDirectionParts.Count >= 3) &&
						(vaAfterDirectionParts.Count >= 3) &&
						(vaBeforeDirectionParts.Count <= 4) &&
						(vaAfterDirectionParts.Count <= 4))
					{
						try
						{
							bool vaSuccess = true;
							int directionNSIndex = -1;
							int degreesNSIndex = -1;
							int minutesNSIndex = -1;
							int secondsNSIndex = -1;

							int directionEWIndex = -1;
							int degreesEWIndex = -1;
							int minutesEWIndex = -1;
							int secondsEWIndex = -1;

							// determine where the dierection is placed and set element indices accordingly.
							if ((vaBeforeDirectionParts[0].Equals(GpsLocationDMS.Direction.North.ToString().Substring(0, 1), StringComparison.InvariantCultureIgnoreCase) == true) ||
								(vaBeforeDirectionParts[0].Equals(GpsLocationDMS.Direction.South.ToString().Substring(0, 1), StringComparison.InvariantCultureIgnoreCase) == true))
							{
								directionNSIndex = 0;
								degreesNSIndex = 1;
								minutesNSIndex = 2;
								if (vaBeforeDirectionParts.Count >= 4)
									secondsNSIndex = 3;
							}
							else if ((vaBeforeDirectionParts[vaBeforeDirectionParts.Count - 1].Equals(GpsLocationDMS.Direction.North.ToString().Substring(0, 1), StringComparison.InvariantCultureIgnoreCase) == true) ||
								(vaBeforeDirectionParts[vaBeforeDirectionParts.Count - 1].Equals(GpsLocationDMS.Direction.South.ToString().Substring(0, 1), StringComparison.InvariantCultureIgnoreCase) == true))
							{
								directionNSIndex = vaBeforeDirectionParts.Count - 1;
								degreesNSIndex = 0;
								minutesNSIndex = 1;
								if (vaBeforeDirectionParts.Count >= 4)
									secondsNSIndex = 2;
							}
							if ((vaAfterDirectionParts[0].Equals(GpsLocationDMS.Direction.East.ToString().Substring(0, 1), StringComparison.InvariantCultureIgnoreCase) == true) ||
								(vaAfterDirectionParts[0].Equals(GpsLocationDMS.Direction.West.ToString().Substring(0, 1), StringComparison.InvariantCultureIgnoreCase) == true))
							{
								directionEWIndex = 0;
								degreesEWIndex = 1;
								minutesEWIndex = 2;
								if (vaAfterDirectionParts.Count >= 4)
									secondsEWIndex = 3;
							}
							else if ((vaAfterDirectionParts[vaAfterDirectionParts.Count - 1].Equals(GpsLocationDMS.Direction.East.ToString().Substring(0, 1), StringComparison.InvariantCultureIgnoreCase) == true) ||
								(vaAfterDirectionParts[vaAfterDirectionParts.Count - 1].Equals(GpsLocationDMS.Direction.West.ToString().Substring(0, 1), StringComparison.InvariantCultureIgnoreCase) == true))
							{
								directionEWIndex = vaAfterDirectionParts.Count - 1;
								degreesEWIndex = 0;
								minutesEWIndex = 1;
								if (vaAfterDirectionParts.Count >= 4)
									secondsEWIndex = 2;
							}

							// verify correct data so far......
							if ((directionNSIndex >= 0) && (degreesNSIndex >= 0) && (minutesNSIndex >= 0) && 
								(directionEWIndex >= 0) && (degreesEWIndex >= 0) && (minutesEWIndex >= 0))
							{
								vaGpsInfo = new GpsLocationDMS();

								if (vaBeforeDirectionParts[directionNSIndex].Equals(GpsLocationDMS.Direction.North.ToString().Substring(0, 1), StringComparison.InvariantCultureIgnoreCase) == true)
								{
									vaGpsInfo.DirectionNS = GpsLocationDMS.Direction.North;
								}
								else if (vaBeforeDirectionParts[directionNSIndex].Equals(GpsLocationDMS.Direction.South.ToString().Substring(0, 1), StringComparison.InvariantCultureIgnoreCase) == true)
								{
									vaGpsInfo.DirectionNS = GpsLocationDMS.Direction.South;
								}
								else
								{
									vaSuccess = false;
								}

								if (vaAfterDirectionParts[directionEWIndex].Equals(GpsLocationDMS.Direction.East.ToString().Substring(0, 1), StringComparison.InvariantCultureIgnoreCase) == true)
								{
									vaGpsInfo.DirectionEW = GpsLocationDMS.Direction.East;
								}
								else if (vaAfterDirectionParts[directionEWIndex].Equals(GpsLocationDMS.Direction.West.ToString().Substring(0, 1), StringComparison.InvariantCultureIgnoreCase) == true)
								{
									vaGpsInfo.DirectionEW = GpsLocationDMS.Direction.West;
								}
								else
								{
									vaSuccess = false;
								}

                                // Degrees go through int.Parse, so a fractional degree token such
                                // as "51.5" throws FormatException and the whole result becomes
                                // null.
                                vaGpsInfo.DegreesNS = int.Parse(GetStringUpToNonNumber(vaBeforeDirectionParts[degreesNSIndex]));
                                vaGpsInfo.DegreesEW = int.Parse(GetStringUpToNonNumber(vaAfterDirectionParts[degreesEWIndex]));

                                // Three tokens mean decimal minutes. Example: "30.5'" gives d2 =
                                // 30.5, minutes 30 and seconds 60 * 0.5 = 30.
                                if (vaBeforeDirectionParts.Count == 3)
                                {
                                    d2 = double.Parse(GetStringUpToNonNumber(vaBeforeDirectionParts[minutesNSIndex]), CultureInfo.InvariantCulture);
                                    // A zero reading from a token longer than two characters
                                    // rejects the result: "0'" and "00" pass, "0.0'" does not.
                                    if (d2 == 0 && vaBeforeDirectionParts[minutesNSIndex].Length > 2)
                                        vaSuccess = false;

                                    vaGpsInfo.MinutesNS = (int)d2;
                                    vaGpsInfo.SecondsNS = 60 * (d2 - vaGpsInfo.MinutesNS);
                                }
                                else
                                {
                                    vaGpsInfo.MinutesNS = int.Parse(GetStringUpToNonNumber(vaBeforeDirectionParts[minutesNSIndex]));
                                    vaGpsInfo.SecondsNS = double.Parse(GetStringUpToNonNumber(vaBeforeDirectionParts[secondsNSIndex]), CultureInfo.InvariantCulture);
                                    if ((vaGpsInfo.MinutesNS == 0 && vaBeforeDirectionParts[minutesNSIndex].Length > 2) ||
                                        (vaGpsInfo.SecondsNS == 0 && vaBeforeDirectionParts[secondsNSIndex].Length > 2))
                                        vaSuccess = false;
                                }

                                // Same reading as the north-south half, applied to the east-west
                                // tokens.
                                if (vaAfterDirectionParts.Count == 3)
                                {
                                    d2 = double.Parse(GetStringUpToNonNumber(vaAfterDirectionParts[minutesEWIndex]), CultureInfo.InvariantCulture);
                                    if (d2 == 0 && vaAfterDirectionParts[minutesEWIndex].Length > 2)
                                        vaSuccess = false;
                                    vaGpsInfo.MinutesEW = (int)d2;
                                    vaGpsInfo.SecondsEW = 60 * (d2 - vaGpsInfo.MinutesEW);
                                }
                                else
                                {
                                    vaGpsInfo.MinutesEW = int.Parse(GetStringUpToNonNumber(vaAfterDirectionParts[minutesEWIndex]));
                                    vaGpsInfo.SecondsEW = double.Parse(GetStringUpToNonNumber(vaAfterDirectionParts[secondsEWIndex]), CultureInfo.InvariantCulture);
                                    if ((vaGpsInfo.MinutesEW == 0 && vaAfterDirectionParts[minutesEWIndex].Length > 2) ||
                                        (vaGpsInfo.SecondsEW == 0 && vaAfterDirectionParts[secondsEWIndex].Length > 2))
                                        vaSuccess = false;
                                }

								if (vaSuccess == false)
									vaGpsInfo = null;
							}
						}
						catch (FormatException)
						{
							// A token that reads as no number, such as an empty string after
							// stripping, lands here and gives null.
							vaGpsInfo = null;
						}
					}
				}

				return (vaGpsInfo);
			}

			/// <summary>
			/// Keeps digits, '.' and '-' from the start of the token, drops commas and stops at the
			/// first other character. Examples: "51°" gives "51", "26.5\"" gives "26.5", "1,5"
			/// gives "15", and "°5" gives an empty string that later fails to parse.
			/// </summary>
			private static string GetStringUpToNonNumber(string sString)
			{
				if ((sString == null) || (sString.Length == 0))
					return (sString);

				string sNewString = "";
				int iIndex = 0;
				int iElements = 0;
				char chNextChar = '\0';
				bool bBreak = false;

				iElements = sString.Length;
				for (iIndex = 0; iIndex < iElements; iIndex++)
				{
					if (bBreak)
						break;

					chNextChar = sString[iIndex];

					switch (chNextChar)
					{
						case '.':
						case '-':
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
							sNewString += chNextChar.ToString();
							break;
						case ',':
							break;
						default:
							bBreak = true;
							break;
					}
				}

				return (sNewString);
			}

			/// <summary>
			/// Writes the leading-letter form with seconds to three decimals in the current
			/// culture. With a point as decimal separator, ParseLocation reads the output back,
			/// because it strips the °, ' and " marks.
			/// </summary>
			public override string ToString()
			{
				return (((this.DirectionNS == GpsLocationDMS.Direction.North) ? "N" : "S") + " " + 
					this.DegreesNS.ToString() + "° " + this.MinutesNS.ToString() + "' " + String.Format(CultureInfo.CurrentCulture, "{0:n3}", this.SecondsNS) + "\" " +
					((this.DirectionEW == GpsLocationDMS.Direction.East) ? "E" : "W") + " " +
					this.DegreesEW.ToString() + "° " + this.MinutesEW.ToString() + "' " + String.Format(CultureInfo.CurrentCulture, "{0:n3}", this.SecondsEW) + "\"");
			}
		}
		#endregion

		private const string TAG = "GpsHelper";

		#region PUBLIC METHODS.

		/// <summary>
		/// Returns the distance in kilometers, or -1 when either location is null, a value no real
		/// distance can take. Example: two points on the equator 1° of longitude apart give a =
		/// sin²(0.0087266) ≈ 7.615e-5, c ≈ 0.0174533, d ≈ 111.2 km.
		/// </summary>
		public static double GetDistance(GpsLocation location1, GpsLocation location2)
		{
			if ((location1 == null) || (location2 == null))
				return (-1);

			// 6372.8 is the radius of the earth in kilometers
			double R = 6372.8;
			double dLat = ToRadians(location2.Latitude - location1.Latitude);
			double dLon = ToRadians(location2.Longitude - location1.Longitude);
			double lat1 = ToRadians(location1.Latitude);
			double lat2 = ToRadians(location2.Latitude);

			// a is the haversine of the central angle, and c turns it back into the angle in
			// radians that, multiplied by R, gives the arc length.
			double a = Math.Pow(Math.Sin(dLat / 2.0), 2.0) + Math.Pow(Math.Sin(dLon / 2.0), 2.0) * Math.Cos(lat1) * Math.Cos(lat2);
			double c = 2.0 * Math.Asin(Math.Sqrt(a));
			double d = R * c;

			return d;
		}

		public static double ToRadians(double fDegrees)
		{
			// Example: 180 degrees gives exactly π, and 90 gives π / 2.
			return ((fDegrees / 180.0) * Math.PI);
		}

		//-----------------------------------------------------------------------------------------
		public static bool IsGpsString(string sString)
		{
            // Runs the full check, which requires one of the two parsers to succeed.
            return (GpsHelper.IsGpsString(sString, true));
        }

		//-----------------------------------------------------------------------------------------
		public static bool IsGpsString(string sString, bool bTryConvert)
        {
            if ((sString == null) || (sString.Length == 0))
                return (false);

            bool bParse = false;

            sString = sString.Trim();
            switch (sString[0])
            {
                case '-':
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
                case '(':
                // somehow the N and s's were put in.
                case 'N':
                case 'S':
                case 'n':
                case 's':
                    bParse = true;
                    break;
            }

            if (bParse)
            {
                if (bTryConvert)
                {
                    bParse = false;

                    // The decimal form is tried first. A DMS string only reaches the second parser
                    // when the first one returns null.
                    if (GpsLocation.ParseLocation(sString) != null)
                        bParse = true;
                    else if (GpsLocationDMS.ParseLocation(sString) != null)
                        bParse = true;
                }
            }

            return (bParse);
        }

        #endregion
    }
}
