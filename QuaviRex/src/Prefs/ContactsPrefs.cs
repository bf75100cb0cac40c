/*
 * Gives typed access to contact-list preferences on top of BasePrefs. Each property reads its key
 * through one of the base class's GetUserPref or GetDBPref readers with its own default, and
 * writes through SetUserPref or SetDBPref. Enum-valued settings are cast to long on the way in and
 * back on the way out. The two dictionaries handed to the constructor go straight to the base, so
 * this class keeps no state of its own. A pair of static ToContactLinkFilterInfo overloads
 * converts between the ContactLinkFilter string, a semicolon list of record-type and ID pairs, and
 * a list of ContactLinkFilterInfo objects. List-like strings such as the grid field list and
 * category filter pass through NormalizeList before they are stored.
 */
using QuaviRex.Database;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static QuaviRex.Database.BaseTable;

namespace QuaviRex.Prefs
{
    public class ContactsPrefs : BasePrefs
    {
        /// <summary>
        /// Public key names holding the same strings the properties below pass as literals. If a
        /// key is changed in one place and not the other, the constant and the property address
        /// different stored values.
        /// </summary>
        public class PreferenceNames {
            public const String SortBy = "ContactSortOrder";
            public const String SortDirection = "contactSortDirection";
            public const String GroupBy = "groupByContacts";
            public const String SearchField = "contactSortOptions";
            public const String LastListView = "contactLastListView";
            public const String GridFieldList = "contactGridFieldList";
            public const String PickerMultiSelect = "contactPickerMultiSelect";
            public const String CategoryFilter = "contactCategoryFilter";
            public const String UseFollowupPanel = "contactUseFollowupPanel";
            public const String ListLastRecordID = "contactListLastRecordID";
            public const String PhoneCountryCode = "contactPhoneCountryCode";
            public const String ListViewWidth = "contactListViewWidth";
            public const String UseCustomFriendlyText = "contactCustomFriendlyText";
            public const String GridSortField = "contactGridSortField";
            public const String GridSortDirection = "contactGridSortDirection";
            public const String UserFilter = "contactUserFilter";
            public const String ShowHistory = "contactShowHistory";
            public const String DefaultTimeZone = "contactDefaultTimeZone";
            public const String LaunchListInSearchMode = "launchInSearchContacts";
            public const String DefaultCategory = "defaultCategoryContact";
            public const String FollowupCount = "contactFollowupCount";
            public const String PastActionCount = "contactPastActionCount";
            public const String ShowMoreByDefault = "contactShowMoreByDefault";
            public const String PhoneFormatStyle = "contactPhoneFormatStyle";
            public const String QueryFilter = "contactQueryFilter";
            public const String IncludeCompletedFollowups = "contactIncludeCompletedFollowups";
            public const String UIFormatView = "contactUIFormatView";
            public const String ViewTopPercent = "contactViewTopPercent";
            public const String TimeZoneDisplay = "contactTimeZoneDisplay";
            public const String GridColumnWidths = "contactGridColumnWidths";
            public const String UseProjects = "useProjects";
            public const String UseAccounts = "useAccounts";
            public const String UseHyperlinkInCustomFieldsWeb = "contactUseHyperlinkInCustomFieldsWeb";
            public const String UseHyperlinkInCustomFieldsEmail = "contactUseHyperlinkInCustomFieldsEmail";
            public const String UseHyperlinkInCustomFieldsPhone = "contactUseHyperlinkInCustomFieldsPhone";
            public const String ShowCreateAndModifiedDateInView = "contactShowCreateAndModifiedDateInView";
            public const String ShowLinkedFrom = "contactShowLinkedFrom";
            public const String AlwaysShowTwoColumnView = "contactAlwaysShowTwoColumnView";
            public const String ViewNoteHistoryPercent = "contactViewNoteHistoryPercent";
            public const String ShowDealsInNextAction = "contactShowDealsInNextAction";
            public const String NoteTimeStampLocation = "contactNoteTimestampLocation";
            public const String MRUSearch = "contactMRUSearch";
            public const String AWeberRefreshToken = "aweberRefreshToken";
            public const String AWeberAccessToken = "aweberAccessToken";
            public const String AWeberAccountID = "aweberAccountID";
            public const String AWeberAccountName = "aweberAccountNa,e";
            public const String AWeberListID = "aweberListID";
            public const String AWeberListName = "aweberListName";
            public const String AWeberTokenExpirationUTC = "aweberTokenExpirationUTC";
            public const String AWeberLastSyncToWeb = "aweberLastSyncToWeb";
            public const String AWeberLastSyncFromWeb = "aweberLastSyncFromWeb";
            public const String FollowupSortAscending = "contactFollowupSortAscending";
            public const String FollowupSingleInstance = "contactFollowupSingleInstance";
            public const String UseContactNotesTable = "contactUseContactNotesTable";
            public const String SortByContactNotes = "contactSortByContactNotes";
            public const String SortDirectionContactNotes = "contactSortDirectionContactNotes";
            public const String MRUNoteSubject = "contactNoteMRUSubject";
            public const String SortByFollowup = "contactSortByFollowup";
            public const String ContactLinkFilter = "contactLinkFilter";
            public const String ReportReturnAddress = "contactReportReturnAddress";
            public const String NoteLineDisplayMax = "contactNoteLineDisplayMax";
            public const String ShowUntimedInNextAction = "contactShowUntimedInNextAction";
            public const String SearchBy = "contactSearchPartial";
        }

