/*
 * Converts between vCard text and flat contact records keyed by column name, in both directions.
 * On import, Parse hands the raw text to VCardData.ParseVCard and maps each entry through
 * ParseVCardEntry. That method fills numbered slots for emails, phones, addresses and URLs through
 * the ParseVCard* helpers, which share running counters so each slot is filled once. On export,
 * CreateVCard loads rows by id or takes a DataRow and writes a version 3.0 card line by line. It
 * goes through AddVCardString, AddVCardPhone and AddVCardAddress, all of which escape values
 * through ConvertVCardString.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Globalization;
using QuaviRex.Database;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// VCard parser to import/export to the contacts vcard format
    /// </summary>
    public static class VCardParser
    {
        private const string TAG = "VCardParser";

        /// <summary>
        /// Create a list of records from a vcard string
        /// </summary>
        /// <param name="sVCardData">The vcard data to be parsed</param>
        /// <returns>A list of columns found in each vcard entry</returns>
        public static List<Dictionary<string, object>> Parse(string sVCardData)
        {
            List<Dictionary<string, object>>    listRecords;
            List<VCardData>                     listEntries;

            // The list is created before the null check, so an empty result means entries were
            // found but none produced a record.
            listRecords = new List<Dictionary<string, object>>();

            // A null input returns null rather than an empty list, so callers must check for both
            // null and a zero count.
            if (sVCardData == null)
                return null;

            Log.d(TAG, "ParseVCard() START");

            // VCardData.ParseVCard splits the text into one VCardData per card; each is mapped
            // independently below.
            listEntries = VCardData.ParseVCard(sVCardData);
            if (listEntries != null && listEntries.Count > 0)
            {
                foreach (VCardData data in listEntries)
                {
                    Dictionary<string, object> record;

                    // ParseVCardEntry returns null only for a null card or a blank version; an
                    // unsupported version still yields an empty dictionary, and that gets added
                    // here.
                    record = ParseVCardEntry(data);
                    if (record != null)
                        listRecords.Add(record);
                }
            }
            else
            {
                // With no entries parsed at all, the method returns null instead of an empty list,
                // matching the null-input case.
                listRecords = null;
            }

            if (listRecords != null)
                Log.d(TAG, "ParseVCard() END - Returning " + listRecords.Count + " records");
            else
                Log.d(TAG, "ParseVCard() END - Returning no records");

            return listRecords;
        }

        /// <summary>
        /// Parse a single vcard entry from vcardData and return the open record or null
        /// on a failure
        /// </summary>
        /// <param name="vcardData">The vcard data to parse</param>
        /// <returns>A record containing the parsed vcard entry or null on failure</returns>
        public static Dictionary<string, object> ParseVCardEntry(VCardData vcardData)
        {
            Dictionary<string, object>  record;
            string                      sDateFormat;

            // Both guards return null so Parse can skip the entry; every later path returns a
            // dictionary, possibly empty.
            if (vcardData == null)
            {
                Log.e(TAG, "ParseVCardEntry() failed, invalid card");
                return null;
            }

            if (String.IsNullOrWhiteSpace(vcardData.Version))
            {
                Log.e(TAG, "ParseVCardEntry() failed, invalid vcard version");
                return null ;
            }

            record = new Dictionary<string, object>();
            // The only birthday layout accepted on import is four-digit year, two-digit month and
            // day separated by hyphens, the same layout CreateVCard writes.
            sDateFormat = "yyyy-MM-dd";

            // Only versions 2.1, 3.0 and 4.0 are mapped; any other version falls through to the
            // log and returns the empty record.
            if (vcardData.Version.Equals("2.1", StringComparison.InvariantCultureIgnoreCase) ||
                vcardData.Version.Equals("3.0", StringComparison.InvariantCultureIgnoreCase) ||
                vcardData.Version.Equals("4.0", StringComparison.InvariantCultureIgnoreCase))
            {
                string      sValue = null, sType;
                string[]    saData;
                int         iNdx, iOrdEmail, iOrdPhone, iOrdAddress, iOrdURL;
                VCardLine   line;

                // Collects the names of item-grouped lines consumed in the second pass so the
                // final logging pass can tell them apart from unsupported lines.
                string      sHandledValues = "";

                // Name
                sValue = vcardData.GetValue("N");
                // N holds components separated by semicolons in the order family, given, middle,
                // prefix, suffix; for example "Doe;John;Q;Dr.;Jr." sets lastName Doe, firstName
                // John, middleName Q, prefix Dr. and suffix Jr., and a shorter value sets only the
                // leading fields.
                if (sValue != null && sValue.Length > 0)
                {
                    saData = Utility.StringToArray(sValue, ";", false);
                    if (saData.Length >= 1)
                        record["lastName"] = saData[0];
                    if (saData.Length >= 2)
                        record["firstName"] = saData[1];
                    if (saData.Length >= 3)
                        record["middleName"] = saData[2];
                    if (saData.Length >= 4)
                        record["prefix"] = saData[3];
                    if (saData.Length >= 5)
                        record["suffix"] = saData[4];
                }

                // Full name
                sValue = vcardData.GetValue("FN");
                if (sValue != null && sValue.Length > 0)
                {
                    record["fullName"] = sValue;
                }

                // Company name
                sValue = vcardData.GetValue("ORG");
                if (sValue != null && sValue.Length > 0)
                {
                    // ORG may carry trailing empty unit components, so "Acme;;" is cut back to
                    // "Acme"; inner semicolons are kept.
                    while (sValue.EndsWith(";"))
                        sValue = sValue.Substring(0, sValue.Length - 1);

                    record["companyName"] = sValue;
                }

                sValue = vcardData.GetValue("NICKNAME");
                if (sValue != null && sValue.Length > 0)
                {
                    record["nickname"] = sValue;
                }

                sValue = vcardData.GetValue("TITLE");
                if (sValue != null && sValue.Length > 0)
                {
                    record["jobTitle"] = sValue;
                }
                
                sValue = vcardData.GetValue("CATEGORIES");
                if (sValue != null && sValue.Length > 0)
                {
                    // Categories arrive comma separated but the record stores them semicolon
                    // separated, so "Work,Friends" becomes "Work;Friends" before being normalised
                    // into multiCategory and reduced to its first entry for clxcategory.
                    sValue = sValue.Replace(",", ";");
                    record["multiCategory"] = BaseTable.NormalizeList(sValue);
                    record["clxcategory"] = BaseTable.FirstInList(sValue);
                }

                sValue = vcardData.GetValue("NOTE");
                if (sValue != null && sValue.Length > 0)
                {
                    record["notes"] = sValue;
                }

                // Birthday
                sValue = vcardData.GetValue("BDAY");
                if (sValue != null && sValue.Length > 0)
                {
                    // An exact parse throws on any other layout, for example a compact value
                    // without hyphens; the exception is logged and the birthday key is simply left
                    // unset.
                    try
                    {
                        if (sValue != null && sValue.Length > 0)
                        {
                            record["birthday"] = Contacts.ConvertBirthdayAnniversary(DateTime.ParseExact(sValue, sDateFormat, CultureInfo.InvariantCulture));
                        }
                    }
                    catch (Exception e)
                    {
                        Log.e(TAG, "ParseVCard() birthday parse (" + sValue + ")", e);
                    }
                }

                // URLS
                iNdx = 0;
                // Walks every URL line by index until GetValue returns null; the slot counter only
                // advances when ParseVCardURL accepts the value, so once three slots are used
                // later URLs are ignored.
                sValue = vcardData.GetValue("URL", iNdx);
                sType = vcardData.GetValue("TYPE", iNdx);
                iOrdURL = 1;
                while (sValue != null)
                {
                    if (ParseVCardURL(sValue, sType, record, iOrdURL))
                        iOrdURL++;

                    iNdx++;
                    sValue = vcardData.GetValue("URL", iNdx);
                    sType = vcardData.GetValue("TYPE", iNdx);
                }

                // Emails
                iNdx = 0;
                // Emails use GetType for the type list and advance iOrdEmail only on success;
                // ParseVCardEmail stops accepting after slot 3.
                sValue = vcardData.GetValue("EMAIL", iNdx);
                sType = vcardData.GetType("EMAIL", iNdx);
                iOrdEmail = 1;
                while (sValue != null)
                {
                    if (ParseVCardEmail(sValue, sType, record, iOrdEmail))
                        iOrdEmail++;

                    iNdx++;
                    sValue = vcardData.GetValue("EMAIL", iNdx);
                    sType = vcardData.GetType("EMAIL", iNdx);
                }

                // Phones
                iNdx = 0;
                // Phones follow the same pattern with up to ten slots; the type list drives the
                // label chosen in ParseVCardPhone.
                sValue = vcardData.GetValue("TEL", iNdx);
                sType = vcardData.GetType("TEL", iNdx);
                iOrdPhone = 1;
                while (sValue != null)
                {
                    if (ParseVCardPhone(sValue, sType, record, iOrdPhone))
                        iOrdPhone++;

                    iNdx++;
                    sValue = vcardData.GetValue("TEL", iNdx);
                    sType = vcardData.GetType("TEL", iNdx);
                }

                // Addresses
                iNdx = 0;
                // Addresses fill up to three slots; an ADR value with fewer than six components is
                // rejected and does not consume a slot.
                sValue = vcardData.GetValue("ADR", iNdx);
                sType = vcardData.GetType("ADR", iNdx);
                iOrdAddress = 1;
                while (sValue != null)
                {
                    if (ParseVCardAddress(sValue, sType, record, iOrdAddress))
                        iOrdAddress++;

                    iNdx++;
                    sValue = vcardData.GetValue("ADR", iNdx);
                    sType = vcardData.GetType("ADR", iNdx);
                }

                // Customs
                iNdx = 0;
                // Custom text lines are read whole through GetVCardLine so that both the TYPE and
                // VALUE parameters are available.
                while ((line = vcardData.GetVCardLine("X-MS-TEXT", iNdx)) != null)
                {
                    if (line.Values.ContainsKey("TYPE"))
                        sType = line.Values["TYPE"];
                    else
                        sType = "";

                    // The TYPE must begin with CUSTOM followed by a slot number, for example
                    // CUSTOM7, which is the form CreateVCard writes for custom fields.
                    if (sType.ToUpper().StartsWith("CUSTOM", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (line.Values.ContainsKey("VALUE"))
                            sValue = line.Values["VALUE"];
                        else
                            sValue = "";

                        int iOrdCustom = 0;
                        try
                        {
                            // Substring(6) drops the six letters of CUSTOM, so CUSTOM7 gives 7 and
                            // the value is stored under that custom field; a missing or
                            // non-numeric suffix throws and the line is skipped silently.
                            iOrdCustom = Int32.Parse(sType.Substring(6));
                            record[Contacts.Fields.GetCustomValue(iOrdCustom)] = sValue;
                        }
                        catch (Exception)
                        {
                            // Unhandled custom
                            ;
                        }
                    }

                    iNdx++;
                }

                // Pic
                sValue = vcardData.GetValue("PHOTO");
                // The picture is kept only when the ENCODING parameter is b; the base64 text is
                // stored as is without being decoded.
                string sEncoding = vcardData.GetNamedValue("PHOTO", "ENCODING", 0);
                if (sValue != null && sValue.Length > 0 &&
                    (sEncoding != null && sEncoding.Equals("b", StringComparison.InvariantCultureIgnoreCase)))
                {
                    try
                    {
                        record["pictureBase64"] = sValue;
                    }
                    catch (Exception e)
                    {
                        Log.e(TAG, "parseVCard() failed to parse base64 encoded picture", e);
                    }
                }

                // Second pass over all lines for grouped properties such as item1.EMAIL; the slot
                // counters continue from the first pass, so grouped entries fill the slots left
                // after the plain ones.
                int iLines = vcardData.Lines.Count;
                for (int ii = 0; ii < iLines; ii++)
                {
                    line = vcardData.Lines[ii];
                    // IndexOf greater than zero requires a dot that is not the first character, so
                    // a name like item1.TEL qualifies while one with no dot does not.
                    if (line.Name.ToLower().StartsWith("item", StringComparison.InvariantCultureIgnoreCase) &&
                        line.Name.IndexOf(".") > 0)
                    {
                        // For item1.EMAIL the dot is at index 5, giving label item1 and property
                        // EMAIL; only the property part picks the handler.
                        int iDot = line.Name.IndexOf(".");

                        string sLabel = line.Name.Substring(0, iDot);
                        string sType1 = line.Name.Substring(iDot + 1);

                        if (sType1 != null && sType1.Length > 0)
                        {
                            if (line.Values.ContainsKey("VALUE"))
                                sValue = line.Values["VALUE"];
                            else
                                sValue = "";

                            if (line.Values.ContainsKey("TYPE"))
                                sType = line.Values["TYPE"];
                            else
                                sType = "";

                            // Each matched line is added to sHandledValues whether or not its slot
                            // was accepted, so it is not reported as unsupported later.
                            if (sType1.Equals("EMAIL", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (ParseVCardEmail(sValue, sType, record, iOrdEmail))
                                    iOrdEmail++;

                                sHandledValues += line.Name + ",";
                            }
                            else if (sType1.Equals("ADR", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (ParseVCardAddress(sValue, sType, record, iOrdAddress))
                                    iOrdAddress++;

                                sHandledValues += line.Name + ",";
                            }
                            else if (sType1.Equals("TEL", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (ParseVCardPhone(sValue, sType, record, iOrdPhone))
                                    iOrdPhone++;

                                sHandledValues += line.Name + ",";
                            }
                            else if (sType1.Equals("URL", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (ParseVCardURL(sValue, sType, record, iOrdURL))
                                    iOrdURL++;

                                sHandledValues += line.Name + ",";
                            }
                        }
                    }
                }

                // Name and company keys are forced to empty strings so the as string casts below
                // never see a missing key, which would make the indexer throw.
                if (!record.ContainsKey("firstName"))
                    record["firstName"] = "";

                if (!record.ContainsKey("middleName"))
                    record["middleName"] = "";

                if (!record.ContainsKey("lastName"))
                    record["lastName"] = "";

                if (!record.ContainsKey("prefix"))
                    record["prefix"] = "";

                if (!record.ContainsKey("suffix"))
                    record["suffix"] = "";

                if (!record.ContainsKey("companyName"))
                    record["companyName"] = "";

                // fullName is built from the name parts only when the card had no FN value.
                if(!record.ContainsKey("fullName"))
                    record["fullName"] = Contacts.CreateFullName(record["firstName"] as string, record["middleName"] as string,
                        record["lastName"] as string, record["prefix"] as string, record["suffix"] as string);

                // No earlier step sets displayText, so it is always derived here from the name
                // parts and company.
                if(!record.ContainsKey("displayText"))
                    record["displayText"] = Contacts.CreateFileAs(record["firstName"] as string, record["middleName"] as string,
                        record["lastName"] as string, record["companyName"] as string);

                // Final pass, used only for logging, that reports lines not recorded in
                // sHandledValues; the check is a substring search on the comma-joined names.
                iLines = vcardData.Lines.Count;
                for (int ii = 0; ii < iLines; ii++)
                {
                    line = vcardData.Lines[ii];

                    // If we didn't mess with the line
                    if (sHandledValues.IndexOf(line.Name) < 0)
                    {
                        // Photo lines are logged by name only, without their parameters.
                        if (line.Name.Equals("PHOTO", StringComparison.InvariantCultureIgnoreCase))
                            Log.d(TAG, "Unsupported VCard line: " + line.Name);
                        else
                            Log.d(TAG, "Unsupported VCard line: " + line.Name + "[" + line.Values.ToString() + "]");
                    }
                }
            }
            else
            {
                Log.d(TAG, "ParseVCardEntry() Unsupported vcard version " + vcardData.Version);
            }

            // The record is returned even for an unsupported version, in which case it is empty.
            return record;
        }

        /// <summary>
        /// Parse the email fields of a vcard
        /// </summary>
        /// <param name="sValue">The email address</param>
        /// <param name="sType">Any additional values - none used for contacts</param>
        /// <param name="values">Parsed data is stored here</param>
        /// <param name="iOnEmail">Current email entry in vcard being parsed</param>
        /// <returns>true if the email is one we are using, false otherwise</returns>
        private static bool ParseVCardEmail(string sValue, string sType, Dictionary<string, object> values, int iOnEmail)
        {
            bool bReturn = false;

            // Accepts slots 1 to 3 only; the email label is always stored as 0 and the type list
            // is not read.
            if (iOnEmail <= 3)
            {
                values[Contacts.Fields.GetEmailLabel(iOnEmail)] = 0;
                values[Contacts.Fields.GetEmailValue(iOnEmail)] = sValue;
                bReturn = true;
            }

            return bReturn;
        }

        /// <summary>
        /// Parse the address line into a string for storing in the database
        /// </summary>
        /// <param name="sValue">The address from the vcard to be parsed</param>
        /// <param name="sType">The comma separated list of the address types</param>
        /// <param name="values">Parsed vcard values are stored here</param>
        /// <param name="iOnAddress">Which address is being parsed 1-3</param>
        /// <returns>True if this is an address we are using, false otherwise</returns>
        private static bool ParseVCardAddress(string sValue, string sType, Dictionary<string, object> values, int iOnAddress)
        {
            bool    bReturn = false;
            string[] saData = null;
            int     iType = 0;

            // A null or empty value, or a slot beyond 3, is rejected without touching the record.
            if (iOnAddress <= 3 && sValue != null && sValue.Length > 0)
            {
                saData = Utility.StringToArray(sValue, ";", false);
                // Components follow the vCard ADR order, where indexes 0 and 1 are PO box and
                // extended address; those two are not stored, and indexes 2 to 5 become street,
                // city, state and postal code.
                if (saData.Length >= 6)
                {
                    // sType must not be null because ToUpper is called on it directly.
                    sType = sType.ToUpper();
                    // Wrapping in commas lets a whole token match, so ",WORK," matches
                    // "work,postal" but not a token that merely contains WORK; WORK is checked
                    // before HOME, so "HOME,WORK" is labelled Work.
                    sType = "," + sType + ",";

                    if (sType.IndexOf(",WORK,") >= 0)
                        iType = (int)Contacts.AddressLabel.Work;
                    else if (sType.IndexOf(",HOME,") >= 0)
                        iType = (int)Contacts.AddressLabel.Home;
                    else
                        iType = (int)Contacts.AddressLabel.Other;

                    values[Contacts.Fields.GetAddressLabel(iOnAddress)] = iType;
                    values[Contacts.Fields.GetAddressStreet(iOnAddress)] = saData[2];
                    values[Contacts.Fields.GetAddressCity(iOnAddress)] = saData[3];
                    values[Contacts.Fields.GetAddressState(iOnAddress)] = saData[4];
                    values[Contacts.Fields.GetAddressZipCode(iOnAddress)] = saData[5];
                    // Country is optional; a six-component address stores an empty country so the
                    // key always exists for the freeform text below.
                    if (saData.Length >= 7)
                        values[Contacts.Fields.GetAddressCountry(iOnAddress)] = saData[6];
                    else
                        values[Contacts.Fields.GetAddressCountry(iOnAddress)] = "";

                    // The freeform address is rebuilt from the values just stored, so it always
                    // matches the individual fields of this slot.
                    values[Contacts.Fields.GetAddressFreeform(iOnAddress)] = Contacts.CreateFullAddress(
                        values[Contacts.Fields.GetAddressStreet(iOnAddress)] as string,
                        values[Contacts.Fields.GetAddressCity(iOnAddress)] as string,
                        values[Contacts.Fields.GetAddressState(iOnAddress)] as string,
                        values[Contacts.Fields.GetAddressZipCode(iOnAddress)] as string,
                        values[Contacts.Fields.GetAddressCountry(iOnAddress)] as string);

                    bReturn = true;
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Parse the phone related fields of a vcard
        /// </summary>
        /// <param name="sValue">The phone number</param>
        /// <param name="sType">The comma separated list of the phone types</param>
        /// <param name="values">Parsed vcard data is stored here</param>
        /// <param name="iOnPhone">Which phone number this is 1-10</param>
        /// <returns>True if this phone number is one we use, false otherwise</returns>
        private static bool ParseVCardPhone(string sValue, string sType, Dictionary<string, object> values, int iOnPhone)
        {
            bool    bReturn = false;
            int     iType = 0;

            // Up to ten phone slots; sType must be non-null since it is upper-cased directly.
            if (iOnPhone <= 10)
            {
                sType = sType.ToUpper();
                sType = "," + sType + ",";

                // Combined types are tested before single ones, so "HOME,FAX" gives FaxHome rather
                // than Home and "WORK,CELL" gives WorkMobile rather than Work; anything unmatched
                // becomes Other.
                if (sType.IndexOf(",HOME,") >= 0 && sType.IndexOf(",FAX,") >= 0)
                    iType = (int)Contacts.PhoneLabel.FaxHome;
                else if (sType.IndexOf(",WORK,") >= 0 && sType.IndexOf(",FAX,") >= 0)
                    iType = (int)Contacts.PhoneLabel.FaxWork;
                else if (sType.IndexOf(",WORK,") >= 0 && sType.IndexOf(",CELL,") >= 0)
                    iType = (int)Contacts.PhoneLabel.WorkMobile;
                else if (sType.IndexOf(",WORK,") >= 0 && sType.IndexOf(",PAGER,") >= 0)
                    iType = (int)Contacts.PhoneLabel.WorkPager;
                else if (sType.IndexOf(",WORK,") >= 0)
                    iType = (int)Contacts.PhoneLabel.Work;
                else if (sType.IndexOf(",HOME,") >= 0)
                    iType = (int)Contacts.PhoneLabel.Home;
                else if (sType.IndexOf(",ISDN,") >= 0)
                    iType = (int)Contacts.PhoneLabel.ISDN;
                else if (sType.IndexOf(",CELL,") >= 0)
                    iType = (int)Contacts.PhoneLabel.Mobile;
                else if (sType.IndexOf(",MSG,") >= 0)
                    iType = (int)Contacts.PhoneLabel.MMS;
                else if (sType.IndexOf(",PAGER,") >= 0)
                    iType = (int)Contacts.PhoneLabel.Pager;
                else
                    iType = (int)Contacts.PhoneLabel.Other;

                // Strips a uri: prefix and then a tel: prefix, so "uri:tel:+1 555 0100" and
                // "tel:+1 555 0100" both end up as "+1 555 0100" after trimming.
                if (sValue.ToLower().StartsWith("uri:", StringComparison.InvariantCultureIgnoreCase))
                    sValue = sValue.Substring(4);

                if (sValue.ToLower().StartsWith("tel:", StringComparison.InvariantCultureIgnoreCase))
                    sValue = sValue.Substring(4);

                sValue = sValue.Trim();

                values[Contacts.Fields.GetPhoneLabel(iOnPhone)] = iType;
                values[Contacts.Fields.GetPhoneValue(iOnPhone)] = sValue;
                bReturn = true;
            }

            return bReturn;
        }

        /// <summary>
        /// Parse the URL related fields of a vcard
        /// </summary>
        /// <param name="sValue">The url</param>
        /// <param name="sType">The URL type</param>
        /// <param name="values">Parsed vcard data is stored here</param>
        /// <param name="iOnURL">Which URL this is 1-3</param>
        /// <returns>True if this url is one we use, false otherwise</returns>
        private static bool ParseVCardURL(string sValue, string sType, Dictionary<string, object> values, int iOnURL)
        {
            bool bReturn = false;

            // Accepts slots 1 to 3; the URL label is always stored as 0 and sType is not used.
            if (iOnURL <= 3)
            {
                values[Contacts.Fields.GetUrlLabel(iOnURL)] = 0;
                values[Contacts.Fields.GetUrlURL(iOnURL)] = sValue;
                bReturn = true;
            }

            return bReturn;
        }

        /// <summary>
        /// Create a vcard entry for a single contact
        /// </summary>
        /// <param name="lID">ID of the contact record to create a vcard for</param>
        /// <returns>A vcard data (or null on failure)</returns>
        public static string CreateVCard(long lID)
        {
            // An id of 0 is treated as invalid; any other id is wrapped in a one-item list for the
            // batch overload.
            if (lID == 0)
            {
                Log.e(TAG, "CreateVCard() invalid id");
                return null;
            }

            var lst = new List<long>();
            lst.Add(lID);

            return CreateVCard(lst);
        }

        /// <summary>
        /// Create the vcard data for a group of contact records
        /// </summary>
        /// <param name="listIds">The contact record id's</param>
        /// <returns>The vcard data (or null)</returns>
        public static string CreateVCard(List<long> listIds)
        {
            // A null or empty list returns null, while ids that match no rows produce an empty
            // string.
            if (listIds == null || listIds.Count == 0)
            {
                Log.e(TAG, "CreateVCard() invalid id");
                return null;
            }

            StringBuilder sbVCard = new StringBuilder();
            foreach (long id in listIds)
            {
                // The table is disposed after its rows are converted; every row returned for an id
                // becomes its own card.
                using (var dt = App.DB.Contacts.GetRecord(id))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            var rc = CreateVCard(dr);
                            // Cards are appended back to back in id order, and a row that yields
                            // no text is skipped.
                            if (!String.IsNullOrWhiteSpace(rc))
                                sbVCard.Append(rc);
                        }
                    }
                }
            }

            return sbVCard.ToString();
        }

        /// <summary>
        /// Create a vcard entry for the specified recordset - creates one vcard for the entire recordset
        /// </summary>
        /// <param name="record">Contact to create a vcard for</param>
        /// <returns>A vcard data (or null on failure)</returns>
        public static string CreateVCard(DataRow record)
        {
            if(record == null)
            {
                Log.e(TAG, "CreateVCard() invalid datarow");
                return null;
            }

            // The row must contain every column read below; the label columns must hold long
            // values because they are unboxed with a direct cast.
            StringBuilder sb = new StringBuilder();
            string      sLastName = null, sFirstName = null,
                        sName = null, sCompanyName = null, sBirthday = null,
                        sCategory = null;
            int         iPhone, iAdr, iEmail;
            DateTime    dt = DateTime.MinValue;

            string      sDateFormat = "yyyy-MM-dd";
            string      sDateTimeFormat = "yyyyMMdd'T'HHmmss'Z'";

            // Builds the N value as last;first with each part escaped first, for example Doe and
            // John give "Doe;John"; with no last name the result is just the first name and no
            // separator.
            sLastName = ConvertVCardString(record["lastName"] as string);
            if (sLastName != null && sLastName.Length > 0)
                sLastName += ";";
            sLastName += ConvertVCardString(record["firstName"] as string);
            sLastName = sLastName.Trim();

            // FN is given name then family name, for example "John Doe", and is escaped later when
            // added.
            sFirstName = record["firstName"] as string;
            if (sFirstName != null && sFirstName.Length > 0)
                sFirstName += " ";
            sFirstName += record["lastName"] as string;
            sFirstName = sFirstName.Trim();

            sCompanyName = record["companyName"] as string;
            // companyName must be non-null in the row since Trim is called on it directly.
            sCompanyName = sCompanyName.Trim();

            sCategory = record["multiCategory"] as string;
            if (sCategory != null && sCategory.Length > 0)
            {
                // Stored categories are semicolon separated; they are turned into a comma list
                // with leading and trailing commas removed, so ";Work;Friends;" becomes
                // "Work,Friends".
                sCategory = sCategory.Replace(";", ",");
                while (sCategory.StartsWith(","))
                    sCategory = sCategory.Substring(1);
                while (sCategory.EndsWith(","))
                    sCategory = sCategory.Substring(0, sCategory.Length - 1);
            }

            // The birthday is written only when the converted date counts as set, using the same
            // layout the importer expects.
            dt = Contacts.ConvertBirthdayAnniversary(record["birthday"] as string);
            if (BaseTable.IsDateSet(dt))
                sBirthday = dt.ToString(sDateFormat);

            sb.Append("BEGIN:VCARD");
            // Lines are joined with CRLF placed before each new line, so every helper below starts
            // its output with \r\n.
            sb.Append("\r\nVERSION:3.0");

            // N is written without conversion because its components were already escaped and the
            // separating semicolon must stay literal.
            AddVCardString(sb, "N", sLastName, false);
            AddVCardString(sb, "FN", sFirstName);
            AddVCardString(sb, "NICKNAME", record["nickname"] as string);
            AddVCardString(sb, "TITLE", record["jobTitle"] as string);
            AddVCardString(sb, "ORG", sCompanyName);
            AddVCardString(sb, "CATEGORIES", sCategory);
            AddVCardString(sb, "NOTE", record["notes"] as string);
            AddVCardString(sb, "BDAY", sBirthday);

            // The three email slots are all written with the same PREF and INTERNET parameters;
            // empty slots produce no line.
            AddVCardString(sb, "EMAIL;PREF;INTERNET", record["emailValue1"] as string);
            AddVCardString(sb, "EMAIL;PREF;INTERNET", record["emailValue2"] as string);
            AddVCardString(sb, "EMAIL;PREF;INTERNET", record["emailValue3"] as string);

            // All ten phone slots are visited; AddVCardString drops those with empty numbers.
            iPhone = 10;
            for (int ii = 0; ii < iPhone; ii++)
            {
                AddVCardPhone(sb, (long)record[Contacts.Fields.GetPhoneLabel(ii + 1)],
                    record[Contacts.Fields.GetPhoneValue(ii + 1)] as string);
            }

            iPhone = 3;
            for (int ii = 0; ii < iPhone; ii++)
            {
                // Each of the three URL slots is written as a work URL regardless of its stored
                // label.
                AddVCardString(sb, "URL;WORK", record[Contacts.Fields.GetUrlURL(ii + 1)] as string);
            }

            iAdr = 3;
            for (int ii = 0; ii < iAdr; ii++)
            {
                // PO box and extended address are passed as null because the record has no columns
                // for them.
                AddVCardAddress(sb, (long)record[Contacts.Fields.GetAddressLabel(ii + 1)],
                    null, null, record[Contacts.Fields.GetAddressStreet(ii + 1)] as string,
                    record[Contacts.Fields.GetAddressCity(ii + 1)] as string,
                    record[Contacts.Fields.GetAddressState(ii + 1)] as string,
                    record[Contacts.Fields.GetAddressZipCode(ii + 1)] as string,
                    record[Contacts.Fields.GetAddressCountry(ii + 1)] as string);
            }

            iEmail = 20;
            for (int ii = 0; ii < iEmail; ii++)
            {
                // Twenty custom fields are written as X-MS-TEXT;CUSTOM1 to CUSTOM20, the form the
                // importer maps back by number.
                AddVCardString(sb, "X-MS-TEXT;CUSTOM" + (ii + 1).ToString(), record[Contacts.Fields.GetCustomValue(ii + 1)] as string);
            }

            // REV records the export time in UTC in basic ISO form with a trailing Z.
            sb.Append("\r\nREV:" + DateTime.UtcNow.ToString(sDateTimeFormat));

            sb.Append("\r\nEND:VCARD");

            Log.d(TAG, "createVCard()\r\n" + sb.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// Append the contents of sValue on a line to sb
        /// </summary>
        /// <param name="sb">The string to append to</param>
        /// <param name="sField">The vcard field name</param>
        /// <param name="sValue">The vcard field value</param>
        private static void AddVCardString(StringBuilder sb, string sField, string sValue)
        {
            // Escaping is on by default; only N and ADR callers turn it off because they build
            // their own separators.
            AddVCardString(sb, sField, sValue, true);
        }

        /// <summary>
        /// Append the contents of sValue on a line to sb
        /// </summary>
        /// <param name="sb">The string to append to</param>
        /// <param name="sField">The vcard field name</param>
        /// <param name="sValue">The vcard field value</param>
        /// <param name="bConvertString">Do any special character substitution necessary</param>
        private static void AddVCardString(StringBuilder sb, string sField, string sValue, bool bConvertString)
        {
            // Null or empty values produce no line at all, which is how optional fields are left
            // out.
            if (sValue != null && sValue.Length > 0)
            {
                if (bConvertString)
                {
                    // NOTE escapes semicolons with a backslash while every other field uses the
                    // =3B form.
                    bool bSemicolonAlternate = (sField != null && sField.Equals("NOTE", StringComparison.InvariantCultureIgnoreCase));
                    sValue = ConvertVCardString(sValue, bSemicolonAlternate);
                }

                // The value is trimmed after escaping, so surrounding whitespace is dropped but
                // escaped line breaks are kept.
                sb.Append("\r\n" + sField + ":" + sValue.Trim());
            }
        }

        /// <summary>
        /// Encodes a string as a proper quoted printable string
        /// NOTE: well really this should be done for all vcard entries except for the group fields and the US-MS-TEXT custom fields that Outlook gives us
        /// </summary>
        /// <param name="sValue">The string to encode</param>
        /// <returns>The encoded string</returns>
        private static string ConvertVCardString(string sValue)
        {
            return ConvertVCardString(sValue, false);
        }

        /// <summary>
        /// Encodes a string as a proper quoted printable string
        /// NOTE: well really this should be done for all vcard entries except for the group fields and the US-MS-TEXT custom fields that Outlook gives us
        /// </summary>
        /// <param name="sValue">The string to encode</param>
        /// <param name="bSemicolonAlternate">Use the alternate semicolon encoding (escaped ;)</param>
        /// <returns>The encoded string</returns>
        private static string ConvertVCardString(string sValue, bool bSemicolonAlternate)
        {
            if (sValue != null && sValue.Length > 0)
            {
                // Backslashes are doubled first so the backslashes added by the later steps are
                // not doubled again.
                sValue = sValue.Replace("\\", "\\\\");
                // All line endings are folded to \n and then written as the two characters
                // backslash and n, so "a\r\nb" becomes "a\nb" on one line.
                sValue = sValue.Replace("\r\n", "\n");
                sValue = sValue.Replace("\r", "\n");
                sValue = sValue.Replace("\n", "\\n");
                // Equals signs become =3D before the semicolon step, so the =3B produced there is
                // not altered; "a=b;c" becomes "a=3Db=3Bc".
                sValue = sValue.Replace("=", "=3D");
                if (bSemicolonAlternate)
                    sValue = sValue.Replace(";", "\\;");
                else
                    sValue = sValue.Replace(";", "=3B");
            }

            return sValue;
        }

        /// <summary>
        /// Append the contents of sValue and the label type on a line to sb
        /// </summary>
        /// <param name="sb">The string to append to</param>
        /// <param name="lPhoneType">The phone label type</param>
        /// <param name="sValue">The vcard field value</param>
        private static void AddVCardPhone(StringBuilder sb, long lPhoneType, string sValue)
        {
            string sLabel = null;

            // Maps each stored phone label to a lower-case type list; the importer reads these
            // back through its comma-token matching.
            switch ((Contacts.PhoneLabel)lPhoneType)
            {
                case Contacts.PhoneLabel.Car:
                    sLabel = "car,voice";
                    break;
                case Contacts.PhoneLabel.Home:
                    sLabel = "home,voice";
                    break;
                case Contacts.PhoneLabel.ISDN:
                    sLabel = "isdn,voice";
                    break;
                case Contacts.PhoneLabel.Mobile:
                    sLabel = "cell,voice";
                    break;
                case Contacts.PhoneLabel.FaxHome:
                    sLabel = "fax,home,voice";
                    break;
                case Contacts.PhoneLabel.FaxWork:
                    sLabel = "fax,work,voice";
                    break;
                case Contacts.PhoneLabel.MMS:
                    sLabel = "msg";
                    break;
                case Contacts.PhoneLabel.Pager:
                    sLabel = "pager,voice";
                    break;
                case Contacts.PhoneLabel.Work:
                    sLabel = "work,voice";
                    break;
                case Contacts.PhoneLabel.WorkMobile:
                    sLabel = "cell,work,voice";
                    break;
                case Contacts.PhoneLabel.WorkPager:
                    sLabel = "pager,work,voice";
                    break;
                // Labels with no case, including Other, leave sLabel null, and concatenation with
                // null yields just "TEL;TYPE=".
                default:
                    break;
            }

            sLabel = "TEL;TYPE=" + sLabel;

            AddVCardString(sb, sLabel, sValue);
        }

        private static void AddVCardAddress(StringBuilder sb, long lAddressType, string sPOBox, string sExtendedAddress,
            string sStreet, string sLocality, string sRegion, string sPostalCode, string sCountry)
        {
            string sValue = null, sTypeLabel = null;

            // Only Home, Work and Other get a type; Other is written as postal, which the importer
            // reads back as Other, and any other label leaves an empty TYPE.
            switch ((Contacts.AddressLabel)lAddressType)
            {
                case Contacts.AddressLabel.Home:
                    sTypeLabel = "home";
                    break;
                case Contacts.AddressLabel.Work:
                    sTypeLabel = "work";
                    break;
                case Contacts.AddressLabel.Other:
                    sTypeLabel = "postal";
                    break;
            }

            // Builds the seven ADR components in vCard order, each escaped and joined by
            // semicolons, for example street Main St and city Springfield give ";;Main
            // St;Springfield;;;".
            sValue = "";
            if (sPOBox != null)
                sValue += ConvertVCardString(sPOBox);   // PO Box
            sValue += ";";
            if (sExtendedAddress != null)
                sValue += ConvertVCardString(sExtendedAddress);  // Extended Address (apt/unit/building)
            sValue += ";";
            if (sStreet != null)
                sValue += ConvertVCardString(sStreet);  // Street
            sValue += ";";
            if (sLocality != null)
                sValue += ConvertVCardString(sLocality);             // City
            sValue += ";";
            if (sRegion != null)
                sValue += ConvertVCardString(sRegion);                  // State
            sValue += ";";
            if (sPostalCode != null)
                sValue += ConvertVCardString(sPostalCode);            // Zip
            sValue += ";";
            if(sCountry != null)
                sValue += ConvertVCardString(sCountry);             // Country

            // Six semicolons means every component was null or empty, so the value is cleared and
            // AddVCardString writes no line for this slot.
            if (sValue.Equals(";;;;;;", StringComparison.InvariantCultureIgnoreCase))
                sValue = null;

            sTypeLabel = "ADR;TYPE=" + sTypeLabel;

            // Conversion is off because the components were escaped above and the semicolon
            // separators must stay literal.
            AddVCardString(sb, sTypeLabel, sValue, false);
        }
    }
}
