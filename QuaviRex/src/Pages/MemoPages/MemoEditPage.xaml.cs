/*
 * Edits a single memo record inside the shared BaseEditPage framework. The overrides supply the
 * memo controls, field names, defaults and Memos table calls. Edits collect in ChangedFields until
 * SaveRecord turns them into an add or an update. On save, the separately typed "newnote" text is
 * appended to the stored note, timestamps are stamped, and attachments and the subject
 * autocomplete list are saved too. Field-change handlers keep the notify flags in step with the
 * assigned user and owners. The static Show method opens the same page as a modal dialog for a
 * given memo ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using QuaviRex.Controls;
using static QuaviRex.Controls.SaveCancelMoreBaseControl;
using QuaviRex.Dialogs;
using QuaviRex.Prefs;
using QuaviRex.Database;

namespace QuaviRex.Pages.MemoPages
{
	public partial class MemoEditPage : BaseEditPage
	{
		private const string TAG = "MemoEditPage";
		
		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/MemoPages/MemoEditPage.xaml", UriKind.Relative);
		protected override Uri SelfUri { get { return NAVIGATE_URI; } }

		/// <summary>
		/// No top bar is used on this page, so null is returned rather than a control.
		/// </summary>
		protected override TopBarControl TopBarControl { get { return null; } }
		protected override string PageDisplayName { get { return App.GetString("DejaMemos"); } }
		protected override SaveCancelMoreControl SaveCancelMore { get { return SaveCancelMoreControl; } }
		protected override Control FocusInitial { get { return TextBoxSubject; } }
		protected override TextBox TemplateNameControl { get { return TextBoxTemplate; } }
		protected override bool SupportsRecordTemplates { get { return true; } }
		protected override TextBox NoteFieldControl { get { return TextBoxNote; } }
		protected override RichTextBox RichNoteFieldControl { get { return RichTextBoxNote; } }
		protected override HtmlEditControls RichNoteFieldEditControl { get { return RichTextBoxEditControls; } }

		protected override string UserIDField { get { return PARAMETER_USER_ID; } } 
		/// <summary>
		/// The note box edits "newnote", which holds only the text being added; the stored note is
		/// rebuilt from it by CreateNoteFromNewNote on save.
		/// </summary>
		protected override string NoteField { get { return "newnote"; } }
		protected override string PrivateField { get { return "private"; } }
		
		public MemoEditPage()
		{
			InitializeComponent();
			// Set after InitializeComponent; SaveRecord later passes this type to
			// SaveAttachmentItems.
			PageRecordType = BaseTable.RecordType.Memo;
		}
		protected override DataTable LoadRecord()
		{
			return App.DB.Memos.GetRecord(RecordID);
		}

		public override void SaveRecord()
		{
			// The base save runs first, and the checks below read IsSaveAllowed and ChangedFields
			// after it.
			base.SaveRecord();
			
			Log.d(TAG, "SaveRecord() (" + ChangedFields.Count + " changed fields, (IsChanged=" + IsChanged + "))");
			
			if (!IsSaveAllowed)
			{
				Log.d(TAG, "SaveRecord() Saving not allowed, skipping");
				return;
			}

			if (IsTemplate)
			{
				// A template is stored as a template only, so no record is written and attachments
				// and the autocomplete list are left alone.
				SaveTemplate(App.DB.Memos.ToTemplate(ChangedFields));
				return;
			}
			
			if (Prefs.App.MultiUserEnabled)
			{
				long lUserID = GetFieldLong(PARAMETER_USER_ID, 0);
				DateTime dateLastPing = DateTime.MinValue;
				
				if (!IsUserPingRecent(lUserID, out dateLastPing))
				{
					// If the user declines to save for an assignee whose last ping is old, nothing
					// is written and the page stays open.
					if (!ShowUserPingOldMessage(lUserID, dateLastPing))
					{
						CloseOnSave = false;
						return;
					}
				}
			}
			
			// A copied record that is still new saves when it has pending fields, even if
			// IsChanged is false, so the copy's values get written.
			if (IsChanged || (IsRecordNew && ChangedFields.Count > 0 && IsCopiedRecord))
			{
				// if new record, and DefaultOwnerToUser is on then make sure owner is set
				if (RecordID == 0 && Prefs.App.MultiUserEnabled && Prefs.App.MultiUserDefaultOwnerToUser && !ChangedFields.ContainsKey(PARAMETER_USER_ID))
				{
					ChangedFields[PARAMETER_USER_ID] = App.CurrentUserID;
				}
				
				// A changed subject also triggers the rebuild, so the merged note is written with
				// it.
				if (ChangedFields.ContainsKey("newnote") || ChangedFields.ContainsKey(PARAMETER_SUBJECT))
					ChangedFields[PARAMETER_NOTE] = CreateNoteFromNewNote();
				
				ChangedFields["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
				// A record with no creation date, or a copy, gets a creation time equal to this
				// modification time, so a copy does not keep the source's creation date.
				if (GetFieldLong("createDate", 0) == 0 || IsCopiedRecord)
					ChangedFields["createDate"] = ChangedFields["modifiedHH"];
				
				// Captured before AddRecord assigns RecordID; checking RecordID afterwards would
				// report a newly added record as changed.
				bool bNew = RecordID == 0;
				LogChangedFields();
				if (RecordID == 0)
					RecordID = App.DB.Memos.AddRecord(ChangedFields);
				else
					App.DB.Memos.UpdateRecord(RecordID, ChangedFields);

				if (bNew)
					OnRecordAdded(BaseTable.RecordType.Memo, RecordID);
				else
					OnRecordChanged(BaseTable.RecordType.Memo, RecordID);

			}
			
			// Runs even when no fields changed, so attachment-only edits are still saved.
			if (SaveAttachmentItems(PageRecordType, RecordID, AttachmentList.ToList()))
			{
				// record not changed, but an attachment has been added, removed, or moved
				// so touch record to allow priority folder sorting to optimize the display (bring it to the front)
				// and we have to touch it to upload the record again to iPhone so the attachment icon gets updated.
				App.DB.Memos.TouchRecord(RecordID);
			}
			
			// newMRU starts as the stored list and is written back only when UpdateAutoCompleteMRU
			// reports that it changed it.
			string newMRU = Prefs.Memos.MRUSubject;
			if (Prefs.General.UseAutocomplete && ChangedFields != null && ChangedFields.ContainsKey(PARAMETER_SUBJECT))
				if (UpdateAutoCompleteMRU(GetFieldString(PARAMETER_SUBJECT, null), ref newMRU))
					Prefs.Memos.MRUSubject = newMRU;
		}

		protected override string GetRecordDisplayString(long lID)
		{
			string sResult = "";
			
			// Returns "" when the memo is not found or its subject is null.
			using (DataTable dt = App.DB.Memos.GetRecord(lID))
			{
				if (dt != null)
				{
					DataRow row =  dt.Rows.Count > 0 ? dt.Rows[0] : null;
					if (row != null)
					{
						// The "as string" cast also turns DBNull or any non-string value into "".
						sResult = row[PARAMETER_SUBJECT] as string ?? "";
					}
				}
			}
			
			return sResult;
		}
		
		protected override void DeleteRecord()
		{
			// An unsaved record (ID 0) has nothing in the database to delete, but OnRecordDeleted
			// is still raised.
			if (RecordID != 0)
				App.DB.Memos.DeleteRecord(RecordID);
			OnRecordDeleted(BaseTable.RecordType.Memo, RecordID);
		}
		
		/// <summary>
		/// Joins the stored note and the new text with CRLF. For example, old "a" and new "b" give
		/// "a\r\nb". Old empty and new "b" give "b". New empty gives the old note unchanged, and
		/// both empty give "".
		/// </summary>
		private string CreateNoteFromNewNote()
		{
			string sNote = null;
			
			// se the old note field as the old note
			string sOldNote = GetFieldString(Memos.Fields.COL_NOTE, null);
			// use the new note for the new note
			string sNewNote = GetFieldString(Memos.Fields.COL_NEWNOTE, null);
			
			// A pending edit in ChangedFields takes priority over the value loaded in the field.
			if (ChangedFields.ContainsKey("newnote")) {
				sNewNote = ChangedFields["newnote"] as string;
			}
		
			// append them to create the new note
			if (!String.IsNullOrEmpty(sOldNote))
				sNote = sOldNote;
			else
				sNote = "";
			if (!String.IsNullOrEmpty(sNewNote))
			{
				if (!String.IsNullOrEmpty(sNote))
					sNote += "\r\n";
				sNote += sNewNote;
			}
			
			return sNote;
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();
			
			// set more mode option
			MoreMode = Prefs.Memos.ShowMoreByDefault ? MoreModeOption.More : MoreModeOption.LessNone;
			
			// look up autocomplete mru
			if (Prefs.General.UseAutocomplete)
				TextBoxSubject.AutoCompleteItemsDelimited = Prefs.Memos.MRUSubject;
		}

		protected override bool InitializeDefaultValuesForDataRow(DataRow row)
		{
			base.InitializeDefaultValuesForDataRow(row);

			// The base defaults are applied first, then the Memos table defaults; the result of
			// the table step is what is returned.
			return InitializeDefaultValuesFromDB(row, App.DB.Memos.DefaultValues);
		}

		protected override string GetDeleteConfirmationMessage(long lID)
		{
			// The memo subject fills the message. A missing memo gives an empty subject instead of
			// an error.
			return App.GetString("DeleteConfirmationMemo",
			                     GetRecordDisplayString(lID),
			                     null,
			                     null);
		}

		protected override void AddDefaultContact(long lContactID, string sContactName,
		                                          string sMultiCategory,
		                                          string sLocation, string sLocationName,
		                                          string sLocationCompany,
		                                          string sLocationStreet, string sLocationCity,
		                                          string sLocationState, string sLocationZip,
		                                          string sLocationCountry,
		                                          long lLocationMapType, string sLocationMapFile, string sLocationMapFileOther,
		                                          double dLocationLatitude, double dLocationLongitude,
		                                          bool bPrivate)
		{
			base.AddDefaultContact(lContactID, sContactName,
			                       sMultiCategory,
			                       sLocation, sLocationName,
			                       sLocationCompany,
			                       sLocationStreet, sLocationCity, sLocationState, sLocationZip,
			                       sLocationCountry,
			                       lLocationMapType, sLocationMapFile, sLocationMapFileOther,
			                       dLocationLatitude, dLocationLongitude,
			                       bPrivate);
			// A single contact ID is turned into a one-item normalized list so it is stored in the
			// same shape as the multi-contact form.
			SetField(Memos.Fields.MULTICONTACTIDS, BaseTable.NormalizeList(lContactID.ToString()));
			SetField(Memos.Fields.MULTICONTACTNAMES, BaseTable.NormalizeList(sContactName));
			SetField(Memos.Fields.MULTICATEGORY, BaseTable.NormalizeList(sMultiCategory));
			// CATEGORY holds only the first entry of the category list. For example, a list of
			// "Home" and "Work" stores "Home" here.
			SetField(Memos.Fields.CATEGORY, BaseTable.FirstInList(sMultiCategory));
			SetField(Memos.Fields.LOCATION, sLocation);
			SetField(Memos.Fields.LOCATION_NAME, sLocationName);
			SetField(Memos.Fields.LOCATION_COMPANY, sLocationCompany);
			
			SetField(Memos.Fields.LOCATION_STREET, sLocationStreet);
			SetField(Memos.Fields.LOCATION_CITY, sLocationCity);
			SetField(Memos.Fields.LOCATION_STATE, sLocationState);
			SetField(Memos.Fields.LOCATION_ZIP, sLocationZip);
			SetField(Memos.Fields.LOCATION_COUNTRY, sLocationCountry);

			SetField(Memos.Fields.LOCATION_MAPTYPE, lLocationMapType);
			SetField(Memos.Fields.LOCATION_MAPFILE, sLocationMapFile);
			SetField(Memos.Fields.LOCATION_MAPFILE_OTHER, sLocationMapFileOther);
			SetField(Memos.Fields.LOCATION_LATITUDE, dLocationLatitude);
			SetField(Memos.Fields.LOCATION_LONGITUDE, dLocationLongitude);
			
			// The private flag is stored as a long, 1 or 0, not as a bool.
			SetField(Memos.Fields.PRIVATE, bPrivate ? 1L : 0L);
		}

		protected override void AddDefaultContacts(string sMultiContactIds, string sMultiContactNames,
		                                           string sMultiCategory,
		                                           string sLocation, string sLocationName,
		                                           string sLocationCompany,
		                                           string sLocationStreet, string sLocationCity,
		                                           string sLocationState, string sLocationZip,
		                                           string sLocationCountry,
		                                           long lLocationMapType, string sLocationMapFile, string sLocationMapFileOther,
		                                           double dLocationLatitude, double dLocationLongitude,
		                                           bool bPrivate)
		{
			base.AddDefaultContacts(sMultiContactIds, sMultiContactNames,
			                        sMultiCategory,
			                        sLocation, sLocationName,
			                        sLocationCompany,
			                        sLocationStreet, sLocationCity, sLocationState, sLocationZip,
			                        sLocationCountry,
			                        lLocationMapType, sLocationMapFile, sLocationMapFileOther,
			                        dLocationLatitude, dLocationLongitude,
			                        bPrivate);
			
			// The same fields as AddDefaultContact are set, except that the contact IDs arrive
			// already as a list and only need normalizing.
			SetField(Memos.Fields.MULTICONTACTIDS, BaseTable.NormalizeList(sMultiContactIds));
			SetField(Memos.Fields.MULTICONTACTNAMES, BaseTable.NormalizeList(sMultiContactNames));
			SetField(Memos.Fields.MULTICATEGORY, BaseTable.NormalizeList(sMultiCategory));
			SetField(Memos.Fields.CATEGORY, BaseTable.FirstInList(sMultiCategory));
			SetField(Memos.Fields.LOCATION, sLocation);
			SetField(Memos.Fields.LOCATION_NAME, sLocationName);
			SetField(Memos.Fields.LOCATION_COMPANY, sLocationCompany);
			
			SetField(Memos.Fields.LOCATION_STREET, sLocationStreet);
			SetField(Memos.Fields.LOCATION_CITY, sLocationCity);
			SetField(Memos.Fields.LOCATION_STATE, sLocationState);
			SetField(Memos.Fields.LOCATION_ZIP, sLocationZip);
			SetField(Memos.Fields.LOCATION_COUNTRY, sLocationCountry);

			SetField(Memos.Fields.LOCATION_MAPTYPE, lLocationMapType);
			SetField(Memos.Fields.LOCATION_MAPFILE, sLocationMapFile);
			SetField(Memos.Fields.LOCATION_MAPFILE_OTHER, sLocationMapFileOther);
			SetField(Memos.Fields.LOCATION_LATITUDE, dLocationLatitude);
			SetField(Memos.Fields.LOCATION_LONGITUDE, dLocationLongitude);
			
			SetField(Memos.Fields.PRIVATE, bPrivate ? 1L : 0L);
		}

		protected override void InitializeDefaultValues()
		{
			base.InitializeDefaultValues();
			
			string sMultiCategory = null;
			// A categories parameter wins even when empty; in that case the preference default is
			// skipped and no category is set.
			if (Parameters != null && Parameters.Contains(PARAMETER_CATEGORIES))
				sMultiCategory = Parameters.GetString(PARAMETER_CATEGORIES, null);
			else if (Prefs.Memos.DefaultCategory != null && Prefs.Memos.DefaultCategory != "" && Prefs.Memos.DefaultCategory != "-")
				sMultiCategory = BaseTable.NormalizeList(Prefs.Memos.DefaultCategory);
			
			// Blank or whitespace-only lists leave the category fields untouched.
			if (!string.IsNullOrWhiteSpace(sMultiCategory))
			{
				SetFieldString(Memos.Fields.MULTICATEGORY, sMultiCategory);
				SetFieldString(Memos.Fields.CATEGORY, BaseTable.FirstInList(sMultiCategory));
			}
		}

		protected override void InitializeImportedFields()
		{
			base.InitializeImportedFields();
			
			if (Parameters != null)
			{
				// A date parameter of 0 is treated as absent, so the default date is kept.
				if (Parameters.Contains(PARAMETER_DATE) && Parameters.GetLong(PARAMETER_DATE, 0) != 0)
					SetField(PARAMETER_DATE, Parameters.GetLong(PARAMETER_DATE, 0));
				if (Parameters.Contains(PARAMETER_SUBJECT))
					SetField(PARAMETER_SUBJECT, Parameters.GetString(PARAMETER_SUBJECT, null));
				// An imported note goes into "newnote", so on save it is appended to any existing
				// note rather than replacing it.
				if (Parameters.Contains(PARAMETER_NOTE))
					SetField("newnote", Parameters.GetString(PARAMETER_NOTE, null));
			}
		}
		
		private void ButtonDateAndTime_Click(object sender, RoutedEventArgs e)
		{
			// The stamp is added to the new-note text, not to the stored note.
			AddDateTimeStamp(Memos.Fields.COL_NEWNOTE, TextBoxNote);
			
		}

		protected override bool IsCopyField(string sField)
		{
			bool bResult = base.IsCopyField(sField);
			
			// Timestamps and identifiers are never copied, matched case-insensitively, so a copy
			// is saved as a new record with fresh values. All other fields follow the base rule.
			if ("createDate".Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
			    "modifiedHH".Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
			    "modifiedPC".Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
			    "autoid".Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
			    "externalId".Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
			    "wirelessID".Equals(sField, StringComparison.InvariantCultureIgnoreCase))
				bResult = false;

			return bResult;
		}
		protected override void OnFieldChanged(object sender, DataColumnChangeEventArgs e)
		{
			base.OnFieldChanged(sender, e);
			// Only the user and notify columns need memo-specific handling; all other changes are
			// left to the base handler.
			if (e.Column.ColumnName.Equals(PARAMETER_USER_ID))
				OnUserIDChanged();
			else if (e.Column.ColumnName.Equals(PARAMETER_NOTIFY))
				OnNotifyChanged();
		}

		private void OnUserIDChanged()
		{
			// if user id changed, and show notify checkbox is true, and notify is false,
			// and new userid != current userid
			// then set notify to true!
			long lUserID = GetFieldLong(PARAMETER_USER_ID, 0);
			// Notify is switched on only when the memo is assigned to a different, non-zero user,
			// the notify checkbox is shown, and notify is still off. It is never switched off
			// here.
			if (lUserID != App.CurrentUserID && lUserID != 0 && ShowNotify &&
			    GetFieldLong(PARAMETER_NOTIFY, 0) == 0)
			{
				SetFieldLong(PARAMETER_NOTIFY, 1);
			}
		}
		
		private void OnNotifyChanged()
		{
			// Only new records with multiple owners are updated; existing records keep their
			// stored per-owner notify values.
			if (Prefs.App.MultiUserMultipleOwners && RecordID == 0)
			{
				// if record is new, and multiple owners, update multi-ids with notify state
				List<MultiUserOwnerInfo> multiInfo = BaseTable.FromMultiUserID(GetFieldString(PARAMETER_MULTIUSER_ID, null));
				if (multiInfo != null && multiInfo.Count > 0)
				{
					// Every owner gets the same notify state, and the list is then written back
					// into the multi-user ID string.
					foreach (MultiUserOwnerInfo info in multiInfo)
						info.Notify = GetFieldLong(PARAMETER_NOTIFY, 0) == 1;
					SetFieldString(PARAMETER_MULTIUSER_ID, BaseTable.ToMultiUserID(multiInfo));
				}
			}
		}

		public static void Show(Window parent, long lMemoID)
		{
			Uri uri = NAVIGATE_URI;
			PageParameters parameters = new PageParameters();
			DialogWindow dialog = null;
			Size size = BasePage.DefaultSize;
			// Each positive dimension of the default size is kept fixed and the rest are sized to
			// content. For example, width 500 and height 0 give SizeToContent.Height; both
			// positive give Manual; neither gives WidthAndHeight.
			SizeToContent stc = size.Width > 0 ?
				size.Height > 0 ? SizeToContent.Manual : SizeToContent.Height :
				size.Height > 0 ? SizeToContent.Width : SizeToContent.WidthAndHeight;
			// For example, this gives "/Pages/MemoPages/MemoEditPage.xaml_editDialog", so every
			// memo edit dialog shares one ID.
			string sID = uri.ToString() + "_editDialog";
			
			parameters[BasePage.PARAMETER_ID] = lMemoID;
			dialog = new DialogWindow(uri, App.GetString("DejaMemos"),
			                          parameters, // must be same as ReentryOnNewPage
			                          stc,
			                          size,
			                          sID);

			if (parent != null)
				dialog.Owner = parent;

			dialog.CenterWindowIfNearEdge = true; // true = edit memo is called from contact dialogs, and we want to center on that window
			dialog.HideTitleBarOnDeactivate = false;
			// ShowDialog blocks until the dialog closes.
			dialog.ShowDialog();
		}

		protected void ButtonChat_Click(object sender, RoutedEventArgs e)
		{
			StartChat(GetFieldLong(PARAMETER_USER_ID, 0), GetFieldString(PARAMETER_MULTIUSER_ID, null));
		}

		void LinkContactEditControl_LinkClicked(object source, LinkContactEditControl.LinkClickedArgs e)
		{
			QuaviRex.Pages.ContactPages.ContactViewPage.ShowAsDialog(ParentWindow, e.ID);
		}

		protected void LinkContactEditControl_ContactAdded(object source, LinkContactEditControl.ContactAddedArgs e)
		{
			// Adding a non-private contact never clears privacy; only private contacts can set it.
			if (e.Private)
			{
				// if software setting auto-make private, or option is promt and box is checked, then private this record!
				bool bCareAboutAutoPrivate = Prefs.Privacy.AutoPrivate == PrivacyPrefs.AutoPrivateMode.On;
				// In Prompt mode the user's answer decides. In any mode other than On or Prompt
				// the record is left as it is.
				if (Prefs.Privacy.AutoPrivate == PrivacyPrefs.AutoPrivateMode.Prompt)
					bCareAboutAutoPrivate = ShowAutoPrivatePrompt();

				if (bCareAboutAutoPrivate)
					SetField("private", 1L);
			}
		}
	}
}