        /// <summary>
        /// Persisted by its integer value under ContactSortOrder, so existing members must keep
        /// their numbers. No member has the value 1, so a stored 1 casts to an unnamed
        /// SortByOption.
        /// </summary>
        public enum SortByOption {
            None = 0,
            LastName = 2,
            FirstName = 3,
            Company = 4,
            Nickname = 5,
            FileAs = 6,
            Custom1 = 7,
            MostRecent = 8,
            CreateDate = 9,
            City = 10
        };

        /// <summary>
        /// Persisted by integer value under groupByContacts, with None as the default. Numbers of
        /// existing members must stay stable when options are added.
        /// </summary>
        public enum GroupByOption { None = 0, Category = 1, City = 2, CityZip = 3, Company = 4, Custom1 = 5, Country = 6, CountryZip = 7, State = 8 };

        /// <summary>
        /// Chooses which contact fields a search covers. It is persisted by integer under the key
        /// contactSortOptions, and SearchField defaults to NameCompanyNotes.
        /// </summary>
        public enum SearchFieldOption {
            NameCompany = 0, // name and company
            NameCompanyNotes = 1, // name, company and notes
            All = 2, // all all fields
            AllExceptNotes = 3, // all fields except notes
            NameOnly = 4,
            CompanyOnly = 5,
            Custom1Only = 6,
        };

        /// <summary>
        /// Stored under contactNoteTimestampLocation, and NoteTimeStampLocation defaults to
        /// EditPanel.
        /// </summary>
        public enum NoteTimestampLocation { None = 0, EditPanel = 1, DetailPanel = 2 };

        /// <summary>
        /// Notes sort key stored under contactSortByContactNotes with Date as the default. It pairs
        /// with SortDirectionContactNotes, whose default is Descending.
        /// </summary>
        public enum SortByContactNotesOption { None = 0, Date = 1, Subject = 2, MostRecent = 3, CreateDate = 4 };

        /// <summary>
        /// Only AlarmDate exists beyond None, and None is the default SortByFollowup passes.
        /// </summary>
        public enum SortByFollowupOption { None = 0, AlarmDate = 1};

        
        /// <summary>
        /// Stored under the key contactSearchPartial whichever member is chosen, with Partial (0)
        /// as the default.
        /// </summary>
        public enum SearchByOption { Partial = 0, Exact = 1 };

        /// <summary>
        /// TimeZoneDisplay passes Different (2) as its default.
        /// </summary>
        public enum TimeZoneDisplayOption { Never = 0, Always = 1, Different = 2 };

        /// <summary>
        /// Default passed by the GridFieldList getter: five field names, each followed by a
        /// semicolon including the last.
        /// </summary>
        private const String GridListDefault = "fullName;companyName;jobTitle;clxcategory;modifiedHH;";

