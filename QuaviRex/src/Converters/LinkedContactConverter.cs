/*
 * Turns two parallel semicolon-separated strings, contact names and contact IDs, into an
 * observable list of linked contacts sorted by name, and turns such a list back into the two
 * strings. Each contact with a positive ID is given a preferred phone number, that number's label
 * and a company name. These come from three per-instance dictionaries keyed by contact ID. A miss
 * in either lookup loads the contact's record once from App.DB.Contacts and fills all three
 * dictionaries together, so later rows and later conversions reuse the cached values. Within this
 * class the cache is emptied only by ClearPhoneLookup.
 */
using QuaviRex.Controls;
using QuaviRex.Database;
using static QuaviRex.Database.Contacts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    public class LinkedContactConverter : IMultiValueConverter
    {
        /// <summary>
        /// values[0] must carry the names and values[1] the IDs, matched by position. Each is read
        /// with "as string", so a value that isn't a string is treated as null.
        /// </summary>
        public object Convert(object[] values, Type targetType ,
        object parameter, System.Globalization.CultureInfo culture)
        {
            IList<LinkContactEditControl.LinkedContact> obsResult = new ObservableCollection<LinkContactEditControl.LinkedContact>();
            List<LinkContactEditControl.LinkedContact> resultList = new List<LinkContactEditControl.LinkedContact>();

            string sContactNames = values[0] as string;
            string sContactIDs = values[1] as string;

            List<string> contactNameList = null;
            List<string> contactIDList = null;
            int iCount = 0;
            int i;
            string sContactName;
            long lContactID;
            string sPhone;
            string sCompany;
            PhoneLabel label = PhoneLabel.None;
            // These two flags are never changed in this method, so the lookups below are gated
            // only by the contact ID.
            bool bGetPhoneInfo = true;
            bool bGetCompanyInfo = true;

            contactNameList = Utility.StringToList(sContactNames, ";");
            contactIDList = Utility.StringToList(sContactIDs, ";");
            // The loop runs to the longer of the two lists, and the shorter side is padded. For
            // example, three names and two IDs give a third item whose ID is 0.
            iCount = contactNameList != null? contactNameList.Count : 0;
            if (contactIDList != null && contactIDList.Count > iCount)
            {
                iCount = contactIDList.Count;
            }

            for (i = 0; i < iCount; i++)
            {
                sContactName = (contactNameList != null && i < contactNameList.Count) ? contactNameList[i] : "";
                // A missing or unparseable ID becomes 0.
                if (!long.TryParse(contactIDList != null && i < contactIDList.Count ? contactIDList[i] : "", out lContactID))
                {
                    lContactID = 0;
                }

                // Phone, company and label are reset on every pass so that an item with ID 0 or
                // less doesn't inherit the previous contact's details.
                sPhone =  null;
                sCompany = null;
                label = PhoneLabel.None;
                // Only IDs greater than zero are looked up; any other item keeps a null phone,
                // label None and a null company.
                if (bGetPhoneInfo && lContactID > 0)
                {
                    sPhone = GetPhone(lContactID, out label);
                }

                if (bGetCompanyInfo && lContactID > 0)
                {
                    sCompany = GetCompany(lContactID);
                }

                LinkContactEditControl.LinkedContact Item = new LinkContactEditControl.LinkedContact(sContactName, lContactID, sPhone, label, sCompany);
                {
                    // Duplicates are dropped according to LinkedContact's own equality, so what
                    // counts as a duplicate depends on how that type compares items.
                    if (!resultList.Contains(Item))
                        resultList.Add(Item);
                }

            }
            // Sort  the list
            resultList.Sort(delegate (LinkContactEditControl.LinkedContact item1, LinkContactEditControl.LinkedContact item2)
            {
                // The sort is case-insensitive under the invariant culture, so the order of the
                // input strings is not kept, and ConvertBack writes items in whatever order the
                // list then holds.
                return string.Compare(item1.Name, item2.Name, StringComparison.InvariantCultureIgnoreCase);
            });

            foreach (LinkContactEditControl.LinkedContact Item in resultList)
            {
                // The sorted items are copied into the ObservableCollection created at the top,
                // which is what the binding receives.
                obsResult.Add(Item);
            }

            return obsResult;
        }

        // backward conversion
        public object[] ConvertBack(object value, Type[] targetTypes,
        object parameter, System.Globalization.CultureInfo culture)
        {
            // For a non-empty list, both strings start and end with ";". For example, items
            // ("Ann", 5) and ("Bob", 7) give ";Ann;Bob;" and ";5;7;".
            object[] result = new object[2];
            string sContactNames;
            string sContactIDs;

            sContactNames = ";";
            sContactIDs = ";";
            // A value that is not an IList of LinkedContact is treated like an empty list.
            IList<LinkContactEditControl.LinkedContact> linkList = value as IList<LinkContactEditControl.LinkedContact>;
            if(linkList != null && linkList.Count > 0)
            {
                foreach(LinkContactEditControl.LinkedContact Item in linkList)
                {
                    sContactNames = sContactNames + Item.Name + ";";
                    sContactIDs = sContactIDs + Item.ID.ToString() + ";";
                }
            }
            else
            {
                // An empty or null list produces two empty strings rather than a lone ";".
                sContactNames = "";
                sContactIDs = "";
            }

            result[0] = sContactNames;
            result[1] = sContactIDs;

            return result;
        }

        /// <summary>
        /// Callers pass only positive IDs. For any positive ID, AddContactToDictionaries stores an
        /// entry even when no record is found, so the read after it finds the key.
        /// </summary>
        private string GetPhone(long lContactID, out PhoneLabel labelResult)
        {
            string sPhone = null;
            labelResult = PhoneLabel.None;

            // see if it's in our dictionary
            if (!IDToPhone.ContainsKey(lContactID))
            {
                // This contact isn't in the dictionary, go get his info
                AddContactToDictionaries(lContactID);

                sPhone = IDToPhone[lContactID];
                labelResult = IDToPhoneLabel[lContactID];
            }
            else
            {
                // Contact is in the dictionary, just take the info from there
                sPhone = IDToPhone[lContactID];
                labelResult = IDToPhoneLabel[lContactID];
            }
            return sPhone;
        }

        /// <summary>
        /// IDToCompany is filled in the same call that fills the phone dictionaries, so a contact
        /// already loaded through GetPhone is a hit here without a second database read.
        /// </summary>
        private string GetCompany(long lContactID)
        {
            string sResult = null;

            // see if the the info is in our dictionary
            if (!IDToCompany.ContainsKey(lContactID))
            {
                // This contact isn't in the dictionary, go get his info
                AddContactToDictionaries(lContactID);
                sResult = IDToCompany[lContactID];
            }
            else
            {
                // Contact is in the dictionary, just take the info from there
                sResult = IDToCompany[lContactID];
            }
            return sResult;
        }

        /// <summary>
        /// For each positive ID, reads the ten phone value and label columns plus companyName,
        /// picks one phone number by preference, and caches the results.
        /// </summary>
        private void AddContactToDictionaries(long lContactID)
        {
            if (lContactID <= 0) return;

            string sPhone = null;
            PhoneLabel labelResult = PhoneLabel.None; 
            string sCompany = null;

            DataTable contact;
            List<string> columns = new List<string>();
            // Get the phone numbers and the compnay info

            for (int i = 1; i <=10;i++)
            {
                // Fields maps each slot number from 1 to 10 to its value and label column names,
                // so the record is fetched with 21 columns.
                columns.Add(Fields.GetPhoneValue(i));
                columns.Add(Fields.GetPhoneLabel(i));
            }
            columns.Add("companyName");

            // The DataTable is disposed when the block ends. A null table or one with no rows
            // leaves phone, label and company at null, None and null.
            using (contact = App.DB.Contacts.GetRecord(lContactID, columns.ToArray()))
            {
                if (contact != null && contact.Rows.Count > 0)
                {
                    DataRow row = contact.Rows[0];

                    string sPhoneWork = null;
                    string sPhoneMobile = null;
                    string sPhoneHome = null;
                    string sPhoneOther = null;
                    PhoneLabel labelOther = PhoneLabel.None;

                    // Get the company name
                    sCompany = row["companyName"] as string;

                    // Get the first available phone number, prefer the work phone
                    for (int i = 1; i <= 10;i++)
                    {
                        string sPhoneValue = row[Fields.GetPhoneValue(i)] as string;
                        if (!string.IsNullOrWhiteSpace(sPhoneValue))
                        {
                            // This is a valid phone number
                            PhoneLabel currentLabel = (PhoneLabel)((long)(row[Fields.GetPhoneLabel(i)]));

                            switch (currentLabel)
                            {
                                case PhoneLabel.Work:
                                    if (string.IsNullOrWhiteSpace(sPhoneWork))
                                    {
                                        sPhoneWork = sPhoneValue;
                                    }
                                    break;

                                case PhoneLabel.Mobile:
                                    if (string.IsNullOrWhiteSpace(sPhoneMobile))
                                    {
                                        sPhoneMobile = sPhoneValue;
                                    }
                                    break;

                                case PhoneLabel.Home:
                                    if (string.IsNullOrWhiteSpace(sPhoneHome))
                                    {
                                        sPhoneHome = sPhoneValue;
                                    }
                                    break;

                                // This bucket takes every label other than Work, Mobile and Home,
                                // including None, and it keeps the label of the first such slot.
                                default:
                                    // Any other number, take the first one we get
                                    if (string.IsNullOrWhiteSpace(sPhoneOther))
                                    {
                                        sPhoneOther = sPhoneValue;
                                        labelOther = currentLabel;
                                    }
                                    break;
                            }
                        }

                        // The scan stops at the first work number because no later slot can
                        // outrank it.
                        if (!string.IsNullOrWhiteSpace(sPhoneWork))
                        {
                            // work phone trumps them all
                            break;
                        }
                    }

                    // Done, get the phone numbers in order of preference
                    if (!string.IsNullOrWhiteSpace(sPhoneWork))
                    {
                        sPhone = sPhoneWork;
                        labelResult = PhoneLabel.Work;
                    }
                    // These checks run in sequence. The first non-empty bucket in the order work,
                    // mobile, home, other is the one returned.
                    else if (!string.IsNullOrWhiteSpace(sPhoneMobile))
                    {
                        sPhone = sPhoneMobile;
                        labelResult = PhoneLabel.Mobile;
                    }

                    else if (!string.IsNullOrWhiteSpace(sPhoneHome))
                    {
                        sPhone = sPhoneHome;
                        labelResult = PhoneLabel.Home;
                    }

                    else if (!string.IsNullOrWhiteSpace(sPhoneOther))
                    {
                        sPhone = sPhoneOther;
                        labelResult = labelOther;
                    }

                }

            }

            // All set for this contact, add him to the dictionaries for future lookup
            IDToPhone[lContactID] = sPhone;
            // These three writes also run when no record was found, caching null, None and null so
            // the same ID isn't queried again until ClearPhoneLookup is called.
            IDToPhoneLabel[lContactID] = labelResult;
            IDToCompany[lContactID] = sCompany;

        }

        /// <summary>
        /// Empties all three caches together so the next Convert re-reads every contact from the
        /// database. Without this call, edited contact data keeps showing its cached phone and
        /// company.
        /// </summary>
        public void ClearPhoneLookup()
        {
            IDToPhone.Clear();
            IDToPhoneLabel.Clear();
            IDToCompany.Clear();
        }

        /// <summary>
        /// The three dictionaries share the same keys, because AddContactToDictionaries is the only
        /// place in this class that adds entries, and it writes all three at once.
        /// </summary>
        private Dictionary<long, string> IDToPhone = new Dictionary<long, string>();
        private Dictionary<long, Database.Contacts.PhoneLabel> IDToPhoneLabel = new Dictionary<long, PhoneLabel>();
        private Dictionary<long, string> IDToCompany = new Dictionary<long, string>();

    }
}
