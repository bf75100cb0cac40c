/*
 * Links the deal database with the QuoteWerks helper. It opens or creates quote documents for
 * deals, and it copies quote data back into the deal record when a document is saved. EditDocument
 * and CreateDocument register for helper events and keep static state: the last deal and document
 * pair, plus a one-time set of values to prefill when a document opens. The DocumentOpened handler
 * uses those pending values once, skipping any field the document already has filled.
 * DocumentSaved maps the saved dates, totals, address, subject, status and line-item probability
 * onto the deal row. CreateDocument works on a background task and reports the new document number
 * through QuoteWerksSaved.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Data;
using static QuoteWerksHelper.Record;
using QuaviRex.Options;



namespace QuaviRex.Helpers
{
    public static class QuoteWerks
    {
        /// <summary>
        /// Log tag passed to every Log.d call in this class.
        /// </summary>
        private const String TAG = "QuoteWerks";



        /// <summary>
        /// Event payload for QuoteWerksSaved; CreateDocument sets DocNo to "-1" when the helper
        /// reports failure or the creation task faults.
        /// </summary>
        public class QuoteWerksArgs
        {
            public String DocNo;
            public long DealID;
            public QuoteWerksArgs(long lDealID, string sDocNo)
            {
                DealID = lDealID;
                DocNo = sDocNo;
            }
        }
        public delegate void QuoteWerksSavedHandler(object source, QuoteWerksArgs e);
        /// <summary>
        /// Raised only from CreateDocument's continuation, always with a null source.
        /// </summary>
        public static event QuoteWerksSavedHandler QuoteWerksSaved;





        /// <summary>
        /// The single helper Events instance; null means no handlers are attached, and Register and
        /// Unregister use that as their flag.
        /// </summary>
        private static QuoteWerksHelper.Events QuoteWerksEvents;
        /// <summary>
        /// Creates and wires the instance only when none exists, so the repeated calls from
        /// EditDocument and CreateDocument never attach the handlers twice. Handlers are attached
        /// before RegisterForEvents so no event is raised into an unwired instance.
        /// </summary>
        public static void RegisterForQuoteWerksEvents()
        {
            if (QuoteWerksEvents == null)
            {
                QuoteWerksEvents = new QuoteWerksHelper.Events();
                QuoteWerksEvents.DocumentSaved += QuoteWerksEvents_DocumentSaved;
                QuoteWerksEvents.DocumentOpened += QuoteWerksEvents_DocumentOpened;
                QuoteWerksEvents.RegisterForEvents();
            }
        }
        /// <summary>
        /// Detaches both handlers and resets the field to null, so a later Register builds a fresh
        /// instance instead of reusing this one.
        /// </summary>
        public static void UnregisterForQuoteWerksEvents()
        {
            if (QuoteWerksEvents != null)
            {
                QuoteWerksEvents.DocumentSaved -= QuoteWerksEvents_DocumentSaved;
                QuoteWerksEvents.DocumentOpened -= QuoteWerksEvents_DocumentOpened;
                QuoteWerksEvents.UnregisterForEvents();
                QuoteWerksEvents = null;
            }
        }

        /// <summary>
        /// Cache filled by EditDocument so a save of the document just edited can find its deal
        /// without a query; 0 or null means no usable entry.
        /// </summary>
        private static long LastEditDealID = 0;
        private static String LastEditDocNo = null;



        /// <summary>
        /// Maps a document number to a deal autoid: blank input gives 0, a cache hit returns the
        /// cached deal, otherwise the first Deals row whose quoteWerksID equals the number supplies
        /// the ID, and no row gives 0.
        /// </summary>
        private static long GetDealIDFromQuoteWerksID(String sDocNo)
        {
            if (String.IsNullOrWhiteSpace(sDocNo))
                return 0;


            // Example: after EditDocument(42, "Q100"), a save reported as "q100" returns 42
            // without touching the database. EditDocument(String) stores deal 0, so that path
            // always falls through to the query.
            if (LastEditDocNo != null && String.Equals(LastEditDocNo, sDocNo, StringComparison.InvariantCultureIgnoreCase) && LastEditDealID != 0)
            {
                return LastEditDealID;
            }


            long lDealID = 0;
            using (DataTable dt = App.DB.Deals.GetRecords(
                        new[]
                        {
                            "autoid"
                        },
                        "quoteWerksID=?",
                        new[]
                        {
                            sDocNo
                        }))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    if (dr != null)
                        lDealID = (long)dr[0];
                }
            }

            return lDealID;
        }
        /// <summary>
        /// Reverse lookup: non-positive IDs return null without a query, and a missing row or
        /// non-string column also gives null because of the "as String" cast.
        /// </summary>
        private static String GetQuoteWerksIDFromDealID(long lDealID)
        {
            if (lDealID <= 0)
                return null;


            String sDocNo = null;
            using (DataTable dt = App.DB.Deals.GetRecords(
                        new[]
                        {
                            "quoteWerksID"
                        },
                        "autoid=?",
                        new[]
                        {
                            lDealID.ToString()
                        }))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    if (dr != null)
                        sDocNo = dr[0] as String;
                }
            }

            return sDocNo;
        }


        /// <summary>
        /// Handles a saved document: finds its deal, collects only the columns the saved data
        /// supports into a dictionary, and writes them with one UpdateRecord call.
        /// </summary>
        private static void QuoteWerksEvents_DocumentSaved(object source, QuoteWerksHelper.Events.DocumentSavedArgs e)
        {
            Log.d(TAG, "QuoteWerksEvents_DocumentSaved()");

            long lDealID = GetDealIDFromQuoteWerksID(e.DocNo);

            // Reached with a deal only when the saved data is present; otherwise the else branch
            // just logs.
            if (e.Data != null && lDealID > 0)
            {
                Log.d(TAG, "QuoteWerksEvents_DocumentSaved() Updating Deal record");
                DateTime now = DateTime.Now;
                // Stage and status options whose names are matched case-insensitively against
                // DocStatus further down.
                List<DealStageStatusOption> dealStageStatusOptions = DealStageStatusOption.GetOptions(false, false);
                using (DataTable dt = App.DB.Deals.GetRecord(lDealID))
                {
                    // dr is null when the deal row is missing; later reads use null-conditional
                    // access, and the subject check treats a missing row as having no subject.
                    DataRow dr = (dt != null && dt.Rows.Count > 0) ? dt.Rows[0] : null;

                    DateTime dtValue = DateTime.MinValue;
                    String sValue = null;

                    Dictionary<String, object> values = new Dictionary<string, object>();

                    // Date
                    dtValue = QuoteWerksHelper.Record.ToDateTime(e.Data["DocDate"] as String);
                    // A DocDate that converts to DateTime.MinValue leaves openDate untouched; the
                    // same rule applies to DocDueDate below.
                    if (dtValue != DateTime.MinValue)
                        values["openDate"] = QuaviRex.Database.Deals.ToDateTime(dtValue, true);

                    // DueDate
                    dtValue = QuoteWerksHelper.Record.ToDateTime(e.Data["DocDueDate"] as String);
                    if (dtValue != DateTime.MinValue)
                        values["estCloseDate"] = QuaviRex.Database.Deals.ToDateTime(dtValue, true);

                    // Total
                    sValue = e.Data["SubTotal"] as String;
                    // total, totalString and currency (-1) are written together, and only when
                    // SubTotal is non-blank; the total is stored as the raw string.
                    if (!String.IsNullOrWhiteSpace(sValue))
                    {
                        values["total"] = sValue;
                        values["totalString"] = sValue;
                        values["currency"] = -1L;
                    }
                    // Keeps SubTotal before sValue is reused for the address.
                    String sTotal = sValue;

                    // Profit
                    String sProfit = e.Data["ProfitAmount"] as String;

                    // Calculate Price
                    String sPrice = CalculatePrice(sTotal, sProfit);
                    // Price is written on every save. Example: SubTotal "1500" and ProfitAmount
                    // "300" give 1200 formatted; if either is missing or unparsable,
                    // CalculatePrice returns a formatted 0.
                    values["priceString"] = sPrice;
                    values["price"] = sPrice;





                    // Address
                    sValue = Database.Contacts.CreateFullAddress(
                        Database.Contacts.CreateStreet1_3(
                            e.Data["BillToAddress1"] as String,
                            e.Data["BillToAddress2"] as String,
                            e.Data["BillToAddress3"] as String),
                        e.Data["BillToCity"] as String,
                        e.Data["BillToState"] as String,
                        e.Data["BillToPostalCode"] as String,
                        e.Data["BillToCountry"] as String);
                    // The bill-to address is preferred and the ship-to address is tried only when
                    // bill-to builds to blank; location is set only from a non-blank result, so an
                    // existing location survives when both are empty.
                    if (String.IsNullOrWhiteSpace(sValue))
                    {
                        sValue = Database.Contacts.CreateFullAddress(
                            Database.Contacts.CreateStreet1_3(
                                e.Data["ShipToAddress1"] as String,
                                e.Data["ShipToAddress2"] as String,
                                e.Data["ShipToAddress3"] as String),
                            e.Data["ShipToCity"] as String,
                            e.Data["ShipToState"] as String,
                            e.Data["ShipToPostalCode"] as String,
                            e.Data["ShipToCountry"] as String);
                        if (!String.IsNullOrWhiteSpace(sValue))
                            values["location"] = sValue;
                    }
                    if (!String.IsNullOrWhiteSpace(sValue))
                        values["location"] = sValue;



                    // Subject
                    sValue = e.Data["DocName"] as String;
                    // Fills the subject only when the deal has none, taking the text before the
                    // first dash. Example: "Acme Upgrade - Monday, March 3" gives "Acme Upgrade".
                    // A DocName starting with a dash gives an empty subject.
                    if (!String.IsNullOrWhiteSpace(sValue) && (dr == null || String.IsNullOrWhiteSpace(dr["subject"] as String)))
                    {
                        int iDashIdx = sValue.IndexOf("-");
                        if (iDashIdx >= 0)
                            values["subject"] = sValue.Substring(0, iDashIdx).Trim();
                        else
                            values["subject"] = sValue.Trim();
                    }





                    // Today at noon UTC, used as the close date when a document closes or is lost.
                    DateTime dtCurrent = QuaviRex.Database.BaseTable.NowUtcNoon;
                    // A missing deal row or a null date column is read as 0. A stored 0 means the
                    // date is not set.
                    long lCloseDate = (dr?["estCloseDate"] as long?) ?? 0;
                    // Stored close dates of 0 count as unset, so only unset dates are replaced
                    // below.
                    long lCloseActual = (dr?["actualCloseDate"] as long?) ?? 0;
                    sValue = e.Data["DocStatus"] as String;
                    // Closed maps to status 3 and Lost to status 4. Both fill unset close dates
                    // with today. Because the test reads the stored row, today also replaces an
                    // estCloseDate taken from DocDueDate above when the stored value is 0.
                    if (String.Equals(sValue, "Closed", StringComparison.InvariantCultureIgnoreCase))
                    {
                        values["status"] = 3L;
                        if (lCloseDate == 0)
                            values["estCloseDate"] = QuaviRex.Database.BaseTable.ToDateTime(dtCurrent, true);
                        if (lCloseActual == 0)
                            values["actualCloseDate"] = QuaviRex.Database.BaseTable.ToDateTime(dtCurrent, true);
                    }
                    else if (String.Equals(sValue, "Lost", StringComparison.InvariantCultureIgnoreCase))
                    {
                        values["status"] = 4L;
                        if (lCloseDate == 0)
                            values["estCloseDate"] = QuaviRex.Database.BaseTable.ToDateTime(dtCurrent, true);
                        if (lCloseActual == 0)
                            values["actualCloseDate"] = QuaviRex.Database.BaseTable.ToDateTime(dtCurrent, true);
                    }
                    else if (dealStageStatusOptions != null && dealStageStatusOptions.Count > 0 && !String.IsNullOrWhiteSpace(sValue))
                    {
                        // Check for stage/status
                        foreach(DealStageStatusOption dealStageStatusOption in dealStageStatusOptions)
                        {
                            if(String.Equals(dealStageStatusOption.Name, sValue, StringComparison.InvariantCultureIgnoreCase))
                            {
                                values["stage"] = dealStageStatusOption.Value;
                                values["status"] = 1L;
                                break;
                            }
                        }
                    }



                    // Parse Lines
                    if (e.Data.ContainsKey("LineItems"))
                    {
                        // Table: LineItems
                        List<Dictionary<string, object>> rows = e.Data["LineItems"] as List<Dictionary<string, object>>;
                        // LineItems must hold a List of dictionaries; any other type casts to null
                        // and the block is skipped.
                        if (rows != null && rows.Count > 0)
                        {
                            // Tracks the highest CloseProbability over all lines. Values must be
                            // strings holding integers, and others are ignored. Example: "25",
                            // "abc", "60" give 60. A maximum of 0 leaves the stored probability
                            // alone.
                            int iMaxClosedProb = 0;

                            foreach (Dictionary<string, object> line in rows)
                            {
                                // CloseProb
                                object oCloseProb;
                                line.TryGetValue("CloseProbability", out oCloseProb);
                                string sCloseProb = oCloseProb as string;
                                int iCloseProb = 0;
                                if (int.TryParse(sCloseProb, out iCloseProb))
                                {
                                    if (iCloseProb > iMaxClosedProb)
                                        iMaxClosedProb = iCloseProb;
                                }
                            }

                            if (iMaxClosedProb > 0)
                                values["probability"] = (long)iMaxClosedProb;
                        }
                    }



                    // Save Changes
                    if (values.Count > 0)
                    {
                        // Stamps the modification time, converted like the other dates, in the
                        // same update as the changed columns.
                        values["modifiedHH"] = QuaviRex.Database.Deals.ToDateTime(now, true);
                        App.DB.Deals.UpdateRecord(lDealID, values);
                    }
                }
            }
            else
            {
                // Also reached when a deal matches but the saved data is null.
                Log.d(TAG, "QuoteWerksEvents_DocumentSaved() Ignoring record update, QuoteWerksID not in db (" + e.DocNo + ")");
            }
        }

        /// <summary>
        /// One-time prefill request set by EditDocument: the document number it is meant for and
        /// the values to write into it when it opens.
        /// </summary>
        private static String OnOpenDocNo = null;
        private static Dictionary<String, object> OnOpenUpdateValues = null;
        /// <summary>
        /// Copies and clears the pending request before any check, so each request is used at most
        /// once. An open event for any other document also discards it. Fields already filled in
        /// the opened document are then dropped, and the rest are written.
        /// </summary>
        private static void QuoteWerksEvents_DocumentOpened(object source, QuoteWerksHelper.Events.DocumentSavedArgs e)
        {
            String sExpectedDocNo = OnOpenDocNo;
            Dictionary<String, object> updateValues = OnOpenUpdateValues;
            OnOpenDocNo = null;
            OnOpenUpdateValues = null;
            if (String.IsNullOrWhiteSpace(sExpectedDocNo) || updateValues == null)
                return;


            if (sExpectedDocNo.Equals(e.DocNo, StringComparison.InvariantCultureIgnoreCase))
            {
                RemoveNonBlankValues(e.Data, updateValues);



                // Compares against the document the helper currently holds as well, so values go
                // only into that document; a mismatch logs and drops them.
                String sNewDocNo = QuoteWerksHelper.Helper.CurrentDocNo;
                if (String.Equals(sNewDocNo, sExpectedDocNo, StringComparison.InvariantCultureIgnoreCase))
                {
                    QuoteWerksHelper.Helper.UpdateCurrentRecord(updateValues);
                }
                else
                {
                    Log.d(TAG, "QuoteWerksEvents_DocumentOpened() DocNo mismatch: " + sNewDocNo + " vs " + sExpectedDocNo);
                }
            }
        }
        /// <summary>
        /// Drops from valuesUpdate each key whose existing value is a non-blank string or any
        /// non-null non-string. Only null or blank fields stay to be prefilled. Example: existing
        /// {City:"Austin", State:"", Zip:null} keeps State and Zip in the update and removes City.
        /// </summary>
        private static void RemoveNonBlankValues(Dictionary<String, object> valuesExisting, Dictionary<String, object> valuesUpdate)
        {
            foreach(String withCheck in valuesExisting.Keys)
            {
                object value = valuesExisting[withCheck];

                bool remove = false;
                if (value != null)
                {
                    if (value is String)
                    {
                        if (!String.IsNullOrWhiteSpace(value as String))
                            remove = true;
                    }
                    else
                    {
                        Log.d(TAG, "RemoveNonBlankValues() removing value since not checked for (" + withCheck + ", " + (value != null ? value.ToString() : null) + ")");
                        remove = true;
                    }

                    if (remove)
                    {
                        if (valuesUpdate.ContainsKey(withCheck))
                            valuesUpdate.Remove(withCheck);
                    }
                }
            }
        }












        /// <summary>
        /// The document number may be null when the deal has none; it is passed on unchanged.
        /// </summary>
        public static void EditDocument(long lDealID)
        {
            EditDocument(lDealID, GetQuoteWerksIDFromDealID(lDealID));
        }
        /// <summary>
        /// Deal 0 means no prefill values are built and the save cache cannot short-circuit the
        /// lookup.
        /// </summary>
        public static void EditDocument(String sDocNo)
        {
            EditDocument(0, sDocNo);
        }
        /// <summary>
        /// For a positive deal, the prefill dictionary always exists, even if empty. DocName is
        /// removed so editing never renames a document; only CreateDocument passes a DocName.
        /// </summary>
        public static void EditDocument(long lDealID, String sDocNo)
        {
            Dictionary<String, object> defaultValues = null;

            if (lDealID > 0)
                defaultValues = GetDefaultQuoteWerksValueForDealID(lDealID);



            if (defaultValues != null && defaultValues.ContainsKey("DocName"))
                defaultValues.Remove("DocName");

            EditDocument(lDealID, sDocNo, defaultValues);
        }
        /// <summary>
        /// Order matters: record the cache, register handlers, and set or clear the pending
        /// prefill, all before OpenDocument can raise DocumentOpened. If the helper already shows
        /// this document, the values are applied directly as well.
        /// </summary>
        public static void EditDocument(long lDealID, String sDocNo, Dictionary<String, object> valuesToUpdate)
        {
            LastEditDealID = lDealID;
            LastEditDocNo = sDocNo;
            Log.d(TAG, "EditDocument(" + lDealID.ToString() + ", " + sDocNo + ")");


            RegisterForQuoteWerksEvents();


            // A null value set clears any stale request left by an earlier call.
            if (valuesToUpdate != null)
            {
                OnOpenDocNo = sDocNo;
                OnOpenUpdateValues = valuesToUpdate;
            }
            else
            {
                OnOpenDocNo = null;
                OnOpenUpdateValues = null;
            }

            // See if current document is open for this record
            if (valuesToUpdate != null && QuoteWerksHelper.Helper.IsRunning)
            {
                if (sDocNo != null && sDocNo.Equals(QuoteWerksHelper.Helper.CurrentDocNo, StringComparison.InvariantCultureIgnoreCase))
                {
                    Log.d(TAG, "EditDocument() document already open");
                    // The pending request stays set after this direct update, so a later open
                    // event for the same number checks it again against the document's data.
                    RemoveNonBlankValues(QuoteWerksHelper.Helper.CurrentRecordData, valuesToUpdate);
                    QuoteWerksHelper.Helper.UpdateCurrentRecord(valuesToUpdate);
                }
                QuoteWerksHelper.Helper.Focus();
            }


            // OpenDocument runs on the thread pool so the caller does not wait for the helper.
            Task.Run(() =>
            {
                QuoteWerksHelper.Helper.OpenDocument(sDocNo);
            });
        }
        /// <summary>
        /// Builds the helper field map for a deal; a missing deal gives an empty dictionary.
        /// Address and contact fields are added only when location is non-blank, and the same
        /// values go to both ShipTo and BillTo.
        /// </summary>
        public static Dictionary<String, object> GetDefaultQuoteWerksValueForDealID(long lDealID)
        {
            Dictionary<String, object> values = new Dictionary<string, object>();

            using (DataTable dt = App.DB.Deals.GetRecord(lDealID))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    if (dr != null)
                    {
                        // Location (BillTo)
                        if (!String.IsNullOrWhiteSpace(dr["location"] as String))
                        {
                            string street1 = null;
                            string street2 = null;
                            string street3 = null;
                            string street4 = null;
                            string city = null;
                            string state = null;
                            string zip = null;
                            string country = null;
                            string contact = null;
                            string company = null;
                            string jobTitle = null;

                            // Splits the location into street, city, state, zip and country, then
                            // splits the street into up to three lines for Address1 to Address3.
                            Database.Contacts.ParseAddress(dr["location"] as String, out street1, out city, out state, out zip, out country);
                            Database.Contacts.ParseStreet1_3(street1, out street2, out street3, out street4);

                            string ids = dr["multiContactIds"] as String;
                            List<string> contactNames = Database.Deals.ToList(dr["multiContactNames"] as string, ';');
                            List<string> contactIds = Database.Deals.ToList(ids, ';');
                            // Pads both lists with "" to equal length, so index 0 exists in each.
                            // Example: names "Ann;Bob" and ids "17" give ids ["17", ""].
                            while (contactIds.Count < contactNames.Count)
                            {
                                contactIds.Add("");
                            }
                            while (contactNames.Count < contactIds.Count)
                            {
                                contactNames.Add("");
                            }
                            // Only the first contact is used. Its name comes from fullName, then
                            // displayText, then the stored name list. Company and job title come
                            // only from a contact row that loads, so an unparsable ID leaves them
                            // null.
                            if (contactIds.Count > 0)
                            {
                                int index = 0;
                                contact = contactNames[index];
                                string contactId = contactIds[index];
                                if (!String.IsNullOrWhiteSpace(contactId))
                                {
                                    long lContactID = 0;
                                    if (long.TryParse(contactId, out lContactID))
                                    {
                                        using (DataTable dtContact = App.DB.Contacts.GetRecord(lContactID))
                                        {
                                            if (dtContact != null && dtContact.Rows.Count > 0)
                                            {
                                                DataRow drContact = dtContact.Rows[0];
                                                contact = drContact["fullName"] as String;
                                                company = drContact["companyName"] as String;
                                                if (String.IsNullOrEmpty(contact))
                                                    contact = drContact["displayText"] as String;
                                                if (String.IsNullOrEmpty(contact))
                                                    contact = contactNames[index];

                                                jobTitle = drContact["jobTitle"] as String;
                                            }
                                        }
                                    }
                                }
                            }
                            values["ShipToContact"] = contact;
                            values["ShipToCompany"] = company;
                            values["ShipToTitle"] = jobTitle;
                            values["ShipToAddress1"] = street2;
                            values["ShipToAddress2"] = street3;
                            values["ShipToAddress3"] = street4;
                            values["ShipToCity"] = city;
                            values["ShipToState"] = state;
                            values["ShipToPostalCode"] = zip;
                            values["ShipToCountry"] = country;
                            values["BillToContact"] = contact;
                            values["BillToCompany"] = company;
                            values["BillToTitle"] = jobTitle;
                            values["BillToAddress1"] = street2;
                            values["BillToAddress2"] = street3;
                            values["BillToAddress3"] = street4;
                            values["BillToCity"] = city;
                            values["BillToState"] = state;
                            values["BillToPostalCode"] = zip;
                            values["BillToCountry"] = country;
                        }
                        // Subject
                        string sSubject = dr["subject"] as string;
                        if (!String.IsNullOrWhiteSpace(sSubject))
                        {
                            // DocName is the trimmed subject, " - ", and today's long date;
                            // DocumentSaved later cuts at the first dash to recover the subject.
                            string sDocName = sSubject.Trim() + " - " + DateTimeFormatter.LongDate(DateTime.Now);
                            values["DocName"] = sDocName;
                        }
                    }
                }
            }

            return values;
        }
        /// <summary>
        /// On a background task, builds defaults, registers handlers and asks the helper for a new
        /// Quote. On success with a non-blank number, the number is saved into the deal's
        /// quoteWerksID.
        /// </summary>
        public static void CreateDocument(long lDealID)
        {
            Log.d(TAG, "CreateDocument(" + lDealID.ToString() + ")");

            Task.Run(() =>
            {
                String docNo = null;
                Dictionary<String, object> values = GetDefaultQuoteWerksValueForDealID(lDealID);

                RegisterForQuoteWerksEvents();
                // A false return gives "-1"; success can still return a blank number, which skips
                // the deal update but is still reported.
                if (!QuoteWerksHelper.Helper.NewDocument(QuoteWerksHelper.Helper.DocumentType.Quote, out docNo, values))
                {
                    docNo = "-1";
                }
                else
                {   
                    if(!String.IsNullOrWhiteSpace(docNo))
                    {
                        Dictionary<String, object> updateValues = new Dictionary<string, object>();
                        updateValues["quoteWerksID"] = docNo;
                        updateValues["modifiedHH"] = QuaviRex.Database.Deals.ToDateTime(DateTime.Now, true);
                        App.DB.Deals.UpdateRecord(lDealID, updateValues);
                    }
                }

                return docNo;
            })
            .ContinueWith(T =>
            {
                // Runs on the synchronization context captured when CreateDocument was called;
                // TaskScheduler.FromCurrentSynchronizationContext throws if the calling thread has
                // none. A faulted task is logged and reported as "-1".
                String docNo = "-1";
                if (T.IsFaulted)
                    Log.d(TAG, "CreateDocument() failed: " + T.Exception);
                else
                    docNo = T.Result;
                if (QuoteWerksSaved != null)
                    QuoteWerksSaved(null, new QuoteWerksArgs(lDealID, docNo));
            },
            TaskScheduler.FromCurrentSynchronizationContext());
        }







        /// <summary>
        /// Returns total minus profit, formatted as currency. Both parse with Decimal.TryParse in
        /// the current culture, and if either fails the price is 0. Example: "1000" and "250" give
        /// 750, while "1000" with a blank profit gives 0, not 1000.
        /// </summary>
        public static String CalculatePrice(String sTotal, String sProfit)
        {
            decimal price = 0;
            decimal total = 0;
            decimal profit = 0;

            if (Decimal.TryParse(sTotal, out total) && Decimal.TryParse(sProfit, out profit))
                price = total - profit;

            return QuaviRex.Database.Expenses.GetFormattedCurrency(price, false, true);
        }







    }
}