        /// <summary>
        /// Sentinel that the CategoryFilter setter stores verbatim instead of normalizing it as a
        /// list. It is also the getter's default.
        /// </summary>
        public const String CATEGORY_FILTER_ALL = "*";
        /// <summary>
        /// Second sentinel that the CategoryFilter setter stores unchanged rather than passing it
        /// through NormalizeList.
        /// </summary>
        public const String CATEGORY_FILTER_UNFILED = "-";

        /// <summary>
        /// One entry of the contact link filter: a record type plus a record ID. In the stored
        /// ContactLinkFilter string, an entry is the record type's integer and the ID joined by a
        /// hyphen.
        /// </summary>
        public class ContactLinkFilterInfo {
            public long RecordID;
            /// <summary>
            /// Defaults to Contact, so an entry built with the parameterless constructor and given
            /// only an ID refers to a contact record.
            /// </summary>
            public BaseTable.RecordType RecordType = BaseTable.RecordType.Contact;

            public ContactLinkFilterInfo() { }

            /// <summary>
            /// Chains to the parameterless constructor, then overwrites both fields with the
            /// arguments.
            /// </summary>
            public ContactLinkFilterInfo(BaseTable.RecordType recordType, long lRecordID) : this() {
                RecordType = recordType;
                RecordID = lRecordID;
            }

            /// <summary>
            /// Display form uses the enum name, for example Contact 42. This differs from the
            /// integer-based form the static serializer writes, so ToString output is not something
            /// the parser can read back.
            /// </summary>
            public override string ToString() {
                return (RecordType.ToString() + " " + RecordID.ToString());
            }
        }

        /// <summary>
        /// Adds no state of its own. Both dictionaries are handed to BasePrefs, which every
        /// property here reads and writes through.
        /// </summary>
        public ContactsPrefs(Dictionary<string, PrefValue> prefValues, Dictionary<String, PrefValue> userPrefValues) : base(prefValues, userPrefValues) {
        }

