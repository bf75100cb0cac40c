/*
 * Backs the edit page for one expense record. It loads the record, offers cached currency, type
 * and payment choice lists for combo boxes, and writes the edited fields back as a new or updated
 * row. The amount is held apart from the other fields as an integer scaled by the chosen
 * currency's digit count. LoadSubfields reads it after a record or template loads. The
 * ExpenseAmount setter parses typed text into it and sets ExpenseAmountChanged, which tells
 * SaveRecord to copy the amount into ChangedFields before writing. The three option lists are
 * built on first read and rebuilt after their manager dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Options;
using QuaviRex.Pages.ContactPages;
using QuaviRex.Prefs;

namespace QuaviRex.Pages.ExpensePages
{
	public partial class ExpenseEditPage : BaseEditPage
    {
        /// <summary>
        /// Prefix for the debug log lines written by SaveRecord and by the amount parser.
        /// </summary>
        private const string TAG = "ExpenseEditPage";

        /// <summary>
        /// Declared with new, so it hides the base class's NAVIGATE_URI; SelfUri returns this
        /// value.
        /// </summary>
        public static new readonly Uri NAVIGATE_URI      = new Uri("/Pages/ExpensePages/ExpenseEditPage.xaml", UriKind.Relative);

		protected override Uri SelfUri
		{
			get { return NAVIGATE_URI; }
		}
		#region Page Properties, Options
		protected override TopBarControl TopBarControl		{			get { return null; }		}
        protected override string PageDisplayName			{			get { return App.GetString("DejaExpense"); }		}
		protected override string UserIDField				{			get { return PARAMETER_USER_ID; }		}
		protected override string NoteField					{			get { return PARAMETER_NOTE; }		}
		/// <summary>
		/// The contact-added handler writes this same "private" field name directly with SetField.
		/// </summary>
		protected override string PrivateField				{			get { return "private"; }		}
        protected override RichTextBox RichNoteFieldControl	{			get { return RichTextBoxNote; }		}
		protected override HtmlEditControls RichNoteFieldEditControl	{			get { return RichTextBoxEditControls; }		}
		protected override SaveCancelMoreControl SaveCancelMore			{			get { return SaveCancelMoreControl; }		}

		protected override Control FocusInitial				{			get { return TextBoxSubject; }		}
		protected override TextBox TemplateNameControl		{			get { return TextBoxTemplate; }		}
		protected override bool SupportsRecordTemplates		{			get { return true; }		}
        /// <summary>
        /// Cached currency choices. Null means the list is rebuilt from the database on the next
        /// read, which ComboBoxCurrency_SelectionChanged forces after the manager dialog.
        /// </summary>
        List<BaseOption<long>> _CurrencyOptions=null;
        public List<BaseOption<long>> CurrencyOptions
        {
            get {
                if(_CurrencyOptions==null) {
                    _CurrencyOptions=new List<BaseOption<long>>();
                    // Sorted by name length first and then by name, so any three-letter name comes
                    // before any four-letter name, whatever its letters.
                    using(DataTable dt=App.DB.ExpenseCurrency.GetRecords(null,null,"length(name), name")) {
                        foreach(DataRow currencyRecord in dt.Rows) {
                            // Each row gives its name as the label and its record id as the value.
                            // The id is unboxed straight to long, so that column must hold a
                            // 64-bit integer; a name that is not a string becomes a null label.
                            _CurrencyOptions.Add(new BaseOption<long>(currencyRecord[(int)BaseTable.CommonFieldID.FieldName] as string,(long)currencyRecord[(int)BaseTable.CommonFieldID.RecordID]));
                        }
                    }
                    // The manage entry is always appended last with value OPTION_MANAGE; choosing
                    // it makes IsOptionManagerOption true in the selection handler.
                    _CurrencyOptions.Add(new BaseOption<long>("< "+App.GetString("Manage")+" >",OPTION_MANAGE));
                }
                return _CurrencyOptions;
            }
        }
        /// <summary>
        /// Same lazy build as CurrencyOptions but sorted by name only, and reset by
        /// ComboBoxExpenseType_SelectionChanged.
        /// </summary>
        List<BaseOption<long>> _TypeOptions=null;
        public List<BaseOption<long>> TypeOptions
        {
            get {
                if(_TypeOptions==null) {
                    _TypeOptions=new List<BaseOption<long>>();
                    using(DataTable dt=App.DB.ExpenseTypes.GetRecords(null,null,PARAMETER_NAME)) {
                        foreach(DataRow currencyRecord in dt.Rows) {
                            _TypeOptions.Add(new BaseOption<long>(currencyRecord[(int)BaseTable.CommonFieldID.FieldName] as string,(long)currencyRecord[(int)BaseTable.CommonFieldID.RecordID]));
                        }
                    }
                    _TypeOptions.Add(new BaseOption<long>("< "+App.GetString("Manage")+" >",OPTION_MANAGE));
                }
                return _TypeOptions;
            }
        }
        /// <summary>
        /// Same lazy build again for payment methods, reset by ComboBoxPayment_SelectionChanged.
        /// </summary>
        List<BaseOption<long>> _PaymentOptions=null;
        public List<BaseOption<long>> PaymentOptions
        {
            get {
                if(_PaymentOptions==null) {
                    _PaymentOptions=new List<BaseOption<long>>();
                    using(DataTable dt=App.DB.ExpenseMethods.GetRecords(null,null,PARAMETER_NAME)) {
                        foreach(DataRow currencyRecord in dt.Rows) {
                            _PaymentOptions.Add(new BaseOption<long>(currencyRecord[(int)BaseTable.CommonFieldID.FieldName] as string,(long)currencyRecord[(int)BaseTable.CommonFieldID.RecordID]));
                        }
                    }
                    _PaymentOptions.Add(new BaseOption<long>("< "+App.GetString("Manage")+" >",OPTION_MANAGE));
                }
                return _PaymentOptions;
            }
        }
        #endregion
        protected override TextBox NoteFieldControl => this.TextBoxNote;

        /// <summary>
        /// PageRecordType is set once here; SaveRecord later passes it to SaveAttachmentItems.
        /// </summary>
        public ExpenseEditPage()
        {
            this.InitializeComponent();
            this.PageRecordType = BaseTable.RecordType.Expense;
        }
        #region Load Record, Delete Record, Save Record, RecordDisplayString
        protected override DataTable		LoadRecord()
		{
			return App.DB.Expenses.GetRecord(RecordID);
		}
		/// <summary>
		/// After the base load has filled the fields, the amount is pulled out into its own backing
		/// value.
		/// </summary>
		protected override void OnRecordLoaded()
		{
			base.OnRecordLoaded();

            LoadSubfields();
        }
        /// <summary>
        /// The amount in the currency's smallest unit, e.g. 1234 for 12.34 with two digits.
        /// </summary>
        long _ExpenseAmountNumber=0;
        /// <summary>
        /// Set only by the ExpenseAmountNumber setter when the value really changes; SaveRecord
        /// checks it to add "amount" to the saved fields.
        /// </summary>
        bool ExpenseAmountChanged=false;
        private void LoadSubfields()
        {
            // Writes the backing field rather than the property, so loading does not count as an
            // edit; the change notice then makes the bound text reformat with the currency's
            // precision.
            _ExpenseAmountNumber = GetFieldLong(Expenses.Fields.COL_AMOUNT,0);
            OnPropertyChanged(nameof(ExpenseAmount));
        }
        public override void SaveRecord() {
            // The base save runs first; everything below is skipped when IsSaveAllowed is false
            // afterwards.
            base.SaveRecord();
            Log.d(TAG,"SaveRecord() ("+this.ChangedFields.Count+" changed fields, (IsChanged="+IsChanged+"))");
            if(!IsSaveAllowed) {
                Log.d(TAG,"SaveRecord() Saving not allowed, skipping");
                return;
            }

            // The amount is not a bound field, so it is put into ChangedFields by hand under
            // "amount".
            if(ExpenseAmountChanged) {
                ChangedFields["amount"] = ExpenseAmountNumber;
            }

            // A template save only converts the changed fields; no record row, attachments or
            // autocomplete list are written.
            if(IsTemplate) {
                SaveTemplate(App.DB.Expenses.ToTemplate(this.ChangedFields));
            } else {
                // Writes when fields changed, when the amount changed, or when a new copied record
                // already has fields to save.
                if(IsChanged||ExpenseAmountChanged||(IsRecordNew&&this.ChangedFields.Count>0&&IsCopiedRecord)) {
                    // A new record gets the current user as owner, but only when multi-user mode
                    // and the default-owner preference are both on and no owner was chosen.
                    if(this.RecordID==0&&this.Prefs.App.MultiUserEnabled&&this.Prefs.App.MultiUserDefaultOwnerToUser&&!ChangedFields.ContainsKey(PARAMETER_USER_ID)) {
                        ChangedFields[PARAMETER_USER_ID]=App.CurrentUserID;
                    }
                    // Both stamps take the same UTC value; createDate is filled only when the
                    // record has none yet or is a copy, so copies never keep the source's creation
                    // time.
                    ChangedFields["modifiedHH"]=BaseTable.ToDateTime(System.DateTime.UtcNow,true);
                    if(GetFieldLong("createDate",0)==0||IsCopiedRecord) {
                        ChangedFields["createDate"]=ChangedFields["modifiedHH"];
                    }
                    // Captured before AddRecord replaces RecordID, so the added or changed event
                    // below matches what happened.
                    bool addRecord=(this.RecordID==0);
                    LogChangedFields();
                    if(this.RecordID==0) {
                        // The new id is kept in RecordID so the attachment save and TouchRecord
                        // below refer to the new row.
                        this.RecordID=App.DB.Expenses.AddRecord(ChangedFields);
                    } else {
                        App.DB.Expenses.UpdateRecord(this.RecordID,ChangedFields);
                    }
                    if(addRecord) {
                        OnRecordAdded(BaseTable.RecordType.Expense,RecordID);
                    } else {
                        OnRecordChanged(BaseTable.RecordType.Expense,RecordID);
                    }
                }

                // save attachments
                if(SaveAttachmentItems(this.PageRecordType,this.RecordID,AttachmentList.ToList())) {
                    // Runs outside the field-change test, so an edit that only touches attachments
                    // still reaches the record.
                    App.DB.Expenses.TouchRecord(RecordID);
                }

                // The vendor text is offered to the most-recent list, which UpdateAutoCompleteMRU
                // may rewrite through ref. It is stored only when that returns true, and only when
                // vendor is among the changed fields.
                string MRUTextboxString=this.Prefs.Expenses.MRUSubject;
                if(this.Prefs.General.UseAutocomplete&&ChangedFields!=null&&ChangedFields.ContainsKey("vendor")&&UpdateAutoCompleteMRU(GetFieldString("vendor",null),ref MRUTextboxString)) {
                    this.Prefs.Expenses.MRUSubject=MRUTextboxString;
                }
            }
        }

        /// <summary>
        /// Gives the record's vendor as its display text, or an empty string when no row exists for
        /// the id; the delete confirmation message uses it.
        /// </summary>
        protected override String GetRecordDisplayString(long lID)
        {
            String sDisplayString="";

            using(DataTable dt=App.DB.Expenses.GetRecord(lID)) {
                if(dt!=null) {
                    DataRow Expense=dt.Rows.Count>0?dt.Rows[0]:null;
                    if(Expense!=null) {
                        sDisplayString=(string)Expense["vendor"];
                    }
                    Expense=null;
                }
            }

            return sDisplayString;
        }

        /// <summary>
        /// Only a saved record is deleted, but OnRecordDeleted is raised in both cases, with
        /// RecordID 0 for an unsaved one.
        /// </summary>
        protected override void DeleteRecord()
        {
            if(RecordID!=0) {
                App.DB.Expenses.DeleteRecord(RecordID);
            }
            OnRecordDeleted(Database.BaseTable.RecordType.Expense,RecordID);
        }
		protected override string GetDeleteConfirmationMessage(long lID)
		{
			return App.GetString("DeleteConfirmationExpense", GetRecordDisplayString(lID), null, null);
		}
		#endregion

		/// <summary>
		/// More or less mode follows the expense preference, and the subject box is seeded with the
		/// stored most-recent list when autocomplete is on.
		/// </summary>
		protected override void OnLoaded()
		{
			base.OnLoaded();

			MoreMode=this.Prefs.Expenses.ShowMoreByDefault?SaveCancelMoreControl.MoreModeOption.More:SaveCancelMoreControl.MoreModeOption.Less;
			if(this.Prefs.General.UseAutocomplete) {
				TextBoxSubject.AutoCompleteItemsDelimited=this.Prefs.Expenses.MRUSubject;
			}
		}

		/// <summary>
		/// The base defaults are applied first and its result is dropped; the return value comes
		/// from applying the expense table's stored defaults.
		/// </summary>
		protected override bool  InitializeDefaultValuesForDataRow(DataRow row)
		{
			base.InitializeDefaultValuesForDataRow(row);
 			return InitializeDefaultValuesFromDB(row,App.DB.Expenses.DefaultValues);
		}
		/// <summary>
		/// Categories come from the navigation parameter when present. Otherwise they come from the
		/// preference, unless it is null, empty or "-". The full list goes into the multi-category
		/// field and its first entry into the single category field.
		/// </summary>
		protected override void  InitializeDefaultValues()
		{
			base.InitializeDefaultValues();
			String Categories=null;
			if(this.Parameters!=null&&this.Parameters.Contains(PARAMETER_CATEGORIES)) {
				Categories=	Parameters.GetString(PARAMETER_CATEGORIES,null);
			} else if(this.Prefs.Expenses.DefaultCategory!=null&&this.Prefs.Expenses.DefaultCategory!=""&&this.Prefs.Expenses.DefaultCategory!="-") {
				Categories=BaseTable.NormalizeList(this.Prefs.Expenses.DefaultCategory);
			}
			if(!string.IsNullOrWhiteSpace(Categories)) {
                SetFieldString(Expenses.Fields.COL_MULTICATEGORY,Categories);
                SetFieldString(Expenses.Fields.COL_CATEGORY,BaseTable.FirstInList(Categories));
			}
		}

        #region Subfields
        /// <summary>
        /// The setter acts only on a real change. Retyping "12.34" as "12.340" gives 1234 again, so
        /// nothing is marked changed.
        /// </summary>
        private long ExpenseAmountNumber
        {
            get {
                return _ExpenseAmountNumber;
            }
            set {
                if(_ExpenseAmountNumber!=value) {
                    _ExpenseAmountNumber=value;
                    OnPropertyChanged(nameof(ExpenseAmount));
                    ExpenseAmountChanged=true;
                }
            }
        }
        /// <summary>
        /// Both accessors find the currency row for the current currency field and read its digit
        /// count. With no matching row the precision stays 0, so amounts are treated as whole
        /// units.
        /// </summary>
        public string ExpenseAmount
        {
            get {
                long currencyID=GetFieldLong(Expenses.Fields.COL_CURRENCY,0);
                long amountPrecision=0;

                // The test also passes the default 0, so a record with no currency still triggers
                // a lookup.
                if(currencyID>=0) {
                    using(DataTable dt=App.DB.ExpenseCurrency.GetRecord(currencyID)) {
                        DataRow c=dt.Rows.Count>0?dt.Rows[0]:null;
                        if(c!=null) {
                            amountPrecision=(long)c[ExpenseCurrency.Fields.COL_DIGITS];
                        }
                    }
                }

                // Formats the stored integer back to text using the looked-up precision, e.g. 1234
                // with precision 2 is shown as 12.34.
                return Expenses.GetFormattedCurrency(null,amountPrecision,ExpenseAmountNumber);
            }
            set {
                // Null, empty and the exact text "0" all clear the amount to 0 without parsing.
                if(value!=null&&value.Length>0&&!value.Equals("0")) {

                    long currencyID=GetFieldLong(Expenses.Fields.COL_CURRENCY,0);
                    long amountPrecision=0;

                    if(currencyID>=0) {
                        using(DataTable dt=App.DB.ExpenseCurrency.GetRecord(currencyID)) {
                            DataRow c=dt.Rows.Count>0?dt.Rows[0]:null;
                            if(c!=null) {
                                amountPrecision=(long)c[ExpenseCurrency.Fields.COL_DIGITS];
                            }
                        }
                    }

                    string dblString=value;

                    // figure out how to parse this based on current culture
                    bool parsed=true;
                    double dblValue=0.0;
                    long dataValue=0;

                    // The input is parsed with the current culture first, but only when each group
                    // separator stands before three digits, so "12,50" is not read as 1250. If that
                    // fails, every comma is turned into a period and the parse is tried again. If
                    // that also fails, every period is turned into a comma. These two parses take
                    // no group separators, so "12,50" still parses where the culture expects a
                    // period. Input that fails all three leaves the stored amount unchanged.
                    bool bGroupsValid=!System.Text.RegularExpressions.Regex.IsMatch(dblString,System.Text.RegularExpressions.Regex.Escape(NumberFormatInfo.CurrentInfo.NumberGroupSeparator)+@"(?!\d{3}(\D|$))");
                    if(bGroupsValid && double.TryParse(dblString,out dblValue)) {
                    } else if(double.TryParse(dblString.Replace(",","."),NumberStyles.Float,CultureInfo.CurrentCulture,out dblValue)) {
                    } else if(double.TryParse(dblString.Replace(".",","),NumberStyles.Float,CultureInfo.CurrentCulture,out dblValue)) {
                    } else {
                        Log.d(TAG,"Failed to parse Expense Amount: "+dblString);
                        parsed=false;
                    }

                    if(parsed) {
                        // Scales the typed value into the stored integer by the currency's decimal
                        // places. With precision 2, "12.34" becomes 1234. The result is rounded,
                        // so a floating result such as 1233.9999 is stored as 1234.
                        dblValue=dblValue*Math.Pow(10,amountPrecision);
                        dataValue=(long)Math.Round(dblValue);
                        ExpenseAmountNumber=dataValue;
                    }

                } else {
                    // Clearing still goes through the property, so going from a stored amount to
                    // empty marks the amount changed.
                    ExpenseAmountNumber=0;
                }
            }
        }
        #endregion
        #region Event and UI Handling
        /// <summary>
        /// Choosing the manage entry opens the type manager. The cache is then dropped and the list
        /// raised as changed so the combo re-reads it. The value returned by the dialog is selected
        /// when it is not negative.
        /// </summary>
        private void ComboBoxExpenseType_SelectionChanged(object sender,SelectionChangedEventArgs e)
        {
            if(IsOptionManagerOption(sender,e)) {
                long NewPriority=ShowOptionManagerDialog(ExpenseTypeListPage.NAVIGATE_URI,sender,e);
                this._TypeOptions=null;
                OnPropertyChanged(nameof(TypeOptions));
                if(NewPriority>=0) {
                    ((ComboBox)sender).SelectedValue=NewPriority;
                }
            }
        }
        /// <summary>
        /// Same flow for payment methods, using the method manager page.
        /// </summary>
        private void ComboBoxPayment_SelectionChanged(object sender,SelectionChangedEventArgs e)
        {
            if(IsOptionManagerOption(sender,e)) {
                long NewPriority=ShowOptionManagerDialog(ExpenseMethodListPage.NAVIGATE_URI,sender,e);
                _PaymentOptions=null;
                OnPropertyChanged(nameof(PaymentOptions));
                if(NewPriority>=0) {
                    ((ComboBox)sender).SelectedValue=NewPriority;
                }
            }
        }
        /// <summary>
        /// Same flow for currencies. Changing the currency also changes how ExpenseAmount formats
        /// and parses, since both read the currency's digits.
        /// </summary>
        private void ComboBoxCurrency_SelectionChanged(object sender,SelectionChangedEventArgs e)
        {
            if(IsOptionManagerOption(sender,e)) {
                long NewPriority=ShowOptionManagerDialog(ExpenseCurrencyListPage.NAVIGATE_URI,sender,e);
                this._CurrencyOptions=null;
                OnPropertyChanged(nameof(CurrencyOptions));
                if(NewPriority>=0) {
                    ((ComboBox)sender).SelectedValue=NewPriority;
                }
            }
        }
        #endregion
        #region Contacts, Projects, Accounts
        /// <summary>
        /// After the base handling, the single contact's id and name are stored as one-item
        /// normalized lists. Category, location and privacy are copied over, with privacy stored as
        /// 1 or 0.
        /// </summary>
        protected override void AddDefaultContact(long lContactID,String sContactName,String sMultiCategory,String sLocation,String sLocationName,String sLocationCompany,String sLocationStreet,String sLocationCity,string sLocationState,string sLocationZip,string sLocationCountry,long lLocationMapType,string sLocationMapFile,string sLocationMapFileOther,double dLocationLatitude,double dLocationLongitude,bool bPrivate)
        {
            base.AddDefaultContact(lContactID,sContactName,sMultiCategory,sLocation,sLocationName,sLocationCompany,sLocationStreet,sLocationCity,sLocationState,sLocationZip,sLocationCountry,lLocationMapType,sLocationMapFile,sLocationMapFileOther,dLocationLatitude,dLocationLongitude,bPrivate);

            SetField(Expenses.Fields.COL_MULTICONTACTIDS,			BaseTable.NormalizeList(lContactID.ToString()) );
            SetField(Expenses.Fields.COL_MULTICONTACTNAMES,			BaseTable.NormalizeList(sContactName) );
            SetField(Expenses.Fields.COL_MULTICATEGORY,		BaseTable.NormalizeList(sMultiCategory));
            SetField(Expenses.Fields.COL_CATEGORY,			BaseTable.FirstInList(sMultiCategory) );

            SetField(Expenses.Fields.COL_LOCATION,sLocation);
            SetField(Expenses.Fields.COL_LOCATION_NAME,				sLocationName );
            SetField(Expenses.Fields.COL_LOCATION_COMPANY,				sLocationCompany );
            SetField(Expenses.Fields.COL_LOCATION_STREET,				sLocationStreet );
            SetField(Expenses.Fields.COL_LOCATION_CITY, sLocationCity );
            SetField(Expenses.Fields.COL_LOCATION_STATE,sLocationState );
            SetField(Expenses.Fields.COL_LOCATION_ZIP, sLocationZip );
            SetField(Expenses.Fields.COL_LOCATION_COUNTRY, sLocationCountry );
            SetField(Expenses.Fields.COL_LOCATION_MAPTYPE, lLocationMapType );
            SetField(Expenses.Fields.COL_LOCATION_MAPFILE, sLocationMapFile );
            SetField(Expenses.Fields.COL_LOCATION_MAPFILE_OTHER, sLocationMapFileOther );
            SetField(Expenses.Fields.COL_LOCATION_LATITUDE, dLocationLatitude );
            SetField(Expenses.Fields.COL_LOCATION_LONGITUDE, dLocationLongitude );

            SetField(Expenses.Fields.COL_PRIVATE,(long)(bPrivate?1:0));
        }

        /// <summary>
        /// Same as AddDefaultContact but takes already delimited id and name lists, which are
        /// normalized before storing.
        /// </summary>
        protected override void AddDefaultContacts(string sMultiContactIds, string sMultiContactNames,string sMultiCategory,String sLocation,String sLocationName,String sLocationCompany,String sLocationStreet,String sLocationCity,string sLocationState,string sLocationZip,string sLocationCountry,long lLocationMapType,string sLocationMapFile,string sLocationMapFileOther,double dLocationLatitude,double dLocationLongitude,bool bPrivate)
        {
            base.AddDefaultContacts(sMultiContactIds,sMultiContactNames,sMultiCategory,sLocation,sLocationName,sLocationCompany,sLocationStreet,sLocationCity,sLocationState,sLocationZip,sLocationCountry,lLocationMapType,sLocationMapFile,sLocationMapFileOther,dLocationLatitude,dLocationLongitude, bPrivate);

            SetField(Expenses.Fields.COL_MULTICONTACTIDS,			BaseTable.NormalizeList(sMultiContactIds) );
            SetField(Expenses.Fields.COL_MULTICONTACTNAMES,			BaseTable.NormalizeList(sMultiContactNames) );
            SetField(Expenses.Fields.COL_MULTICATEGORY,		BaseTable.NormalizeList(sMultiCategory));
            SetField(Expenses.Fields.COL_CATEGORY,			BaseTable.FirstInList(sMultiCategory) );

            SetField(Expenses.Fields.COL_LOCATION,sLocation);
            SetField(Expenses.Fields.COL_LOCATION_NAME,				sLocationName );
            SetField(Expenses.Fields.COL_LOCATION_COMPANY,				sLocationCompany );
            SetField(Expenses.Fields.COL_LOCATION_STREET,				sLocationStreet );
            SetField(Expenses.Fields.COL_LOCATION_CITY, sLocationCity );
            SetField(Expenses.Fields.COL_LOCATION_STATE,sLocationState );
            SetField(Expenses.Fields.COL_LOCATION_ZIP, sLocationZip );
            SetField(Expenses.Fields.COL_LOCATION_COUNTRY, sLocationCountry );
            SetField(Expenses.Fields.COL_LOCATION_MAPTYPE, lLocationMapType );
            SetField(Expenses.Fields.COL_LOCATION_MAPFILE, sLocationMapFile );
            SetField(Expenses.Fields.COL_LOCATION_MAPFILE_OTHER, sLocationMapFileOther );
            SetField(Expenses.Fields.COL_LOCATION_LATITUDE, dLocationLatitude );
            SetField(Expenses.Fields.COL_LOCATION_LONGITUDE, dLocationLongitude );

            SetField(Expenses.Fields.COL_PRIVATE,(long)(bPrivate?1:0));
        }
        #endregion
        private void ButtonDateAndTime_Click(object sender,RoutedEventArgs e)
        {
            // Stamps the plain note text box, not the rich note control.
            AddDateTimeStamp(7,this.TextBoxNote);
        }
        /// <summary>
        /// Creation and modification stamps and the id fields are never copied, in any letter case;
        /// SaveRecord then gives a copy its own createDate.
        /// </summary>
        protected override bool IsCopyField(String sField)
        {
            bool retVal=base.IsCopyField(sField);

            if("createDate".Equals(sField,StringComparison.InvariantCultureIgnoreCase)
                ||"modifiedHH".Equals(sField,StringComparison.InvariantCultureIgnoreCase)
                ||"modifiedPC".Equals(sField,StringComparison.InvariantCultureIgnoreCase)
                ||"autoid".Equals(sField,StringComparison.InvariantCultureIgnoreCase)
                ||"wirelessID".Equals(sField,StringComparison.InvariantCultureIgnoreCase)
                ) {
                retVal=false;
            }

            return retVal;
        }
        #region Chat Handling
        protected void ButtonChat_Click(object sender,RoutedEventArgs e)
        {
            // Opens a chat for the record's owner id and multi-user id, passing 0 or null when
            // they are unset.
            StartChat(GetFieldLong(PARAMETER_USER_ID,0),GetFieldString(PARAMETER_MULTIUSER_ID,null));
        }
        private void LinkContactEditControl_LinkClicked(Object source,LinkContactEditControl.LinkClickedArgs e)
        {
            // Shows the clicked contact in a view dialog over this page's parent window.
            ContactViewPage.ShowAsDialog(this.ParentWindow,e.ID);
        }
        protected void LinkContactEditControl_ContactAdded(object source,LinkContactEditControl.ContactAddedArgs e)
        {
            // Acts only when the added contact is private. Mode On marks this expense private,
            // Prompt asks the user, and any other mode leaves the field as it is.
            if(e.Private) {
                var autoPrivateValue=this.Prefs.Privacy.AutoPrivate==PrivacyPrefs.AutoPrivateMode.On;
                if(this.Prefs.Privacy.AutoPrivate==PrivacyPrefs.AutoPrivateMode.Prompt) {
                    autoPrivateValue=ShowAutoPrivatePrompt();
                }
                if(autoPrivateValue) {
                    SetField("private",1L);
                }
            }
        }
        #endregion
        /// <summary>
        /// Template data also carries an amount, so it is reloaded the same way as after a record
        /// load.
        /// </summary>
        protected override void OnTemplateDataLoaded()
        {
            base.OnTemplateDataLoaded();
            this.LoadSubfields();
        }
    }
}
