/*
 * Synchronizes local contact records with an AWeber mailing list in both directions. On upload,
 * UploadListFromCategory picks contacts in a category that need sending, and UploadContacts turns
 * each row into a subscriber, adds or updates it remotely, then writes the composite
 * "account-list-subscriber" ID back for new ones. On download, DownloadListIntoCategory fetches
 * subscribers, matches each to an existing contact by stored ID or email keys, and adds or updates
 * rows in batched transactions. Sync methods that reach the service build one client from stored
 * tokens through AweberConnection and write its tokens back with SaveTokens at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;

using AWeberHelper;
using QuaviRex.Database;
using QuaviRex.Prefs;

namespace QuaviRex.Helpers
{
	static class AWeberSync
	{
		private const string TAG             = "AWeberSync";

		/// <summary>
		/// Shortcut to the app-wide preferences, which hold the stored AWeber tokens and the
		/// default account and list IDs.
		/// </summary>
		private static Prefs.Prefs Prefs
		{
			get { return App.Prefs; }
		}

		/// <summary>
		/// Builds a new client on every read, seeded with the stored tokens; each sync keeps one
		/// instance throughout so that any token change made during it can be saved back by
		/// SaveTokens.
		/// </summary>
		public static AWeber AweberConnection
		{
			get
			{
				return new AWeber()
				{
					RefreshToken     = Prefs.Contacts.AWeberRefreshToken,
					AccessToken      = Prefs.Contacts.AWeberAccessToken,
					ExpiresAtUTC     = Prefs.Contacts.AWeberTokenExpirationUTC,
				};
			}
		}

		/// <summary>
		/// Uploads the given contact IDs to the account and list set in preferences; returns true
		/// if any remote add or update succeeded.
		/// </summary>
		public static bool UploadContacts(List<long> listIds, SyncProgressHandler progress)
		{
			return UploadContacts(listIds, Prefs.Contacts.AWeberAccountID, Prefs.Contacts.AWeberListID, progress);
		}

		/// <summary>
		/// Returns false for a null or empty ID list without creating a client. A contact with a
		/// blank aweberID is added remotely; any other is sent as an update.
		/// </summary>
		private static bool UploadContacts(List<long> listIds, long lAccountID, long lListID, SyncProgressHandler progress)
		{
			if (listIds == null || listIds.Count == 0)
			{
				return false;
			}

			Log.d(TAG, "UploadContacts() " + listIds.Count + " records");

			AWeber aweber = AweberConnection;

			// ids and subscribers are parallel lists holding only successful adds, so index i of
			// each refers to the same contact when IDs are written back.
			List<string>                 fields     = new List<string>();
			List<long>                   ids        = new List<long>();
			List<AWeberSubscriber>       subscribers= new List<AWeberSubscriber>();
			bool                         changes    = false;

			// These columns must include every column ContactToSubscriber reads, or the row
			// lookups there fail.
			fields.Add("autoid");
			fields.Add("aweberID");
			fields.Add("fullName");
			fields.Add("companyName");
			fields.Add("subscribed");

			// One column name for each of the three email slots and, below, each of the three
			// address slots.
			for (int i = 1; i <= 3; i++)
			{
				fields.Add(Contacts.Fields.GetEmailValue(i));
			}
			for (int i = 1; i <= 3; i++)
			{
				fields.Add(Contacts.Fields.GetAddressCity(i));
				fields.Add(Contacts.Fields.GetAddressState(i));
				fields.Add(Contacts.Fields.GetAddressZipCode(i));
				fields.Add(Contacts.Fields.GetAddressCountry(i));
			}

			int nIndex = 0;
			int nCount = 0;

			using (DataTable contacts = App.DB.Contacts.GetRecords(fields.ToArray(), listIds))
			{
				if (contacts != null && contacts.Rows.Count > 0)
				{
					nCount = contacts.Rows.Count;

					foreach (DataRow contact in contacts.Rows)
					{
						if (progress != null)
						{
							// Progress is reported before a row is handled, so the last report
							// here has Index = Count - 1; the caller sends the completion report.
							progress(null, new SyncProgressArgs(nIndex, nCount, false));
						}
						nIndex++;

						AWeberSubscriber subscriber = ContactToSubscriber(contact);

						long   lContactID = (long)contact["autoid"];
						string sAWeberID  = contact["aweberID"] as string;
						bool   bAdd       = false;

						// A contact with no email in any slot is neither added nor updated.
						if (String.IsNullOrWhiteSpace(subscriber.Email))
						{
							Log.d(TAG, "UploadContacts() " + subscriber.Name + " skipped, no email set");
							continue;
						}

						if (String.IsNullOrWhiteSpace(sAWeberID))
						{
							bAdd = true;
						}

						// Contacts without a parsable aweberID fall back to the given account and
						// list.
						if (subscriber.AccountID == 0)
						{
							subscriber.AccountID = lAccountID;
						}
						if (subscriber.ListID == 0)
						{
							subscriber.ListID = lListID;
						}

						if (bAdd)
						{
							Log.d(TAG, "Adding subscriber to AWeber: " + subscriber.Name);
							if (aweber.AddSubscriber(subscriber))
							{
								ids.Add(lContactID);
								subscribers.Add(subscriber);
								changes = true;
							}
						}
						else//Update
						{
							Log.d(TAG, "Updating subscriber on AWeber: " + subscriber.Name + "[" + subscriber.ID + ", " + subscriber.Email + "]");
							if (aweber.UpdateSubscriber(subscriber))
							{
								changes = true;
							}
						}
					}
				}
			}

			// Only newly added subscribers need their remote ID stored locally; after FillIDs,
			// entries whose ID is still 0 are skipped so no blank aweberID is written.
			if (ids.Count > 0)
			{
				int nTCount = 0;

				aweber.FillIDs(subscribers);

				Dictionary<string, object>   fieldValues = new Dictionary<string, object>();

				// One timestamp is shared by every row updated in this pass.
				fieldValues["modifiedHH"] = BaseTable.ToDateTime(DateTime.Now, true);

				nCount = ids.Count;

				for (int i = 0; i < nCount; i++)
				{
					long         lContactID = ids[i];
					AWeberSubscriber subscriber = subscribers[i];

					if (subscriber.ID == 0)
					{
						continue;
					}

					// The transaction opens on the first write and commits once the count passes
					// 50; with 120 writes it commits after 51 and 102, and the remaining 18 commit
					// after the loop.
					if (nTCount == 0)
					{
						App.DB.BeginTransaction();
					}
					nTCount++;

					fieldValues["aweberID"] = ToAWeberID(subscriber);
					App.DB.Contacts.UpdateRecord(lContactID, fieldValues);


					if (nTCount > 50)
					{
						nTCount = 0;
						App.DB.CommitTransaction();
					}
				}

				if (nTCount > 0)
				{
					App.DB.CommitTransaction();
				}
			}

			// Tokens are saved even when nothing changed.
			SaveTokens(aweber);

			return changes;
		}

		/// <summary>
		/// Returns null for a null row. The name falls back to the company name, the email is the
		/// first non-blank of the three slots, and the address is the first slot with any part set,
		/// taken whole: if slot 1 is all blank and slot 2 has only a city, all four parts come from
		/// slot 2.
		/// </summary>
		private static AWeberSubscriber ContactToSubscriber(DataRow contact)
		{
			if (contact == null)
			{
				Log.e(TAG, "ContactToSubscriber() failed, invalid contact");
				return null;
			}

			AWeberSubscriber subscriber = new AWeberSubscriber();

			// Fills AccountID, ListID and ID from the stored aweberID, or leaves them at 0.
			ParseAWeberID(contact["aweberID"] as string, subscriber);

			subscriber.Name  = contact["fullName"] as string;
			if (String.IsNullOrWhiteSpace(subscriber.Name))
			{
				subscriber.Name = contact["companyName"] as string;
			}

			for (int i = 1; i <= 3; i++)
			{
				subscriber.Email = contact[Contacts.Fields.GetEmailValue(i)] as string;
				if (!String.IsNullOrWhiteSpace(subscriber.Email))
				{
					break;
				}
			}

			for (int i = 1; i <= 3; i++)
			{
				subscriber.City    = contact[Contacts.Fields.GetAddressCity(i     )]    as string;
				subscriber.State   = contact[Contacts.Fields.GetAddressState(i    )]    as string;
				subscriber.Zip     = contact[Contacts.Fields.GetAddressZipCode(i  )]    as string;
				subscriber.Country = contact[Contacts.Fields.GetAddressCountry(i  )]    as string;
				if (!String.IsNullOrWhiteSpace(subscriber.City) || !String.IsNullOrWhiteSpace(subscriber.State)
				  ||!String.IsNullOrWhiteSpace(subscriber.Zip)  || !String.IsNullOrWhiteSpace(subscriber.Country))
				{
					break;
				}
			}

			// The cast requires the column to hold an Int64; SubscriberToContact stores 1L or 0L
			// to match.
			subscriber.Subscribed = (long)contact["subscribed"] == 1;

			return subscriber;
		}

		/// <summary>
		/// Returns null for a null subscriber. With bAdd true it fills the name, slot-1 email and
		/// address, and split name parts for a new contact; with bAdd false only subscribed is set,
		/// so an update never overwrites local name, email or address.
		/// </summary>
		public static Dictionary<string, object> SubscriberToContact(AWeberSubscriber subscriber, bool bAdd)
		{
			if (subscriber == null)
			{
				Log.d(TAG, "SubscriberToContact() failed, invalid subscriber");
				return null;
			}

			Dictionary<string, object> contactFields = new Dictionary<string, object>();

			if (bAdd)
			{
				contactFields["aweberID"    ] = ToAWeberID(subscriber);
				contactFields["fullName"    ] = subscriber.Name;
				contactFields["emailValue1" ] = subscriber.Email;
				contactFields["addrCity1"   ] = subscriber.City;
				contactFields["addrState1"  ] = subscriber.State;
				contactFields["addrZipCode1"] = subscriber.Zip;
				contactFields["addrCountry1"] = subscriber.Country;

				// The split result is read by index as prefix, first, middle, last and suffix.
				string[] fullname = Database.Contacts.SplitFullName(subscriber.Name);
				contactFields["prefix"    ] = fullname[0];
				contactFields["firstName" ] = fullname[1];
				contactFields["middleName"] = fullname[2];
				contactFields["lastName"  ] = fullname[3];
				contactFields["suffix"    ] = fullname[4];

				contactFields["displayText"] = Database.Contacts.CreateFileAs(fullname[1], fullname[2], fullname[3], null);
			}

			contactFields["subscribed"] = subscriber.Subscribed ? 1L : 0L;

			return contactFields;
		}

		/// <summary>
		/// Returns null when the subscriber has no remote ID yet, so a value like "12-345-0" is
		/// never produced.
		/// </summary>
		public static string ToAWeberID(AWeberSubscriber subscriber)
		{
			if (subscriber.ID == 0)
			{
				return null;
			}
			else
			{
				return ToAWeberID(subscriber.AccountID, subscriber.ListID, subscriber.ID);
			}
		}

		/// <summary>
		/// For example, account 12, list 345 and subscriber 6789 give "12-345-6789".
		/// </summary>
		public static string ToAWeberID(long lAccountID, long lListID, long lSubscriberID)
		{
			return lAccountID + "-" + lListID + "-" + lSubscriberID;
		}

		/// <summary>
		/// Returns true only when the string splits on "-" into exactly three parts; a part that
		/// fails to parse stays 0 while the result is still true, so "12-x-9" yields true with list
		/// 0.
		/// </summary>
		public static bool ParseAWeberID(string sAWeberID, out long lAccountID, out long lListID, out long lSubscriberID)
		{
			lAccountID    = 0;
			lListID       = 0;
			lSubscriberID = 0;

			if (String.IsNullOrWhiteSpace(sAWeberID))
			{
				return false;
			}

			bool bPassed = false;

			List<string> AWeberIDs = Utility.StringToList(sAWeberID, "-");
			if (AWeberIDs != null && AWeberIDs.Count == 3)
			{
				long.TryParse(AWeberIDs[0], out lAccountID   );
				long.TryParse(AWeberIDs[1], out lListID      );
				long.TryParse(AWeberIDs[2], out lSubscriberID);

				bPassed = true;
			}

			return bPassed;
		}

		/// <summary>
		/// AccountID, ListID and ID are passed as out arguments, so they must be fields rather than
		/// properties.
		/// </summary>
		public static bool ParseAWeberID(string sAWeberID, AWeberSubscriber subscriber)
		{
			return ParseAWeberID(sAWeberID, out subscriber.AccountID, out subscriber.ListID, out subscriber.ID);
		}

		/// <summary>
		/// Rejects a zero account or list. Fetches subscribers filtered by dtMinSubscribedAt and
		/// returns true if any contact was added or updated, or false after any exception.
		/// </summary>
		public static bool DownloadListIntoCategory(long lAccountID, long lListID, string sCategoryName, DateTime dtMinSubscribedAt, SyncProgressHandler progress)
		{
			if (lAccountID == 0)
			{
				Log.d(TAG, "DownloadListIntoCategory() failed, invalid account");
				return false;
			}

			if (lListID == 0)
			{
				Log.d(TAG, "DownloadListIntoCategory() failed, invalid list");
				return false;
			}

			bool                             bChanges  = false;
			int                              nCount    = 0;
			int                              nIndex    = 0;
			AWeber                           aweber    = null;
			int                              nTotal    = 0;
			int                              nTransCount= 0;

			try
			{
				Log.d(TAG, "DownloadListIntoCategory(" + dtMinSubscribedAt + ") START");

				aweber = AweberConnection;

				if (progress != null)
				{
					// First report uses 0 of 0 because the subscriber count is not known until the
					// fetch returns.
					progress(null, new SyncProgressArgs(0, 0, false));
				}

				List<AWeberSubscriber> subscribers = aweber.GetSubscribers(lAccountID, lListID, dtMinSubscribedAt);
				if (subscribers != null && subscribers.Count > 0)
				{
					DateTime                     now        = DateTime.Now;

					Log.d(TAG, "Retrieved list of " + subscribers.Count + " new records");

					nCount = subscribers.Count;

					if (progress != null)
					{
						progress(null, new SyncProgressArgs(nIndex, nCount, false));
					}

					// IDs maps stored aweberIDs to contacts; emails maps uppercased email keys,
					// alone or joined with a name, to contacts; names is used only for logging.
					Dictionary<string, long>   IDs        = new Dictionary<string, long>();
					Dictionary<string, long>   emails     = new Dictionary<string, long>();
					Dictionary<long, string>   names      = new Dictionary<long, string>();
					List<string>               fields     = new List<string>();

					fields.Add("autoid"     );
					fields.Add("fullName"   );
					fields.Add("companyName");
					fields.Add("displayText");
					fields.Add("aweberID"   );
					for (int i = 1; i <= 3; i++)
					{
						fields.Add(Contacts.Fields.GetEmailValue(i));
					}

					//Get the contacts fields for matching
					using (DataTable dt = App.DB.Contacts.GetRecords(fields.ToArray(), (string)null, null, null))
					{
						if (dt != null && dt.Rows.Count > 0)
						{
							foreach (DataRow contact in dt.Rows)
							{
								long   lContactID = (long)contact["autoid"   ];
								string sAWeberID  =       contact["aweberID" ] as string;
								string sFullName  =       contact["fullName" ] as string;
								string sCompany   =       contact["companyName"] as string;
								string sDisplayText=      contact["displayText"] as string;

								// Display name precedence for the log is full name, then company,
								// then display text.
								if (!String.IsNullOrWhiteSpace(sFullName))
								{
									names[lContactID] = sFullName;
								}
								else if (!String.IsNullOrWhiteSpace(sCompany))
								{
									names[lContactID] = sCompany;
								}
								else if (!String.IsNullOrWhiteSpace(sDisplayText))
								{
									names[lContactID] = sDisplayText;
								}

								if (!String.IsNullOrWhiteSpace(sAWeberID))
								{
									IDs[sAWeberID] = lContactID;
								}

								for (int i = 1; i <= 3; i++)
								{
									string sEmail = contact[Contacts.Fields.GetEmailValue(i)] as string;

									if (!String.IsNullOrWhiteSpace(sEmail))
									{
										// Checking the key first keeps the first contact seen for
										// it, so a key shared by several contacts resolves to the
										// earliest row read.
										if (!emails.ContainsKey(sEmail.ToUpper()))
										{
											emails[sEmail.ToUpper()] = lContactID;
										}

										if (!String.IsNullOrWhiteSpace(sFullName))
										{
											string sEFN = (sEmail + "-" + sFullName).ToUpper();
											if (!emails.ContainsKey(sEFN))
											{
												emails[sEFN] = lContactID;
											}
										}
										if (!String.IsNullOrWhiteSpace(sCompany))
										{
											string sECO = (sEmail + "-" + sCompany).ToUpper();
											if (!emails.ContainsKey(sECO))
											{
												emails[sECO] = lContactID;
											}
										}
										if (!String.IsNullOrWhiteSpace(sDisplayText))
										{
											string sEDT = (sEmail + "-" + sDisplayText).ToUpper();
											if (!emails.ContainsKey(sEDT))
											{
												emails[sEDT] = lContactID;
											}
										}
									}
								}
							}
						}
					}

					//Sync the subscribers to the contacts
					nTotal = 0;
					foreach (AWeberSubscriber subscriber in subscribers)
					{
						long   lContactID = 0;
						string sAWeberID  = ToAWeberID(subscriber);

						if (progress != null)
						{
							progress(null, new SyncProgressArgs(nIndex, nCount, false));
						}
						nIndex++;

						//If could match aweberID, use that
						if (!String.IsNullOrWhiteSpace(sAWeberID) && IDs.ContainsKey(sAWeberID))
						{
							lContactID = IDs[sAWeberID];
						}
						//Else if could match email, use that
						else if (!String.IsNullOrWhiteSpace(subscriber.Email))
						{
							string sEFN = null;

							sEFN = (subscriber.Email + "-" + subscriber.Name).ToUpper();
							if (emails.ContainsKey(sEFN))
							{
								lContactID = emails[sEFN];
							}

							if (String.IsNullOrWhiteSpace(subscriber.Name) && emails.ContainsKey(subscriber.Email.ToUpper()))
							{
								lContactID = emails[subscriber.Email.ToUpper()];
							}
						}

						// An unmatched subscriber becomes a full new record; a matched one only
						// has its subscribed flag and timestamps updated.
						Dictionary<string, object> contactFields = SubscriberToContact(subscriber, lContactID == 0);

						if (contactFields != null)
						{
							contactFields["modifiedHH"] = BaseTable.ToDateTime(now, true);
							contactFields["createDate"] = BaseTable.ToDateTime(now, true);//For syncing

							if (nTransCount == 0)
							{
								App.DB.BeginTransaction();
							}
							nTransCount++;

							if (lContactID == 0)
							{
								// The category is set only on new records; matched contacts are
								// not placed into it. UploadListFromCategory later finds members
								// by matching ";name;" inside multiCategory.
								contactFields["clxcategory"  ]  = sCategoryName;
								contactFields["multiCategory"]  = BaseTable.NormalizeList(sCategoryName);

								Log.d(TAG, "Adding Subscriber in db: " + subscriber.Name);
								App.DB.Contacts.AddRecord(contactFields);
								bChanges = true;
								nTotal++;
							}
							else
							{
								string sName = names.ContainsKey(lContactID) ? names[lContactID] : "";

								// The remote ID is linked only when the matched contact has none
								// recorded, so a contact matched by email gains it and an existing
								// link is kept.
								if (!String.IsNullOrWhiteSpace(sAWeberID) && !IDs.ContainsValue(lContactID))
								{
									contactFields["aweberID"] = sAWeberID;
								}

								Log.d(TAG, "Updating Subscriber in db: " + subscriber.Name + " [" + sName + "]");
								App.DB.Contacts.UpdateRecord(lContactID, contactFields);
								bChanges = true;
								nTotal++;
							}

							// Commits every 50 writes to keep each transaction bounded; the
							// remainder commits after the loop.
							if (nTransCount >= 50)
							{
								App.DB.CommitTransaction();
								nTransCount = 0;
							}
						}
					}

					//Make sure the category exists
					if (!App.DB.Categories.IsCategory(sCategoryName))
					{
						App.DB.Categories.CreateCategory(sCategoryName);
					}

					if (nTransCount > 0)
					{
						App.DB.CommitTransaction();
					}
				}
			}
			catch (Exception ex)
			{
				Log.e(TAG, "DownloadListIntoCategory()", ex);
				// Rolls back the open batch and reports no change, so the caller keeps its last sync time.
				if (nTransCount > 0)
				{
					App.DB.CancelTransaction();
				}
				bChanges = false;
			}

			if (progress != null)
			{
				// The completion report is sent even after a failure, carrying the last index
				// reached.
				progress(null, new SyncProgressArgs(nIndex, nCount, true ));
			}

			Log.d(TAG, "DownloadListIntoCategory() END (" + nTotal + " records)");

			// aweber is still null if the failure came before the client was built; SaveTokens
			// ignores null.
			SaveTokens(aweber);

			return bChanges;
		}

		/// <summary>
		/// Requires nonzero account and list IDs and a non-blank list name. Sends contacts in that
		/// category that have no aweberID or were modified at or after dtLastSync, provided they
		/// have at least one email.
		/// </summary>
		public static bool UploadListFromCategory(long lAccountID, long lListID, string sListName, DateTime dtLastSync, SyncProgressHandler progress)
		{
			if (lAccountID == 0)
			{
				Log.d(TAG, "UploadListFromCategory() failed, invalid account");
				return false;
			}

			if (lListID == 0)
			{
				Log.d(TAG, "UploadListFromCategory() failed, invalid list");
				return false;
			}

			if (String.IsNullOrWhiteSpace(sListName))
			{
				Log.d(TAG, "UpdateListFromCategory() failed, invalid list name");
				return false;
			}

			Log.d(TAG, "UploadListFromCategory(" + dtLastSync + ") START");

			List<string>                 fields     = new List<string>();
			List<long>                   ids        = new List<long>();
			int                          nIndex     = 0;
			int                          nCount     = 0;

			if (progress != null)
			{
				progress(null, new SyncProgressArgs(nIndex, nCount, false));
			}

			fields.Add("autoid"   );
			fields.Add("aweberID" );
			for (int i = 1; i <= 3; i++)
			{
				fields.Add(Contacts.Fields.GetEmailValue(i));
			}
			fields.Add("modifiedHH");
			fields.Add("displayText");

			// For a list named "News" the pattern is "%;News;%", matching that name as a whole
			// entry in the delimited list.
			using (DataTable contacts = App.DB.Contacts.GetRecords(fields.ToArray(), "multiCategory LIKE ?", new string[] { "%;" + sListName + ";%" }, null))
			{
				if (contacts != null && contacts.Rows.Count > 0)
				{
					nCount = contacts.Rows.Count;

					foreach (DataRow contact in contacts.Rows)
					{
						string   sAWeberID  = contact["aweberID"  ] as string;
						DateTime dtModified = BaseTable.ToDateTime((long)contact["modifiedHH"]);

						// A contact that is already linked and was last modified before dtLastSync
						// is left out.
						if (String.IsNullOrWhiteSpace(sAWeberID) || dtModified >= dtLastSync)
						{
							for (int i = 1; i <= 3; i++)
							{
								string sEmail = contact[Contacts.Fields.GetEmailValue(i)] as string;

								if (!String.IsNullOrWhiteSpace(sEmail))
								{
									long lContactID = (long)contact["autoid"];

									Log.d(TAG, "Adding contact id to upload list: " + lContactID + " (" + contact["displayText"] + ")");

									ids.Add(lContactID);
									// Stops at the first email found, so each contact is queued
									// once however many emails it has.
									break;
								}
							}
						}
					}
				}
			}

			// UploadContacts repeats its own email check and sends its own per-row progress.
			bool bChanges = UploadContacts(ids, lAccountID, lListID, progress);

			if (progress != null)
			{
				progress(null, new SyncProgressArgs(nIndex, nCount, true));
			}

			Log.d(TAG, "UploadListFromCategory() END (" + (ids != null ? ids.Count : 0) + " uploaded)");

			return bChanges;
		}

		/// <summary>
		/// Index is the zero-based item being handled, Count the total, and Complete is true only
		/// on the final report.
		/// </summary>
		public class SyncProgressArgs
		{
			public int  Index;
			public int  Count;
			public bool Complete;

			public SyncProgressArgs(int index, int count, bool complete)
			{
				Index    = index;
				Count    = count;
				Complete = complete;
			}
		}

		/// <summary>
		/// Every call in this class passes null as source.
		/// </summary>
		public delegate void SyncProgressHandler(object source, SyncProgressArgs e);

		/// <summary>
		/// Copies the client's current tokens back to preferences, possibly refreshed during the
		/// sync; a null client is ignored.
		/// </summary>
		public static void SaveTokens(AWeber aweber)
		{
			if (aweber == null)
			{
				return;
			}

			Prefs.Contacts.AWeberAccessToken       = aweber.AccessToken;
			Prefs.Contacts.AWeberRefreshToken      = aweber.RefreshToken;
			Prefs.Contacts.AWeberTokenExpirationUTC= aweber.ExpiresAtUTC;
		}
    }
}