        /// <summary>
        /// Parses a stored ContactLinkFilter string into entries. The string is split on semicolons
        /// and blank pieces are skipped. Each remaining piece is split on hyphens and must have at
        /// least two parts: the first is read as the record type integer, the second as the ID, and
        /// any extra parts are ignored. For example, ;3-120; yields one entry with RecordType cast
        /// from 3 and RecordID 120.
        /// </summary>
        static public List<ContactLinkFilterInfo> ToContactLinkFilterInfo(String sContactLinkFilter) {
            List<String> lsFilters = ToList(sContactLinkFilter, ';');
            // Null, rather than an empty list, is what callers get when the split yields no pieces
            // at all. When pieces exist but none qualifies, the result is an empty list instead.
            if (lsFilters == null || lsFilters.Count == 0) {
                return null;
            }
            List<ContactLinkFilterInfo> list = new List<ContactLinkFilterInfo>();
            foreach (var sFilter in lsFilters) {
                // The serializer below wraps its output in semicolons, so blank pieces can appear
                // at the ends; this check drops any that do.
                if (!String.IsNullOrWhiteSpace(sFilter)) {
                    var lsParts = sFilter.ToList("-");
                    // A piece without a hyphen, such as 42, has fewer than two parts and is
                    // dropped silently.
                    if (lsParts != null && lsParts.Count >= 2) {
                        int iRecordType = 0;
                        long lRecordID = 0;
                        // Parse failures are not reported. An unparsable part leaves the out value
                        // at 0, so a malformed piece still produces an entry whose type, ID or
                        // both are 0.
                        int.TryParse(lsParts[0], out iRecordType);
                        long.TryParse(lsParts[1], out lRecordID);
                        ContactLinkFilterInfo cli = new ContactLinkFilterInfo();
                        cli.RecordID = lRecordID;
                        // The integer is cast without checking that it names a defined RecordType
                        // member.
                        cli.RecordType = (BaseTable.RecordType)iRecordType;
                        list.Add(cli);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Inverse of the string parser. Each entry is written as its record-type integer, a hyphen
        /// and its ID, entries are separated by semicolons, and a semicolon is added at each end.
        /// Two entries with type values 1 and 2 and IDs 42 and 7 produce ;1-42;2-7; . Null or empty
        /// input returns null, the same value the parser returns when there is nothing to parse.
        /// </summary>
        static public String ToContactLinkFilterInfo(List<ContactLinkFilterInfo> list) {
            if (list == null || list.Count == 0) {
                return null;
            }

            StringBuilder sb = new StringBuilder();
            foreach (var item in list) {
                // The separator goes before every entry except the first, so none is doubled
                // between entries.
                if (sb.Length > 0) {
                    sb.Append(";");
                }
                // The record type is written as its integer value, not its name, because the
                // parser reads it back with int.TryParse.
                sb.Append((int)item.RecordType);
                sb.Append("-");
                sb.Append(item.RecordID.ToString());
            }

            if (sb.Length > 0) {
                // Wraps the whole list in semicolons on both ends; the parser's blank check skips
                // any empty pieces this creates.
                sb.Insert(0, ";");
                sb.Append(";");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Pattern shared by the enum properties: the getter passes its key and a default cast to
        /// long, then casts the returned long to the enum. The setter casts the enum back to long
        /// before storing it. LastName is the default sort here.
        /// </summary>
        public SortByOption SortBy {
            get { return (SortByOption)GetUserPrefInt("ContactSortOrder", (long)SortByOption.LastName); }
            set { SetUserPref("ContactSortOrder", (long)value); }
        }

        /// <summary>
        /// Ascending is the default direction for the contact list.
        /// </summary>
        public SortDirectionOption SortDirection {
            get { return (SortDirectionOption)GetUserPrefInt("contactSortDirection", (long)SortDirectionOption.Ascending); }
            set { SetUserPref("contactSortDirection", (long)value); }
        }

        public GroupByOption GroupBy {
            get { return (GroupByOption)GetUserPrefInt("groupByContacts", (long)GroupByOption.None); }
            set { SetUserPref("groupByContacts", (long)value); }
        }

        /// <summary>
        /// The key is contactSortOptions even though the value is a SearchFieldOption; the same
        /// string is needed to read existing stored values.
        /// </summary>
        public SearchFieldOption SearchField {
            get { return (SearchFieldOption)GetUserPrefInt("contactSortOptions", (Int64)SearchFieldOption.NameCompanyNotes); }
            set { SetUserPref("contactSortOptions", (Int64)value); }
        }

        public LastListViewOption LastListView {
            get { return (LastListViewOption)GetUserPrefInt("contactLastListView", (Int64)LastListViewOption.Card); }
            set { SetUserPref("contactLastListView", (Int64)value); }
        }

        /// <summary>
        /// The setter stores NormalizeList(value), so the value read back may differ in form from
        /// what was assigned.
        /// </summary>
        public String GridFieldList {
            get { return GetUserPrefStr("contactGridFieldList", GridListDefault); }
            set { SetUserPref("contactGridFieldList", NormalizeList(value)); }
        }

        public bool PickerMultiSelect {
            get { return GetUserPrefBool("contactPickerMultiSelect", false); }
            set { SetUserPref("contactPickerMultiSelect", value); }
        }

        /// <summary>
        /// The two sentinels are stored exactly as given; any other value is treated as a category
        /// list and normalized. Assigning * stores *, while a list of categories goes through
        /// NormalizeList.
        /// </summary>
        public String CategoryFilter {
            get { return GetUserPrefStr("contactCategoryFilter", CATEGORY_FILTER_ALL); }
            set { SetUserPref("contactCategoryFilter", (CATEGORY_FILTER_ALL.Equals(value) || CATEGORY_FILTER_UNFILED.Equals(value)) ? value : NormalizeList(value)); }
        }

        public bool UseFollowupPanel {
            get { return GetUserPrefBool("contactUseFollowupPanel", true); }
            set { SetUserPref("contactUseFollowupPanel", value); }
        }

        /// <summary>
        /// Stored as a long, with 0 as the default.
        /// </summary>
        public long ListLastRecordID {
            get { return GetUserPrefInt("contactListLastRecordID", 0); }
            set { SetUserPref("contactListLastRecordID", value); }
        }

        /// <summary>
        /// Country code is kept as a string, and the getter's default is 1.
        /// </summary>
        public String PhoneCountryCode {
            get { return GetUserPrefStr("contactPhoneCountryCode", "1"); }
            set { SetUserPref("contactPhoneCountryCode", value); }
        }

        public long ListViewWidth {
            get { return GetUserPrefInt("contactListViewWidth", 0); }
            set { SetUserPref("contactListViewWidth", value); }
        }

        public bool UseCustomFriendlyText {
            get { return GetUserPrefBool("contactCustomFriendlyText", true); }
            set { SetUserPref("contactCustomFriendlyText", value); }
        }

        /// <summary>
        /// The default passed is null rather than an empty string, unlike most string settings in
        /// this class.
        /// </summary>
        public String GridSortField {
            get { return GetUserPrefStr("contactGridSortField", null); }
            set { SetUserPref("contactGridSortField", value); }
        }

        public SortDirectionOption GridSortDirection {
            get { return (SortDirectionOption)GetUserPrefInt("contactGridSortDirection", (long)SortDirectionOption.Ascending); }
            set { SetUserPref("contactGridSortDirection", (long)value); }
        }

        /// <summary>
        /// The default is the same string as CATEGORY_FILTER_ALL but written as a literal, and this
        /// setter stores any value unchanged, with no sentinel handling.
        /// </summary>
        public String UserFilter {
            get { return GetUserPrefStr("contactUserFilter", "*"); }
            set { SetUserPref("contactUserFilter", value); }
        }

        public bool ShowHistory {
            get { return GetUserPrefBool("contactShowHistory", true); }
            set { SetUserPref("contactShowHistory", value); }
        }

        public String DefaultTimeZone {
            get { return GetUserPrefStr("contactDefaultTimeZone", ""); }
            set { SetUserPref("contactDefaultTimeZone", value); }
        }

        public bool LaunchListInSearchMode {
            get { return GetUserPrefBool("launchInSearchContacts", false); }
            set { SetUserPref("launchInSearchContacts", value); }
        }

        public String DefaultCategory {
            get { return GetUserPrefStr("defaultCategoryContact", ""); }
            set { SetUserPref("defaultCategoryContact", value); }
        }

        /// <summary>
        /// Defaults to 1, whereas PastActionCount defaults to 0.
        /// </summary>
        public long FollowupCount {
            get { return GetUserPrefInt("contactFollowupCount", 1); }
            set { SetUserPref("contactFollowupCount", value); }
        }

        public long PastActionCount {
            get { return GetUserPrefInt("contactPastActionCount", 0); }
            set { SetUserPref("contactPastActionCount", value); }
        }

        public bool ShowMoreByDefault {
            get { return GetUserPrefBool("contactShowMoreByDefault", false); }
            set { SetUserPref("contactShowMoreByDefault", value); }
        }

        /// <summary>
        /// PhoneFormatType is stored as long, with Standard as the default.
        /// </summary>
        public PhoneFormat.PhoneFormatType PhoneFormatStyle {
            get { return (PhoneFormat.PhoneFormatType)GetUserPrefInt("contactPhoneFormatStyle", (long)PhoneFormat.PhoneFormatType.Standard); }
            set { SetUserPref("contactPhoneFormatStyle", (long)value); }
        }

        public String QueryFilter {
            get { return GetUserPrefStr("contactQueryFilter", ""); }
            set { SetUserPref("contactQueryFilter", value); }
        }

        public bool IncludeCompletedFollowups {
            get { return GetUserPrefBool("contactIncludeCompletedFollowups", false); }
            set { SetUserPref("contactIncludeCompletedFollowups", value); }
        }

        /// <summary>
        /// UIFormatMode is stored as long, with TopOnly as the default.
        /// </summary>
        public UIFormatMode UIFormatView {
            get { return (UIFormatMode)GetUserPrefInt("contactUIFormatView", (long)UIFormatMode.TopOnly); }
            set { SetUserPref("contactUIFormatView", (long)value); }
        }

        public long ViewTopPercent {
            get { return GetUserPrefInt("contactViewTopPercent", 0); }
            set { SetUserPref("contactViewTopPercent", value); }
        }

        public TimeZoneDisplayOption TimeZoneDisplay {
            get { return (TimeZoneDisplayOption)GetUserPrefInt("contactTimeZoneDisplay", (long)TimeZoneDisplayOption.Different); }
            set { SetUserPref("contactTimeZoneDisplay", (long)value); }
        }

        public String GridColumnWidths {
            get { return GetUserPrefStr("contactGridColumnWidths", ""); }
            set { SetUserPref("contactGridColumnWidths", value); }
        }

        /// <summary>
        /// This property and UseAccounts use the DB-pref accessors rather than the user-pref ones
        /// used elsewhere in the class. Their keys also lack the contact prefix.
        /// </summary>
        public bool UseProjects {
            get { return GetDBPrefBool("useProjects", false); }
            set { SetDBPref("useProjects", value); }
        }

        public bool UseAccounts {
            get { return GetDBPrefBool("useAccounts", false); }
            set { SetDBPref("useAccounts", value); }
        }

        public bool UseHyperlinkInCustomFieldsWeb {
            get { return GetUserPrefBool("contactUseHyperlinkInCustomFieldsWeb", false); }
            set { SetUserPref("contactUseHyperlinkInCustomFieldsWeb", value); }
        }

        public bool UseHyperlinkInCustomFieldsEmail {
            get { return GetUserPrefBool("contactUseHyperlinkInCustomFieldsEmail", false); }
            set { SetUserPref("contactUseHyperlinkInCustomFieldsEmail", value); }
        }

        public bool UseHyperlinkInCustomFieldsPhone {
            get { return GetUserPrefBool("contactUseHyperlinkInCustomFieldsPhone", false); }
            set { SetUserPref("contactUseHyperlinkInCustomFieldsPhone", value); }
        }

        public bool ShowCreateAndModifiedDateInView {
            get { return GetUserPrefBool("contactShowCreateAndModifiedDateInView", false); }
            set { SetUserPref("contactShowCreateAndModifiedDateInView", value); }
        }

        public bool ShowLinkedFrom {
            get { return GetUserPrefBool("contactShowLinkedFrom", false); }
            set { SetUserPref("contactShowLinkedFrom", value); }
        }

        public bool AlwaysShowTwoColumnView {
            get { return GetUserPrefBool("contactAlwaysShowTwoColumnView", false); }
            set { SetUserPref("contactAlwaysShowTwoColumnView", value); }
        }

        public long ViewNoteHistoryPercent {
            get { return GetUserPrefInt("contactViewNoteHistoryPercent", 0); }
            set { SetUserPref("contactViewNoteHistoryPercent", value); }
        }
        
        public bool ShowDealsInNextAction {
            get { return GetUserPrefBool("contactShowDealsInNextAction", false); }
            set { SetUserPref("contactShowDealsInNextAction", value); }
        }

        public NoteTimestampLocation NoteTimeStampLocation {
            get { return (NoteTimestampLocation)GetUserPrefInt("contactNoteTimestampLocation", (Int64)NoteTimestampLocation.EditPanel); }
            set { SetUserPref("contactNoteTimestampLocation", (Int64)value); }
        }

        public String MRUSearch {
            get { return GetUserPrefStr("contactMRUSearch", ""); }
            set { SetUserPref("contactMRUSearch", value); }
        }

        /// <summary>
        /// AWeber settings: tokens, account and list identifiers, and sync times, all kept as user
        /// preferences. The string ones default to an empty string and the numeric IDs to 0.
        /// </summary>
        public String AWeberRefreshToken {
            get { return GetUserPrefStr("aweberRefreshToken", ""); }
            set { SetUserPref("aweberRefreshToken", value); }
        }
        public String AWeberAccessToken {
            get { return GetUserPrefStr("aweberAccessToken", ""); }
            set { SetUserPref("aweberAccessToken", value); }
        }
        public long AWeberAccountID {
            get { return GetUserPrefInt("aweberAccountID", 0); }
            set { SetUserPref("aweberAccountID", value); }
        }
        public String AWeberAccountName {
            get { return GetUserPrefStr("aweberAccountNa,e", ""); }
            set { SetUserPref("aweberAccountNa,e", value); }
        }
        public long AWeberListID {
            get { return GetUserPrefInt("aweberListID", 0); }
            set { SetUserPref("aweberListID", value); }
        }
        public String AWeberListName {
            get { return GetUserPrefStr("aweberListName", ""); }
            set { SetUserPref("aweberListName", value); }
        }
        /// <summary>
        /// No time-zone conversion happens in this getter or setter; the value is passed through as
        /// given, with DateTime.MinValue as the default.
        /// </summary>
        public DateTime AWeberTokenExpirationUTC {
            get { return GetUserPrefDate("aweberTokenExpirationUTC", DateTime.MinValue); }
            set { SetUserPref("aweberTokenExpirationUTC", value); }
        }
        public DateTime AWeberLastSyncToWeb {
            get { return GetUserPrefDate("aweberLastSyncToWeb", DateTime.MinValue); }
            set { SetUserPref("aweberLastSyncToWeb", value); }
        }
        public DateTime AWeberLastSyncFromWeb {
            get { return GetUserPrefDate("aweberLastSyncFromWeb", DateTime.MinValue); }
            set { SetUserPref("aweberLastSyncFromWeb", value); }
        }

        public bool FollowupSortAscending {
            get { return GetUserPrefBool("contactFollowupSortAscending", true); }
            set { SetUserPref("contactFollowupSortAscending", value); }
        }

        public bool FollowupSingleInstance {
            get { return GetUserPrefBool("contactFollowupSingleInstance", false); }
            set { SetUserPref("contactFollowupSingleInstance", value); }
        }

        /// <summary>
        /// Read and written through the DB-pref accessors, like UseProjects and UseAccounts.
        /// </summary>
        public bool UseContactNotesTable {
            get { return GetDBPrefBool("contactUseContactNotesTable", false); }
            set { SetDBPref("contactUseContactNotesTable", value); }
        }

        public SortByContactNotesOption SortByContactNotes {
            get { return (SortByContactNotesOption)GetUserPrefInt("contactSortByContactNotes", (Int64)SortByContactNotesOption.Date); }
            set { SetUserPref("contactSortByContactNotes", (Int64)value); }
        }

        /// <summary>
        /// Defaults to Descending, unlike the Ascending defaults of SortDirection and
        /// GridSortDirection.
        /// </summary>
        public SortDirectionOption SortDirectionContactNotes {
            get { return (SortDirectionOption)(GetUserPrefInt("contactSortDirectionContactNotes", (long)SortDirectionOption.Descending)); }
            set { SetUserPref("contactSortDirectionContactNotes", (long)value); }
        }

        public String MRUNoteSubject {
            get { return GetUserPrefStr("contactNoteMRUSubject", ""); }
            set { SetUserPref("contactNoteMRUSubject", value); }
        }

        public SortByFollowupOption SortByFollowup {
            get { return (SortByFollowupOption)GetUserPrefInt("contactSortByFollowup", (Int64)SortByFollowupOption.None); }
            set { SetUserPref("contactSortByFollowup", (Int64)value); }
        }

        /// <summary>
        /// Raw string in the semicolon and hyphen format handled by the ToContactLinkFilterInfo
        /// overloads above. The setter does not validate it, so format it with the list overload
        /// before assigning.
        /// </summary>
        public String ContactLinkFilter {
            get { return GetUserPrefStr("contactLinkFilter", ""); }
            set { SetUserPref("contactLinkFilter", value); }
        }

        public String ReportReturnAddress {
            get { return GetUserPrefStr("contactReportReturnAddress", ""); }
            set { SetUserPref("contactReportReturnAddress", value); }
        }

        public long NoteLineDisplayMax {
            get { return GetUserPrefInt("contactNoteLineDisplayMax", 0); }
            set { SetUserPref("contactNoteLineDisplayMax", value); }
        }

        public bool ShowUntimedInNextAction {
            get { return GetUserPrefBool("contactShowUntimedInNextAction", false); }
            set { SetUserPref("contactShowUntimedInNextAction", value); }
        }

        /// <summary>
        /// Stored under contactSearchPartial. Any stored number other than 0 or 1 casts to an
        /// unnamed SearchByOption.
        /// </summary>
        public SearchByOption SearchBy {
            get { return (SearchByOption)GetUserPrefInt("contactSearchPartial", (long)SearchByOption.Partial); }
            set { SetUserPref("contactSearchPartial", (Int64)value); }
        }
    }
}
