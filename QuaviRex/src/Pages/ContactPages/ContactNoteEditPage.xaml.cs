/*
 * Edits a single contact note. It loads the note by record ID and fills defaults for a new one:
 * the current date, the linked contact from parameters and, in multi-user databases, the logged-in
 * user name. It also applies a date, subject and note passed in page parameters. SaveRecord stamps
 * creation and modification times, adds or updates the note, updates the owning contact, saves
 * attachments and feeds the subject into the autocomplete history. The static Show opens this page
 * in a modal dialog for a given note ID.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

using QuaviRex.Database;
using QuaviRex.Prefs;
using QuaviRex.Controls;
using QuaviRex.Helpers;
using QuaviRex.Extensions;
using QuaviRex.Dialogs;

namespace QuaviRex.Pages.ContactPages
{
    public partial class ContactNoteEditPage : BaseEditPage
    {
        private const string TAG = "ContactNoteEditPage";

        public static readonly Uri NAVIGATE_URI = new Uri(UriList.DEJA_PAGE_START + UriList.DEJA_PAGE_CONTACT_NOTE_EDIT, UriKind.Relative);
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }

        protected override TopBarControl TopBarControl { get { return null; } }

        protected override string PageDisplayName { get { return App.GetString("Notes"); } }
        protected override SaveCancelMoreControl SaveCancelMore { get { return this.SaveCancelMoreControl; } }
        protected override Control FocusInitial { get { return this.TextBoxSubject; } }

        protected override TextBox TemplateNameControl { get { return null; } }
        protected override TextBox NoteFieldControl { get { return TextBoxNote; } }
        protected override RichTextBox RichNoteFieldControl { get { return RichTextBoxNote; } }
        protected override HtmlEditControls RichNoteFieldEditControl { get { return RichTextBoxEditControls; } }

        protected override string NoteField { get { return PARAMETER_NOTE; } }

        protected override bool SupportsRecordTemplates { get { return false; } }

        protected override string UserIDField { get { return null; } }

        /// <summary>
        /// True exactly when the database is multi-user; it decides whether a new note gets the
        /// logged-in user's name.
        /// </summary>
        public bool ShowAddedBy
        {
            get
            {
                if (App.DB.IsMultiUserDB)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public ContactNoteEditPage()
        {
            InitializeComponent();

            this.PageRecordType = BaseTable.RecordType.ContactNote;
        }

        protected override DataTable LoadRecord()
        {
            return App.DB.ContactNotes.GetRecord(this.RecordID);
        }

        public override void SaveRecord()
        {
            base.SaveRecord();
            Log.d(TAG, "SaveRecord() (" + this.ChangedFields.Count.ToString() + " changed fields, (IsChanged=" + this.IsChanged.ToString() + "))");

            // Disallowed saves and templates end here, before anything is written, including
            // attachments.
            if (!IsSaveAllowed)
            {
                Log.d(TAG, "SaveRecord() Saving not allowed, skipping");
                return;
            }

            if (this.IsTemplate)
                return;

            // Fields are written when the page reports changes, or when a new copied record
            // already has changed fields.
            if (this.IsChanged || (this.IsRecordNew && this.ChangedFields.Count > 0 && this.IsCopiedRecord))
            {
                // One UTC timestamp serves as modifiedHH and, on a first save or a copy, as
                // createDate, so the two match exactly.
                this.ChangedFields["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow);
                if (this.GetFieldLong("createDate") == 0 || this.IsCopiedRecord)
                {
                    this.ChangedFields["createDate"] = this.ChangedFields["modifiedHH"];
                }

                // Captured before the add, because AddRecord assigns RecordID and the later check
                // would otherwise always see an existing note.
                bool bRecordIsNew = (this.RecordID == 0);

                this.LogChangedFields();

                if (this.RecordID == 0)
                {
                    RecordID = App.DB.ContactNotes.AddRecord(this.ChangedFields);
                }
                else
                {
                    App.DB.ContactNotes.UpdateRecord(this.RecordID, this.ChangedFields);
                }
                // Runs after both adds and updates, with the contact ID taken from the note's own
                // fields.
                App.DB.UpdateContactNoteRecord(this.GetFieldLong("contactID"));

                if (bRecordIsNew)
                {
                    OnRecordAdded(BaseTable.RecordType.ContactNote, this.RecordID);
                }
                else
                {
                    OnRecordChanged(BaseTable.RecordType.ContactNote, this.RecordID);
                }
            }

            // Attachments are saved even when no field changed; when SaveAttachmentItems returns
            // true, the note is touched.
            if (this.SaveAttachmentItems(PageRecordType, this.RecordID, this.AttachmentList.ToList<AttachmentEditButton.AttachmentItem>()))
            {
                App.DB.ContactNotes.TouchRecord(this.RecordID);
            }

            // Auto Complete MRU
            String sUpdatedMRU = this.Prefs.Contacts.MRUNoteSubject;
            // The subject enters the history only when autocomplete is on and the subject was
            // among the changed fields. The preference is written only if UpdateAutoCompleteMRU
            // returns true.
            if (this.Prefs.General.UseAutocomplete && this.ChangedFields != null && this.ChangedFields.ContainsKey(PARAMETER_SUBJECT) && 
                this.UpdateAutoCompleteMRU(this.GetFieldString(PARAMETER_SUBJECT), ref sUpdatedMRU))
            {
                this.Prefs.Contacts.MRUNoteSubject = sUpdatedMRU;
            }
        }

        /// <summary>
        /// Returns the note's subject, or an empty string when the note is not found; the delete
        /// confirmation text uses it.
        /// </summary>
        protected override string GetRecordDisplayString(long lID)
        {
            string sDisplaytext = "";

            using (DataTable rowsContactNote = App.DB.ContactNotes.GetRecord(lID))
            {
                if (rowsContactNote != null)
                {
                    var row = rowsContactNote.Rows.Count > 0 ? rowsContactNote.Rows[0] : null;
                    if (row != null)
                    {
                        sDisplaytext = (string)row[PARAMETER_SUBJECT];
                    }
                    row = null;
                }
            }
            return sDisplaytext;
        }

        protected override void DeleteRecord()
        {
            // The database delete runs only for a saved note, but OnRecordDeleted is raised even
            // when RecordID is 0.
            if (this.RecordID != 0)
            {
                App.DB.ContactNotes.DeleteRecord(this.RecordID);
            }

            OnRecordDeleted(BaseTable.RecordType.ContactNote, RecordID);
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Loads the saved subject history into the subject box's autocomplete.
            if (this.Prefs.General.UseAutocomplete)
                this.TextBoxSubject.AutoCompleteItemsDelimited = this.Prefs.Contacts.MRUNoteSubject;
        }

        protected override bool InitializeDefaultValuesForDataRow(DataRow row)
        {
            base.InitializeDefaultValuesForDataRow(row);
            return this.InitializeDefaultValuesFromDB(row, App.DB.ContactNotes.DefaultValues);
        }

        protected override void InitializeDefaultValues()
        {
            base.InitializeDefaultValues();

            // The date default uses local time, unlike the UTC stamps written in SaveRecord.
            this.SetFieldLong(PARAMETER_DATE, BaseTable.ToDateTime(DateTime.Now));

            if (this.Parameters != null && this.Parameters.Contains(PARAMETER_LINKED_CONTACT_ID))
            {
                this.SetFieldLong(Database.ContactNotes.Fields.CONTACTID, this.Parameters.GetLong(PARAMETER_LINKED_CONTACT_ID));
            }

            if (this.ShowAddedBy)
            {
                // The note type field gets the user name only when the database is multi-user and
                // a user is logged in.
                if (App.IsLoggedIn)
                {
                    this.SetFieldString(Database.ContactNotes.Fields.NOTE_TYPE, App.CurrentUserName);
                }
            }
        }

        protected override string GetDeleteConfirmationMessage(long lID)
        {
            return App.GetString("DeleteConfirmationNote", this.GetRecordDisplayString(lID));
        }

        protected override void InitializeImportedFields()
        {
            base.InitializeImportedFields();

            if (this.Parameters != null)
            {
                // A date parameter of 0 is ignored, while subject and note are applied whenever
                // they are present, even if empty.
                if (this.Parameters.Contains(PARAMETER_DATE) && this.Parameters.GetLong(PARAMETER_DATE) != 0)
                {
                    this.SetField(PARAMETER_DATE, this.Parameters.GetLong(PARAMETER_DATE));
                }
                if (this.Parameters.Contains(PARAMETER_SUBJECT))
                {
                    this.SetField(PARAMETER_SUBJECT, this.Parameters.GetString(PARAMETER_SUBJECT));
                }
                if (this.Parameters.Contains(PARAMETER_NOTE))
                {
                    this.SetField(PARAMETER_NOTE, this.Parameters.GetString(PARAMETER_NOTE));
                }
            }
        }

        protected override bool IsCopyField(string sField)
        {
            Boolean bCopyableField = base.IsCopyField(sField);
            // Creation, modification and ID fields are never copied, compared case-insensitively,
            // so a copy gets fresh stamps in SaveRecord and a new ID when added.
            if (Database.ContactNotes.Fields.CREATEDATE.Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
                Database.ContactNotes.Fields.MODIFIED_HH.Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
                Database.ContactNotes.Fields.MODIFIED_PC.Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
                Database.ContactNotes.Fields.ID.Equals(sField, StringComparison.InvariantCultureIgnoreCase))
            {
                bCopyableField = false;
            }

            return bCopyableField;
        }

        public static void Show(Window parent, Int64 lNoteID)
        {
            Uri pageUri = ContactNoteEditPage.NAVIGATE_URI;

            PageParameters Parameters = new PageParameters();

            DialogWindow editDialog = null;
            Size defaultSize = DefaultSize;
            // Sizing follows DefaultSize. With both width and height set the window is sized
            // manually; with only a width it fits its content height, with only a height its
            // content width, and with neither both. For example, width 600 and height 0 give
            // SizeToContent.Height.
            SizeToContent defaultSizeToContent = (defaultSize.Width > 0 && defaultSize.Height > 0) ? SizeToContent.Manual : ((defaultSize.Width > 0) ? SizeToContent.Height : ((defaultSize.Height > 0) ? SizeToContent.Width : SizeToContent.WidthAndHeight));
            // The sizing ID depends only on the page URI, so every call builds the same one.
            string sWindowSizingID = pageUri.ToString() + "_editDialog";

            Parameters[PARAMETER_ID] = lNoteID;

            editDialog = new DialogWindow(pageUri,
                                            App.GetString("Notes"),
                                            Parameters,
                                            defaultSizeToContent,
                                            defaultSize,
                                            sWindowSizingID);
            // A null parent leaves the dialog without an owner.
            if (parent != null)
            {
                editDialog.Owner = parent;
            }
            editDialog.CenterWindowIfNearEdge = true;
            editDialog.HideTitleBarOnDeactivate = false;
            editDialog.ShowDialog();
        }
    }
}
