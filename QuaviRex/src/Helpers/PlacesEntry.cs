/*
 * Holds one place: the parts of a query in Terms, plus the address, contact, location, photo and
 * hours data kept in the Detail fields. GetDetails fetches a place-details JSON reply for
 * ReferenceKey from the Google Places web service. It parses the address components into the
 * street, city, state, postal code, country and county fields and refills Types and Photos, while
 * reading Terms to keep a street number or postal code the user typed. FillDetailsFromTerms
 * instead copies Terms straight into the Detail fields, using a STARTFIELD constant to choose the
 * layout; for the name layout it asks IsStreetAddress, which reads Types. Equals and GetHashCode
 * compare entries by name and mailing-address fields, and GetColorRGB turns a map color name or
 * hex string into a color integer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json.Linq;

namespace QuaviRex.Helpers
{
    public class PlacesEntry
    {
        private const string TAG = "PlacesEntry";

        /// <summary>
        /// Sent as the reference query parameter by GetDetails; when it is null or empty,
        /// GetDetails returns false without any network call.
        /// </summary>
        public string                      ReferenceKey;
        public string                      DetailName;
        public string                      DetailFormattedAddress;
        public string                      DetailStreet;
        public string                      DetailCity;
        public string                      DetailState;
        public string                      DetailStateLong;
        public string                      DetailPostalCode;
        public string                      DetailCountry;
        public string                      DetailPhoneNumber;
        public string                      DetailURLGoogle;
        public string                      DetailWebsite;
        public string                      DetailCounty; // Not part of Mailing Address
        public double                      DetailLongitude; // Not part of Mailing Address
        public double                      DetailLatitude; // Not part of Mailing Address
        public string                      DetailPhoneNumberLabel; // Not part of Mailing Address
        public string                      DetailCompany;  // Not part of Mailing Address
        /// <summary>
        /// Raw JSON text of the opening_hours periods array, as produced by JArray.ToString; it
        /// stays null when the reply has no periods.
        /// </summary>
        public string                      DetailHoursJSON;
        /// <summary>
        /// Set to true by GetDetails once a result object has been parsed, whether or not it had
        /// address components.
        /// </summary>
        public bool                        m_bRetrievedDetails;
        /// <summary>
        /// Query pieces in order. FillDetailsFromTerms skips index 0. GetDetails reads index 1 as a
        /// possible street number and every entry as a possible postal code.
        /// </summary>
        public List<string>                Terms    = new List<string>();
        /// <summary>
        /// Cleared and refilled by GetDetails only when the reply contains a photos key.
        /// </summary>
        public List<PlacesPhoto>           Photos   = new List<PlacesPhoto>();
        /// <summary>
        /// Place type strings from the last successful GetDetails; IsCompany and IsStreetAddress
        /// scan this list, so both return false until it is filled.
        /// </summary>
        public List<string>                Types    = new List<string>();

        // User defined stuff
        public string MapLabel;
        public string MapColor;
        public float MapColorHue; // 0 to 360 degrees, where red is 0 degrees.

        public PlacesEntry()
        {
        }

        #region internal_constants

        /// <summary>
        /// Values passed to FillDetailsFromTerms to say which field Terms[1] holds; any other value
        /// is handled like STARTFIELD_STREET.
        /// </summary>
        public const     int STARTFIELD_STREET    = 1;
        public const     int STARTFIELD_CITY      = 2;
        public const     int STARTFIELD_STATE     = 3;
        public const     int STARTFIELD_ZIP       = 4;
        public const     int STARTFIELD_COUNTRY   = 5;
        public const     int STARTFIELD_COMPANY   = 6;
        public const     int STARTFIELD_LOCATION  = 7;
        public const     int STARTFIELD_NAME      = 8;

        /// <summary>
        /// Type strings compared case-insensitively against Types and against address-component
        /// types.
        /// </summary>
        public const string TYPE_STREET_ADDRESS = "street_address";
        public const string TYPE_STREET_NUMBER = "street_number";
        public const string TYPE_ESTABLISHMENT = "establishment";
        public const string TYPE_GEOCODE = "geocode";
        public const string TYPE_CAFE = "cafe";
        public const string TYPE_FOOD = "food";

        /// <summary>
        /// Color names that GetColorRGB recognises case-insensitively before it falls back to hex
        /// parsing.
        /// </summary>
        public const string MAPCOLOR_BLACK = "black";
        public const string MAPCOLOR_BROWN = "brown";
        public const string MAPCOLOR_GREEN = "green";
        public const string MAPCOLOR_PURPLE = "purple";
        public const string MAPCOLOR_YELLOW = "yellow";
        public const string MAPCOLOR_BLUE = "blue";
        public const string MAPCOLOR_GRAY = "gray";
        public const string MAPCOLOR_ORANGE = "orange";
        public const string MAPCOLOR_RED = "red";
        public const string MAPCOLOR_WHITE = "white";

        #endregion internal_constants

        public override bool Equals(object obj)
        {
            // Object.Equals here is reference equality, so the same instance matches at once;
            // otherwise only another PlacesEntry can match, and only when all six name and address
            // fields pass Utility.IsStringSame.
            bool bSame  = base.Equals(obj);
            if (!bSame && obj is PlacesEntry)
            {
                PlacesEntry pe = (PlacesEntry) obj;
                if (Utility.IsStringSame(DetailName, pe.DetailName, true, true)
                    && Utility.IsStringSame(DetailStreet, pe.DetailStreet, true, true)  
                    && Utility.IsStringSame(DetailCity, pe.DetailCity, true, true)  
                    && Utility.IsStringSame(DetailState, pe.DetailState, true, true)  
                    && Utility.IsStringSame(DetailPostalCode, pe.DetailPostalCode, true, true)
                    && Utility.IsStringSame(DetailCountry, pe.DetailCountry, true, true))
                {
                    bSame = true;
                }
            }
            return bSame;
        }

        override public int GetHashCode()
        {
            // Sums the hash codes of the same six fields Equals compares, skipping nulls, so an
            // entry with all six null hashes to 0; the addition wraps on overflow in the default
            // unchecked context.
            int iHash = 0;
            if (DetailName != null)  iHash += DetailName.GetHashCode();
            if (DetailStreet != null) iHash += DetailStreet.GetHashCode();
            if (DetailCity != null) iHash += DetailCity.GetHashCode();
            if (DetailState != null) iHash += DetailState.GetHashCode();
            if (DetailPostalCode != null) iHash += DetailPostalCode.GetHashCode();
            if (DetailCountry != null) iHash += DetailCountry.GetHashCode();
            return iHash;
        }
        
        /// <summary>
        /// Indexes Terms directly, so an index outside 0..Count-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string Get(int index)
        {
            return Terms[index];
        }

        public int Count { get { return Terms.Count; } }

        public void Add(string sTerm)
        {
            Terms.Add(sTerm);
        }

        /// <summary>
        /// Returns true only when the reply status is OK and the result has address components. On
        /// a null reply, a non-OK status or an exception before that point it returns false; the
        /// other Detail fields are updated only on an OK reply.
        /// </summary>
        public bool GetDetails()
        {
            const string PLACES_DETAIL_URL  =  "https://maps.googleapis.com/maps/api/place/details/json";
            const string sensor = "true";

            string sJSON = null;
            JObject jobj = null;
            JObject jarrayItem = null;
            JObject jobjResult = null;
            JArray jarrayAddrComps = null;
            JArray jarrayTypes = null;
            JArray jarrayPhotos = null;

            string sStatus = null;
            int i = 0;
            int iAddrLen = 0;
            int iTypesLen = 0;
            int iPhotosLen = 0;

            string type;
            string sStreetNumber = null;
            string sStreetRoute = null;
            string sStreetInner = null;
            string sStreetDistrict = null;
            PlacesPhoto pp = null;
            string sFields = null;
            bool bSuccess = false;

            if (string.IsNullOrEmpty(ReferenceKey))
            {
                return false;
            }
            string sURL = PLACES_DETAIL_URL;
            // Each value is URL-encoded. The field list added below is not encoded; its commas are
            // appended as they are.
            sURL += "?reference=" + System.Net.WebUtility.UrlEncode(ReferenceKey);
            sURL += "&sensor=" + System.Net.WebUtility.UrlEncode(sensor);
            sURL += "&key=" + System.Net.WebUtility.UrlEncode(PlacesAutocomplete.API_KEY);
            sFields = "address_component,adr_address,alt_id,formatted_address,geometry,icon,id,name," +
                "permanently_closed,photo,place_id,plus_code,scope,type,url,utc_offset,vicinity";
            if (!string.IsNullOrEmpty(sFields))
            {
                sURL += "&field=" + sFields;
            }
            Log.d(TAG, "getDetails() " + sURL);

            // A null reply skips all parsing, so the method returns false and leaves every field
            // as it was.
            sJSON = Inet.GetString(sURL, null);
            if (sJSON != null)
            {
                Log.d(TAG, "getDetails() JSON: " + sJSON);
                try
                {
                    jobj = JObject.Parse(sJSON);
                    // An exception raised anywhere in parsing, including reading a missing key
                    // through ToObject, jumps to the catch below.
                    sStatus = jobj["status"].ToObject<string>();

                    if (sStatus != null && !sStatus.Equals("OK", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Error status results
                        Log.d(TAG, "getAutocomplete() Status: " + sStatus);
                    }

                    if (sStatus.Equals("OK", StringComparison.InvariantCultureIgnoreCase))
                    {
                        jobjResult = jobj["result"].ToObject<JObject>();

                        if (jobjResult != null)
                        {
                            #region address_components

                            // The mailing-address fields are cleared before the loop, so values
                            // from an earlier call or from FillDetailsFromTerms never mix with
                            // this reply. DetailStateLong is not cleared here.
                            jarrayAddrComps = jobjResult["address_components"].ToObject<JArray>();

                            if (jarrayAddrComps != null)
                            {
                                DetailStreet = null;
                                DetailCity = null;
                                DetailState = null;
                                DetailPostalCode = null;
                                DetailCountry = null;
                                DetailCounty = null;
                                iAddrLen = jarrayAddrComps.Count;
                                for (i = 0; i < iAddrLen; i++)
                                {
                                    jarrayItem = jarrayAddrComps[i].ToObject<JObject>();

                                    if (jarrayItem != null)
                                    {
                                        jarrayTypes = jarrayItem["types"].ToObject<JArray>();

                                        if (jarrayTypes != null)
                                        {
                                            // Reset for each component, so the GB check below runs
                                            // while the country component itself is processed and
                                            // clears the state values gathered up to that point.
                                            string sCountry = "";
                                            iTypesLen = jarrayTypes.Count;
                                            for (int j = 0; j < iTypesLen; j++)
                                            {
                                                type = jarrayTypes[j].ToObject<string>();
                                                // A component can list several types; each match
                                                // assigns its field. A later component of the same
                                                // type overwrites an earlier one.
                                                if (type != null && type.Equals("postal_code", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    DetailPostalCode = jarrayItem["short_name"].ToObject<string>();
                                                }
                                                else if (type != null && type.Equals("locality", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    DetailCity = jarrayItem["short_name"].ToObject<string>();
                                                }
                                                else if (type != null && type.Equals("postal_town", StringComparison.InvariantCultureIgnoreCase) 
                                                    && String.IsNullOrWhiteSpace(DetailCity))
                                                {
                                                    DetailCity = jarrayItem["short_name"].ToObject<string>();
                                                }
                                                else if (type != null && type.Equals("country", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    DetailCountry = jarrayItem["short_name"].ToObject<string>();
                                                    sCountry = jarrayItem["short_name"].ToObject<string>();
                                                }
                                                else if (type != null && type.Equals("administrative_area_level_1", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    // Keeps the short form for display and the long form
                                                    // for the county comparison further down.
                                                    DetailState = jarrayItem["short_name"].ToObject<string>();
                                                    DetailStateLong = jarrayItem["long_name"].ToObject<string>();
                                                }
                                                else if (type != null && type.Equals(TYPE_STREET_NUMBER, StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    sStreetNumber = jarrayItem["short_name"].ToObject<string>();
                                                }
                                                else if (type != null && type.Equals("route", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    sStreetRoute = jarrayItem["short_name"].ToObject<string>();
                                                }
                                                else if (type != null && type.Equals("subpremise", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    sStreetInner = jarrayItem["short_name"].ToObject<string>();
                                                }
                                                else if (type != null && type.Equals("sublocality", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    sStreetDistrict = jarrayItem["short_name"].ToObject<string>();
                                                }
                                                else if (type != null && type.Equals("administrative_area_level_2", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    DetailCounty = jarrayItem["short_name"].ToObject<string>();
                                                }
                                            }
                                            if (string.Equals(sCountry, "GB", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                // UK doesn't recognize "State" prompt.
                                                DetailState = null;
                                                DetailStateLong = null;
                                            }
                                        }
                                    }
                                }

                                // Previously user entered a number. Restore it.
                                if (string.IsNullOrWhiteSpace(sStreetNumber) 
                                    && Terms != null && Terms.Count > 1 
                                    && !string.IsNullOrWhiteSpace(Terms[1])
                                    && sStreetRoute != null)
                                {
                                    string sQuery = Terms[1];
                                    int iDummy = 0;
                                    if (int.TryParse(sQuery.Replace("-", "").Replace(" ", ""), out iDummy))
                                    {
                                        if (sStreetRoute.IndexOf(Terms[1], StringComparison.InvariantCultureIgnoreCase) < 0)
                                        {
                                            sStreetNumber = Terms[1];
                                            Log.d(TAG, "GetDetails() Adding number from previous Terms back to street number");
                                        }
                                    }
                                }

                                // Sometimes Google returns lower level stuff when upper level is known. Example, 
                                // A Terms[3] value (ZIP) will be 03443, but Google returns 03443-4234 which is a
                                // sub-district. We want to preserve the ZIP that the user entered. Compare each.
                                foreach (string sTerm in Terms)
                                {
                                    if (!string.IsNullOrWhiteSpace(sTerm) && !string.IsNullOrWhiteSpace(DetailPostalCode))
                                    {
                                        if (DetailPostalCode.Equals(sTerm, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            break; // Not different. Leave the same.
                                        }
                                        else if (DetailPostalCode.IndexOf(sTerm, StringComparison.InvariantCultureIgnoreCase) == 0)
                                        {
                                            DetailPostalCode = sTerm; // Preserve value user entered over Google value
                                            Log.d(TAG, "GetDetails() Preserving previous PostalCode since it was more accurate");
                                            break;
                                        }
                                    }
                                }

                                // Ensures the += appends below start from an empty string rather
                                // than null when neither a route nor a number was found.
                                if (DetailStreet == null)
                                {
                                    DetailStreet = "";
                                }

                                // Built from number, then route, then subpremise after a space,
                                // then sublocality after ", " if anything precedes it. Example:
                                // number "10", route "R", subpremise "B", sublocality "D" gives
                                // "10 R B, D".
                                if (sStreetRoute != null && sStreetNumber != null)
                                {
                                    DetailStreet = sStreetNumber + " " + sStreetRoute;
                                }
                                else if (sStreetRoute != null)
                                {
                                    DetailStreet = sStreetRoute;
                                }
                                else if (sStreetNumber != null)
                                {
                                    DetailStreet = sStreetNumber;
                                }

                                if (sStreetInner != null)
                                {
                                    DetailStreet += " " + sStreetInner;
                                }
                                if (sStreetDistrict != null && sStreetDistrict.Length > 0)
                                {
                                    if (DetailStreet != null && DetailStreet.Length > 0) DetailStreet += ", ";
                                    DetailStreet += sStreetDistrict;
                                }

                                // The Location / Administrative Area (US specific)
                                if (DetailCity != null && DetailState != null
                                        && DetailCity.Equals(DetailState, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // If State is same as city, could be ambiguous and so remove it.
                                    DetailState = null;
                                }
                                // Compares the county with the long state name, not the short one,
                                // and when they match clears only the short DetailState, leaving
                                // DetailStateLong set.
                                if (DetailCounty != null && DetailStateLong != null
                                        && DetailCounty.Equals(DetailStateLong, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    DetailState = null; // Try county first
                                }
                                // Success depends only on the address components, so a later
                                // failure does not turn it back to false.
                                bSuccess = true;
                            }

                            #endregion address_components

                            #region geometry

                            // Latitude and longitude keep their earlier values when geometry or
                            // location is absent.
                            if (jobjResult.ContainsKey("geometry"))
                            {
                                jobj = jobjResult["geometry"].ToObject<JObject>();
                                if (jobj != null)
                                {
                                    jobj = jobj["location"].ToObject<JObject>();
                                    if (jobj != null)
                                    {
                                        DetailLatitude = jobj["lat"].ToObject<double>();
                                        DetailLongitude = jobj["lng"].ToObject<double>();
                                    }
                                }
                            }

                            #endregion geometry

                            #region other_detail

                            if (jobjResult.ContainsKey("formatted_address"))
                            {
                                DetailFormattedAddress = jobjResult["formatted_address"].ToObject<string>();
                            }

                            // The reply's name replaces any DetailName set earlier, for example by
                            // FillDetailsFromTerms.
                            if (jobjResult.ContainsKey("name"))
                            {
                                DetailName = jobjResult["name"].ToObject<string>();
                            }

                            if (jobjResult.ContainsKey("international_phone_number"))
                            {
                                DetailPhoneNumber = jobjResult["international_phone_number"].ToObject<string>();
                            }

                            if (jobjResult.ContainsKey("url"))
                            {
                                DetailURLGoogle = jobjResult["url"].ToObject<string>();
                            }

                            if (jobjResult.ContainsKey("website"))
                            {
                                DetailWebsite = jobjResult["website"].ToObject<string>();
                            }

                            // Convert "US" into "United States"
                            if (DetailCountry != null && DetailCountry.Length == 2)
                            {
                                // Uses the CurrentRegion instance when the code matches the
                                // machine's region, so its DisplayName comes from that object
                                // rather than from a newly built one.
                                if (RegionInfo.CurrentRegion.TwoLetterISORegionName.Equals(DetailCountry, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    DetailCountry = RegionInfo.CurrentRegion.DisplayName;
                                }
                                else
                                {
                                    DetailCountry = new RegionInfo(DetailCountry).DisplayName;
                                }
                            }

                            #endregion other_detail

                            #region types

                            // Types is refilled on each successful call. IsCompany and
                            // IsStreetAddress read this list.
                            if (jobjResult.ContainsKey("types"))
                            {
                                Types.Clear();
                                jarrayTypes = jobjResult["types"].ToObject<JArray>();
                                if (jarrayTypes != null && jarrayTypes.Count > 0)
                                {
                                    iTypesLen = jarrayTypes.Count;
                                    for (i = 0; i < iTypesLen; i++)
                                    {
                                        Types.Add(jarrayTypes[i].ToObject<string>());
                                    }
                                }
                            }

                            #endregion types

                            #region photos

                            if (jobjResult.ContainsKey("photos"))
                            {
                                // An entry is added to Photos only when it has html_attributions.
                                // A photo without height, width or photo_reference throws, which
                                // ends parsing through the catch.
                                this.Photos.Clear();
                                jarrayPhotos = jobjResult["photos"].ToObject<JArray>();
                                if (jarrayPhotos != null && jarrayPhotos.Count > 0)
                                {
                                    iPhotosLen = jarrayPhotos.Count;
                                    for (i = 0; i < iPhotosLen; i++)
                                    {
                                        jarrayItem = jarrayPhotos[i].ToObject<JObject>();
                                        pp = new PlacesPhoto();
                                        pp.Height = jarrayItem["height"].ToObject<int>();
                                        pp.Width = jarrayItem["width"].ToObject<int>();
                                        pp.PhotoReference = jarrayItem["photo_reference"].ToObject<string>();
                                        if (jarrayItem.ContainsKey("html_attributions"))
                                        {
                                            // Reuses the address-components variable to hold the
                                            // attribution array; the address data no longer needs
                                            // it at this point.
                                            jarrayAddrComps = jarrayItem["html_attributions"].ToObject<JArray>();
                                            iAddrLen = jarrayAddrComps.Count;
                                            for (int j = 0; j < iAddrLen; j++)
                                            {
                                                pp.HtmlAttributions.Add(jarrayAddrComps[j].ToObject<string>());
                                            }
                                            this.Photos.Add(pp);
                                        }
                                    }
                                }
                            }

                            #endregion photos

                            #region hours

                            if (jobjResult.ContainsKey("opening_hours"))
                            {
                                // Only the periods array is stored; other opening_hours keys are
                                // not read.
                                JObject oh = (JObject)jobjResult["opening_hours"].ToObject<JObject>();
                                if (oh != null && oh.ContainsKey("periods"))
                                {
                                    JArray ja = (JArray)oh["periods"].ToObject<JArray>();
                                    if (ja != null)
                                    {
                                        DetailHoursJSON = ja.ToString();
                                    }
                                }
                            }

                            #endregion hours

                            m_bRetrievedDetails = true;
                        }
                    }

                    #region status_codes

                    else if (sStatus.Equals("OVER_QUERY_LIMIT", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Log.d(TAG, "OVER_QUERY_LIMIT message");
                    }

                    #endregion status_codes
                }
                catch (Exception e)
                {
                    // Values assigned before the exception stay in the fields, and bSuccess keeps
                    // the value it had, so a failure after the address components were parsed
                    // still returns true.
                    Log.e(TAG, "JSObject() exception", e);
                }
            }

            Log.d(TAG, "getDetails()");
            return bSuccess;
        }

        /// <summary>
        /// Fill the DetailXXX fields from the Terms that have been given to us. This is for when
        /// user has entered an address and we want to keep it entered without any Google-input influence.
        /// </summary>
        public void FillDetailsFromTerms(int iStartField)
        {
            // The STARTFIELD value maps to the lowest field level it fills: 1 street, 2 city, 3
            // state, 4 country. The zip and company offsets are Terms counts above which the
            // street takes extra comma-joined terms.
            int iTermsField = 1;
            int iTermsZipOffset = 5;
            int iTermsCompanyOffest = 6;

            int i = 0;
            int iTermsLen = Terms.Count;
            // With no Terms, nothing is changed.
            if (iTermsLen == 0)
            {
                return;
            }

            // Walks backwards from the last term and stops before index 0. Example with five terms
            // t0..t4 where t3 is not a 5-digit number: country=t4, state=t3, city=t2, street=t1,
            // and DetailName stays unset because i reaches 0.
            if (iStartField == STARTFIELD_NAME)
            {
                // Search / Name / Query. Search specified term then Location.
                i = iTermsLen - 1;
                if (i > 0) DetailCountry = Get(i--);
                // A postal code is taken only when the term is five characters long and
                // Utility.isNumber accepts it; otherwise that term is read as the state.
                if (i > 0 && Get(i).Length == 5 && Utility.isNumber(Get(i))) DetailPostalCode = Get(i--);
                if (i > 0) DetailState = Get(i--);
                if (i > 0) DetailCity = Get(i--);
                if (i > 0) DetailStreet = Get(i--);

                // Relies on Types, so this branch runs only after GetDetails has filled Types; up
                // to two more preceding terms are put in front of the street, joined by spaces.
                if (IsStreetAddress())
                {
                    if (i > 0) DetailStreet = Get(i--) + " " + DetailStreet;
                    if (i > 0) DetailStreet = Get(i--) + " " + DetailStreet;

                    DetailName = DetailStreet;
                }
                else
                {
                    if (i > 0) DetailName = Get(i--);
                }

                // The name layout has no separate long state form, so the short value is copied.
                DetailStateLong = DetailState;
                return;
            }
            if (iStartField == STARTFIELD_STREET)
            {
                iTermsField = 1;
            }
            else if (iStartField == STARTFIELD_CITY)
            {
                iTermsField = 2;
            }
            else if (iStartField == STARTFIELD_STATE)
            {
                iTermsField = 3;
            }
            else if (iStartField == STARTFIELD_COUNTRY)
            {
                iTermsField = 4;
            }
            else if (iStartField == STARTFIELD_ZIP)
            {
                // The zip layout starts at the city because the postal code is read from the
                // level-4 block below, right after the state.
                iTermsField = 2;
            }
            else if (iStartField == STARTFIELD_COMPANY)
            {
                iTermsField = 1;

                // Offset of one more to make room for the added company name field
                iTermsZipOffset++;
                iTermsCompanyOffest++;
            }
            else if (iStartField == STARTFIELD_LOCATION)
            {
                iTermsField = 1;
            }

            i = 1; // Skip Terms[0] because it is the company or street name
            // Example for STARTFIELD_STREET with six terms t0..t5: street is "t1, t2" because 6 >
            // 5, then city=t3, state=t4, country=t5. With seven terms the street takes t1, t2 and
            // t3.
            if (iTermsField <= 1 && i < iTermsLen)
            {
                if (iStartField == STARTFIELD_COMPANY)
                {
                    DetailName = Get(i++);
                }
                if (i < iTermsLen) DetailStreet = Get(i++);

                if (iTermsLen > iTermsZipOffset && i < iTermsLen)
                {
                    DetailStreet = DetailStreet + ", " + Get(i++);
                }
                if (iTermsLen > iTermsCompanyOffest && i < iTermsLen)
                {
                    DetailStreet = DetailStreet + ", " + Get(i++);
                }
            }
            // The i < iTermsLen checks leave later fields untouched when Terms runs out. For
            // example, STARTFIELD_CITY with three terms sets city=t1 and state=t2 but no country.
            if (iTermsField <= 2 && i < iTermsLen) DetailCity = Get(i++);

            if (iTermsField <= 3 && i < iTermsLen)
            {
                DetailState = Get(i++);
                DetailStateLong = DetailState;
            }

            // Example for STARTFIELD_ZIP with five terms: city=t1, state=t2, postal code=t3,
            // country=t4. Other layouts skip the postal code and read the country directly.
            if (iTermsField <= 4 && i < iTermsLen)
            {
                if (iStartField == STARTFIELD_ZIP)
                {
                    DetailPostalCode = Get(i++);
                }
                if (i < iTermsLen) DetailCountry = Get(i++);
            }
        }

        /// <summary>
        /// True when any entry in Types equals "establishment" case-insensitively; other types do
        /// not affect the result.
        /// </summary>
        public bool IsCompany()
        {
            bool bCompany = false;
            bool bEstablishment = false;

            foreach (string sType in Types)
            {
                if (sType.Equals(TYPE_ESTABLISHMENT, StringComparison.InvariantCultureIgnoreCase))
                {
                    bEstablishment = true;
                }
            }
            if (bEstablishment)
            {
                bCompany = true;
            }
            return bCompany;
        }

        /// <summary>
        /// True when Types holds "street_address" or "street_number", in any letter case.
        /// </summary>
        public bool IsStreetAddress()
        {
            bool bStreetAddress = false;
            bool bAddrStreet = false;
            bool bGeocodeNumber = false;

            foreach (string sType in Types)
            {
                if (sType.Equals(TYPE_STREET_ADDRESS, StringComparison.InvariantCultureIgnoreCase))
                {
                    bAddrStreet = true;
                }
                else if (sType.Equals(TYPE_STREET_NUMBER, StringComparison.InvariantCultureIgnoreCase))
                {
                    bGeocodeNumber = true;
                }
            }
            if (bAddrStreet || bGeocodeNumber)
            {
                bStreetAddress = true;
            }
            return bStreetAddress;
        }

        /// <param name="sMapColor">Color name or HEX (RRGGBB). Example "926AA6" or "Grape"</param>
        public static int GetColorRGB(String sMapColor)
        {
            // Null or empty input returns 0 without building a color.
            if (sMapColor == null || sMapColor.Length == 0)
            {
                return 0;
            }
            // Starts as white, so a string that is neither a known name nor valid hex gives white.
            Color color = Colors.White;
            int iBlue = 0;
            int iGreen = 0;
            int iRed = 0;

            if (sMapColor.Equals(MAPCOLOR_BLACK, StringComparison.InvariantCultureIgnoreCase))
            {
                color = Colors.Black;
            }
            else if (sMapColor.Equals(MAPCOLOR_BROWN, StringComparison.InvariantCultureIgnoreCase))
            {
                color = Color.FromRgb(165, 42, 42);
            }
            else if (sMapColor.Equals(MAPCOLOR_GREEN, StringComparison.InvariantCultureIgnoreCase))
            {
                color = Colors.Green;
            }
            else if (sMapColor.Equals(MAPCOLOR_PURPLE, StringComparison.InvariantCultureIgnoreCase))
            {
                color = Color.FromRgb(128, 0, 128);
            }
            else if (sMapColor.Equals(MAPCOLOR_YELLOW, StringComparison.InvariantCultureIgnoreCase))
            {
                color = Colors.Yellow;
            }
            else if (sMapColor.Equals(MAPCOLOR_BLUE, StringComparison.InvariantCultureIgnoreCase))
            {
                color = Colors.Blue;
            }
            else if (sMapColor.Equals(MAPCOLOR_GRAY, StringComparison.InvariantCultureIgnoreCase))
            {
                color = Colors.Gray;
            }
            else if (sMapColor.Equals(MAPCOLOR_ORANGE, StringComparison.InvariantCultureIgnoreCase))
            {
                color = Color.FromRgb(255, 165, 0);
            }
            else if (sMapColor.Equals(MAPCOLOR_RED, StringComparison.InvariantCultureIgnoreCase))
            {
                color = Colors.Red;
            }
            else if (sMapColor.Equals(MAPCOLOR_WHITE, StringComparison.InvariantCultureIgnoreCase))
            {
                color = Colors.White;
            }
            else
            {
                try
                {
                    // Only the low 24 bits are used and any higher digits are masked away.
                    // Example: "926AA6" is 0x926AA6, so red 0x92=146, green 0x6A=106, blue
                    // 0xA6=166.
                    int iHexColor = Int32.Parse(sMapColor, NumberStyles.HexNumber);
                    iRed = (iHexColor & 0x00FF0000) >> 0x10;
                    iGreen = (iHexColor & 0x0000FF00) >> 0x08;
                    iBlue = iHexColor & 0x000000FF;
                    color = Color.FromRgb((Byte)iRed, (Byte)iGreen, (Byte)iBlue);
                }
                catch (FormatException)
                {
                    // Do nothing
                }
            }
            // Named and parsed colors both go through the same conversion, so callers get one
            // integer form for either input.
            return QuaviRex.Database.Categories.ToColorInt(color);
        }
    }
}
