/*
 * Exposes template settings as typed properties over BasePrefs. Each getter reads a value by key
 * and falls back to a fixed default, and each setter writes it back under the same key. Enum
 * values are cast to and from long for storage, so their numbers are what persists.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Shapes;
using QuaviRex.Database;

namespace QuaviRex.Prefs {
	/// <summary>
	/// Template settings; the templates path is kept in the registry while the other values are
	/// per-user preferences.
	/// </summary>
	public class TemplatePrefs : BasePrefs {
		#region --------------> PreferenceNames<--------------
		/// <summary>
		/// These strings are the stored keys, so renaming one loses values users have already saved
		/// under it.
		/// </summary>
		public class PreferenceNames{
			public const string TemplatesPath = "templatesPath";
			public const string UseTemplatesForEmail = "templatesUseEmail";
			public const string UseTemplatesForDocuments = "templatesUseDocuments";
			public const string IncludeSecondaryEmails = "templatesIncludeSecondaryEmails";
			public const string ManualMailMergeWithWord = "templatesManualMailMergeWithWord";
			public const string SortBy = "templateSortOrder";
			public const string SortDirection = "templateSortDirection";
			public const string UseTemplatesForRecords = "templatesUseRecords";
			public const string ListLastRecordID = "templateListLastRecordID";
		}
		#endregion

		#region --------------> SortByOption<--------------
		/// <summary>
		/// Persisted by number, so existing members must keep their values when options are added.
		/// </summary>
		public enum SortByOption {
			None = 0,
			Name = 1,
			MostRecent = 2,
			CreateDate = 3,
		};
		#endregion

		#region --------------> TemplatePrefs <--------------
		/// <summary>
		/// Both dictionaries are passed unchanged to BasePrefs.
		/// </summary>
		public TemplatePrefs(Dictionary<string, PrefValue> prefValues, Dictionary<string, PrefValue> userPrefValues)
			: base(prefValues, userPrefValues) { }

		public String TemplatesPath {
			get {
				// null when no custom path is stored.
				return GetRegistryPrefString(PreferenceNames.TemplatesPath, null);
			}
			set {
				// A blank value or the default folder under AppDataPath clears the entry instead
				// of storing it, so only a custom folder is ever saved; the comparison ignores
				// case.
				if (String.IsNullOrWhiteSpace(value) || String.Equals(System.IO.Path.Combine(App.AppDataPath, "Templates"), value, StringComparison.InvariantCultureIgnoreCase)) {
					// For example, assigning the default Templates folder under AppDataPath, even
					// in different letter case, removes the entry, so the getter then returns null
					// rather than that folder.
					ClearRegistryPref(PreferenceNames.TemplatesPath);
				}
				else {
					// A custom folder is stored exactly as given, without trimming.
					SetRegistryPref(PreferenceNames.TemplatesPath, value);
				}
			}
		}

		/// <summary>
		/// Template use for email, documents and records is off until the user turns it on.
		/// </summary>
		public Boolean UseTemplatesForEmail {
			get {
				return GetUserPrefBool(PreferenceNames.UseTemplatesForEmail, false);
			}
			set {
				SetUserPref(PreferenceNames.UseTemplatesForEmail, value);
			}
		}

		public Boolean UseTemplatesForDocuments {
			get {
				return GetUserPrefBool(PreferenceNames.UseTemplatesForDocuments, false);
			}
			set {
				SetUserPref(PreferenceNames.UseTemplatesForDocuments, value);
			}
		}

		public Boolean IncludeSecondaryEmails {
			get {
				return GetUserPrefBool(PreferenceNames.IncludeSecondaryEmails, false);
			}
			set {
				SetUserPref(PreferenceNames.IncludeSecondaryEmails, value);
			}
		}

		public Boolean ManualMailMergeWithWord {
			get {
				return GetUserPrefBool(PreferenceNames.ManualMailMergeWithWord, false);
			}
			set {
				SetUserPref(PreferenceNames.ManualMailMergeWithWord, value);
			}
		}

		public SortByOption SortBy {
			get {
				// Templates sort by name by default.
				return (SortByOption)GetUserPrefInt(PreferenceNames.SortBy, (long)SortByOption.Name);
			}
			set {
				SetUserPref(PreferenceNames.SortBy, (long)value);
			}
		}

		public BasePrefs.SortDirectionOption SortDirection {
			get {
				// The default 0 is whichever SortDirectionOption member has that number.
				return (BasePrefs.SortDirectionOption)GetUserPrefInt(PreferenceNames.SortDirection, 0);
			}
			set {
				SetUserPref(PreferenceNames.SortDirection, (long)value);
			}
		}

		public Boolean UseTemplatesForRecords {
			get {
				return GetUserPrefBool(PreferenceNames.UseTemplatesForRecords, false);
			}
			set {
				SetUserPref(PreferenceNames.UseTemplatesForRecords, value);
			}
		}

		public long ListLastRecordID {
			get {
				// Returns 0 until a record ID has been saved, so 0 cannot stand for a real record
				// here.
				return GetUserPrefInt(PreferenceNames.ListLastRecordID, 0);
			}
			set {
				SetUserPref(PreferenceNames.ListLastRecordID, value);
			}
		}
		#endregion
	}
}
