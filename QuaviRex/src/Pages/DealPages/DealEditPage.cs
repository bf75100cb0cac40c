/*
 * Edits a single deal record and serves as the shared base for the format-specific deal pages,
 * which the static members pick according to the deal UI-format preference. Loading fills the
 * stored total and price into display strings, and SaveRecord writes the changed fields to the
 * deals table or to a template, stamping dates and the owner and then saving attachments and
 * subject autocomplete history. The total lives in a private decimal: it holds integer minor units
 * when the currency id is zero or more, and a plain amount otherwise. DealTotalAmount converts
 * between that number and user text. The status, stage, currency and gross-field handlers keep
 * probability, close date, option lists and the total in step.
 */
using System.Linq;

namespace QuaviRex.Pages.DealPages
{
	public class DealEditPage : BaseEditPage
	{
		private const string TAG = "DealEditPage";

		/// <summary>
		/// Returns the URI of the page variant for the current deal UI format, and null for any
		/// other format value.
		/// </summary>
		public static System.Uri NAVIGATE_URI
		{
			get
			{
				System.Uri returnUri = null;
				switch (App.Prefs.Deals.UIFormat)
				{
				case QuaviRex.Prefs.BasePrefs.UIFormatMode.Format2019:
					returnUri = DealEditPage2019.NAVIGATE_URI;
					break;
				case QuaviRex.Prefs.BasePrefs.UIFormatMode.Format2020:
					returnUri = DealEditPage2020.NAVIGATE_URI;
					break;
				}

				return returnUri;
			}
		}

		/// <summary>
		/// Returns the size of the matching variant, or Size.Empty for any other format; Show
		/// treats Empty as size-to-content in both directions, because its width and height are not
		/// positive.
		/// </summary>
		public static System.Windows.Size DefaultSize
		{
			get
			{
				System.Windows.Size returnSize = System.Windows.Size.Empty;
				switch (App.Prefs.Deals.UIFormat)
				{
				case QuaviRex.Prefs.BasePrefs.UIFormatMode.Format2019:
					returnSize = DealEditPage2019.DefaultSize;
					break;
				case QuaviRex.Prefs.BasePrefs.UIFormatMode.Format2020:
					returnSize = DealEditPage2020.DefaultSize;
					break;
				}

				return returnSize;
			}
		}

		/// <summary>
		/// These null hooks are filled by the subclass: DealEditPage2019 overrides SaveCancelMore,
		/// FocusInitial, TemplateNameControl, NoteFieldControl and SelfUri, and leaves
		/// TopBarControl null.
		/// </summary>
		protected override Controls.TopBarControl TopBarControl
		{
			get { return null; }
		}

		protected override string PageDisplayName
		{
			get { return App.GetString("DejaDeals"); }
		}

		protected override Controls.SaveCancelMoreControl SaveCancelMore
		{
			get { return null; }
		}

		protected override System.Windows.Controls.Control FocusInitial
		{
			get { return null; }
		}

		protected override System.Windows.Controls.TextBox TemplateNameControl
		{
			get { return null; }
		}

		protected override bool SupportsRecordTemplates
		{
			get { return true; }
		}

		protected override System.Windows.Controls.TextBox NoteFieldControl
		{
			get { return null; }
		}

		protected override System.Uri SelfUri
		{
			get { return null; }
		}

		protected override string UserIDField
		{
			get
			{
				return PARAMETER_USER_ID;
			}
		}

		protected override string NoteField
		{
			get { return PARAMETER_NOTE; }
		}

		protected override string PrivateField
		{
			// This is the same column name that LinkContactEditControl_ContactAdded sets to 1.
			get { return "private"; }
		}

		/// <summary>
		/// Set by the DealTotalNumber setter whenever the value really changes; SaveRecord then
		/// copies total and totalString into ChangedFields.
		/// </summary>
		private bool DealTotalChanged = false;

		#region Option Properties

		private System.Collections.Generic.List<Options.DealStatusOption> _StatusOptions = null;

		/// <summary>
		/// Built once on first access and reused afterwards.
		/// </summary>
		public System.Collections.Generic.List<Options.DealStatusOption> StatusOptions
		{
			get
			{
				if (_StatusOptions == null)
				{
					_StatusOptions = Options.DealStatusOption.All;
				}

				return _StatusOptions;
			}
		}

		private System.Collections.Generic.List<Options.DealStageStatusOption> _StageOptions = null;

		/// <summary>
		/// Built from the record's current stage id so that stage can be selected. It is cleared
		/// after a record loads and after the stage manager closes, so the next read rebuilds it.
		/// </summary>
		public System.Collections.Generic.List<Options.DealStageStatusOption> StageOptions
		{
			get
			{
				if (_StageOptions == null)
				{
					long id = GetFieldLong("stage", 0);
					_StageOptions = Options.DealStageStatusOption.GetOptions(selectId: id);
				}

				return _StageOptions;
			}
		}

		private System.Collections.Generic.List<Options.BaseOption<long>> _CurrencyOptions = null;

		/// <summary>
		/// Lists a none entry with value -1 first, then each currency row (column 0 is the id,
		/// column 1 the name) ordered by name length and then name, so "$" comes before "EUR", and
		/// finally a Manage entry carrying OPTION_MANAGE.
		/// </summary>
		public System.Collections.Generic.List<Options.BaseOption<long>> CurrencyOptions
		{
			get
			{
				if (_CurrencyOptions == null)
				{
					_CurrencyOptions = new System.Collections.Generic.List<Options.BaseOption<long>>();

					using (var table = App.DB.ExpenseCurrency.GetRecords(null, null, "length(name), name"))
					{
						_CurrencyOptions.Add(new Options.BaseOption<long>(Database.BaseTable.Contact.CATEGORY_NoneSymbol, -1));
						foreach (System.Data.DataRow row in table.Rows)
						{
							_CurrencyOptions.Add(new Options.BaseOption<long>(row[1] as string, (long)row[0]));
						}
					}

					_CurrencyOptions.Add(new Options.BaseOption<long>("< " + App.GetString("Manage") + " >", OPTION_MANAGE));
				}

				return _CurrencyOptions;
			}
		}

		private decimal _DealTotalNumber = 0;

		/// <summary>
		/// A change raises PropertyChanged for DealTotalAmount, since that string is computed from
		/// this number, and flags the total for saving.
		/// </summary>
		private decimal DealTotalNumber
		{
			get
			{
				return _DealTotalNumber;
			}
			set
			{
				if (_DealTotalNumber != value)
				{
					_DealTotalNumber = value;
					OnPropertyChanged(nameof(DealTotalAmount));
					DealTotalChanged = true;
				}
			}
		}

		#endregion

		#region Data Methods

		override protected System.Data.DataTable LoadRecord()
		{
			return App.DB.Deals.GetRecord(RecordID);
		}

		override protected void OnRecordLoaded()
		{
			base.OnRecordLoaded();

			// Runs before the stage list is reset, so the rebuilt list sees the loaded stage
			// field.
			LoadSubfields();

			_StageOptions = null;
			OnPropertyChanged(nameof(StageOptions));
		}

		override protected void OnTemplateDataLoaded()
		{
			base.OnTemplateDataLoaded();

			LoadSubfields();
		}

		/// <summary>
		/// A missing currency reads as 0, which takes the minor-units branch.
		/// </summary>
		private void LoadSubfields()
		{
			long currencyId = GetFieldLong("currency", 0);
			if (currencyId >= 0)
			{
				// The field is written directly rather than through the property, so loading does
				// not mark the total as changed.
				_DealTotalNumber = (decimal)GetFieldLong(Database.Deals.Fields.TOTAL, 0);
			}
			else
			{
				// A negative currency id (the none entry) prefers the saved text, which is parsed
				// through the DealTotalAmount setter; that setter can flag the total as changed if
				// the parsed value differs.
				string dealTotalString = GetFieldString(Database.Deals.Fields.TOTAL_STRING, null);
				if (string.IsNullOrWhiteSpace(dealTotalString))
				{
					_DealTotalNumber = (decimal)GetFieldLong(Database.Deals.Fields.TOTAL, 0);
				}
				else
				{
					DealTotalAmount = dealTotalString;
				}
			}

			string priceString = GetFieldString(Database.Deals.Fields.PRICE_STRING, null);
			PriceTotalAmount = priceString;

			// Both are raised by hand because the direct field write above sends no notification.
			OnPropertyChanged(nameof(DealTotalAmount));
			OnPropertyChanged(nameof(PriceTotalAmount));
		}

		override public void SaveRecord()
		{
			base.SaveRecord();

			Log.d(TAG, "SaveRecord() (" + ChangedFields.Count + " changed fields, (IsChanged=" + IsChanged + "))");
			// base.SaveRecord runs first, and IsSaveAllowed is only checked after it.
			if (!IsSaveAllowed)
			{
				Log.d(TAG, "SaveRecord() Saving not allowed, skipping");
				return;
			}

			if (DealTotalChanged)
			{
				// The (long) cast drops any fraction on the plain-amount path, so 12.75 is stored
				// as 12, while totalString keeps the formatted text.
				ChangedFields["total"] = (long)DealTotalNumber;
				ChangedFields["totalString"] = DealTotalAmount;
				IsChanged = true;
			}

			// Template saves stop here and skip the record write, the attachments and the subject
			// history.
			if (IsTemplate)
			{
				SaveTemplate(App.DB.Deals.ToTemplate(ChangedFields));
			}
			else
			{
				// A copied new record is saved even when IsChanged is false, as long as it carries
				// copied fields.
				if (IsChanged ||
					(IsRecordNew && ChangedFields.Count > 0 && IsCopiedRecord) // newly copied record
					)
				{
					// The default owner applies only to a new record in multi-user mode when no
					// owner was chosen.
					if (RecordID == 0 && Prefs.App.MultiUserEnabled && Prefs.App.MultiUserDefaultOwnerToUser && !(ChangedFields.ContainsKey(PARAMETER_USER_ID)))
					{
						ChangedFields[PARAMETER_USER_ID] = App.CurrentUserID;
					}

					ChangedFields["modifiedHH"] = Database.BaseTable.ToDateTime(System.DateTime.UtcNow);
					if (GetFieldLong("createDate", 0) == 0 || IsCopiedRecord)
					{
						// Both timestamps take the same value, so a new or copied record starts
						// with createDate equal to modifiedHH.
						ChangedFields["createDate"] = ChangedFields["modifiedHH"];
					}

					// Captured before AddRecord assigns RecordID; checked afterwards, every save
					// would look like an update.
					bool bNewRecord = RecordID == 0;

					LogChangedFields();

					if (RecordID == 0)
					{
						RecordID = App.DB.Deals.AddRecord(ChangedFields);
					}
					else
					{
						App.DB.Deals.UpdateRecord(RecordID, ChangedFields);
					}

					if (bNewRecord)
					{
						OnRecordAdded(Database.BaseTable.RecordType.Deal, RecordID);
					}
					else
					{
						OnRecordChanged(Database.BaseTable.RecordType.Deal, RecordID);
					}
				}
				else
				{
					Log.d(TAG, "SaveRecord() Record not changed, not saving");

					LogChangedFields();
				}

				// Runs whether or not the fields changed, and the record is touched only when
				// SaveAttachmentItems returns true.
				if (SaveAttachmentItems(PageRecordType, RecordID, AttachmentList.ToList()))
				{
					// Just touch record to update last modified date
					App.DB.Deals.TouchRecord(this.RecordID);
				}

				// Save recent subjects list
				string mruItemsDelimited = Prefs.Deals.MRUSubject;
				// The preference is rewritten only when the subject was edited and
				// UpdateAutoCompleteMRU reports a change through the ref string.
				if (Prefs.General.UseAutocomplete && ChangedFields != null && ChangedFields.ContainsKey(PARAMETER_SUBJECT) && UpdateAutoCompleteMRU(GetFieldString(PARAMETER_SUBJECT, null), ref mruItemsDelimited))
				{
					Prefs.Deals.MRUSubject = mruItemsDelimited;
				}
			}
		}

		/// <summary>
		/// Returns the deal's subject, or "" when there is no row or the subject is null or DBNull.
		/// </summary>
		override protected string GetRecordDisplayString(long lID)
		{
			string returnValue = "";
			using (var table = App.DB.Deals.GetRecord(lID))
			{
				if (table != null)
				{
					var row = table.Rows.Count > 0 ? table.Rows[0] : null;
					if (row != null)
					{
						returnValue = row[PARAMETER_SUBJECT] as string ?? "";
					}
					row = null;
				}
			}
			return returnValue;
		}

		override protected void DeleteRecord()
		{
			// An unsaved record (id 0) has no row to delete, but OnRecordDeleted is still raised
			// for it.
			if (RecordID != 0)
			{
				App.DB.Deals.DeleteRecord(RecordID);
			}
			OnRecordDeleted(Database.BaseTable.RecordType.Deal, RecordID);
		}

		#region LoadDefaults Override

		override protected void OnLoaded()
		{
			base.OnLoaded();

			// Shows or hides the More section according to the deal preference.
			MoreMode = Prefs.Deals.ShowMoreByDefault ? Controls.SaveCancelMoreBaseControl.MoreModeOption.Shown : Controls.SaveCancelMoreBaseControl.MoreModeOption.Hidden;
		}

		override protected bool InitializeDefaultValuesForDataRow(System.Data.DataRow row)
		{
			base.InitializeDefaultValuesForDataRow(row);

			// Applies the deals table's stored default values after the base defaults.
			return InitializeDefaultValuesFromDB(row, App.DB.Deals.DefaultValues);
		}

		override protected void InitializeDefaultValues()
		{
			base.InitializeDefaultValues();

			string defaultCategories = null;
			// A categories parameter takes precedence over the preference, and a preference of
			// null, "" or "-" sets no default.
			if (Parameters != null && Parameters.Contains(PARAMETER_CATEGORIES))
			{
				defaultCategories = Parameters.GetString(PARAMETER_CATEGORIES, null);
			}
			else if (Prefs.Deals.DefaultCategory != null && Prefs.Deals.DefaultCategory != "" && Prefs.Deals.DefaultCategory != "-")
			{
				defaultCategories = Database.BaseTable.NormalizeList(Prefs.Deals.DefaultCategory);
			}

			if (!string.IsNullOrWhiteSpace(defaultCategories))
			{
				SetFieldString(Database.Deals.Fields.MULTICATEGORY, defaultCategories);
				// The single category field takes the first entry of the normalized list.
				SetFieldString(Database.Deals.Fields.CATEGORY, Database.BaseTable.FirstInList(defaultCategories));
			}
		}

		override protected void InitializeImportedFields()
		{
			base.InitializeImportedFields();

			if (Parameters != null)
			{
				if (Parameters.Contains(PARAMETER_SUBJECT))
				{
					SetField(PARAMETER_SUBJECT, Parameters.GetString(PARAMETER_SUBJECT));
				}
				if (Parameters.Contains(PARAMETER_NOTE))
				{
					SetField(PARAMETER_NOTE, Parameters.GetString(PARAMETER_NOTE));
				}
				if (Parameters.Contains(PARAMETER_DATE))
				{
					// A date parameter goes into openDate.
					SetField("openDate", Parameters.GetLong(PARAMETER_DATE));
				}
			}
		}
		#endregion

		override protected string GetDeleteConfirmationMessage(long lID)
		{
			return App.GetString("DeleteConfirmationDeal", GetRecordDisplayString(lID));
		}

		/// <summary>
		/// Validate the probability value of this deal.
		/// </summary>
		protected void TextBoxProbability_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			VerifyNumber_TextChanged(sender, e, 0, 100);
		}

		protected void TextBoxCommission_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			VerifyNumber_TextChanged(sender, e, 0.0m, 100.0m);
		}

		/// <summary>
		/// A value of -1 means nothing has been captured yet; ComboBoxStatus_SelectionChanged fills
		/// these on the first status choice made by the user.
		/// </summary>
		private long ProbabilityPrevious = -1;
		private long ActualCloseDatePrevious = -1;

		protected void ComboBoxStatus_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			Options.BaseOption<long> selectedItem = null;
			var now = System.DateTime.Now;
			// Today's local calendar date at 12:00, marked as UTC.
			var nowAsUtcMidday = new System.DateTime(now.Year, now.Month, now.Day, 12, 0, 0, 0, System.DateTimeKind.Utc);

			// Get the selected item
			if (e.AddedItems != null && e.AddedItems.Count > 0)
			{
				selectedItem = e.AddedItems[0] as Options.BaseOption<long>;
			}

			// The selection the record's own status makes while the record loads is not a choice:
			// it must not reset the probability or the close date.
			if (selectedItem == null || !IsRecordLoaded)
			{
				return;
			}

			// Probability is captured again when it was 100, so a closed-sold value is never
			// restored. Example: probability 60, choose Closed_Sold and it becomes 100; choose an
			// open status and 60 comes back.
			if (ProbabilityPrevious == -1 || ProbabilityPrevious == 100)
			{
				ProbabilityPrevious = GetFieldLong(Database.Deals.Fields.PROBABILITY, 0);
			}

			// The close date is captured only once, so later closings do not overwrite the value
			// an open status restores.
			if (ActualCloseDatePrevious == -1)
			{
				ActualCloseDatePrevious = GetFieldLong(Database.Deals.Fields.ACTUAL_CLOSE_DATE, 0);
			}

			// Set the Probability field to either 100% (Closed - Sold) or 0% (Closed - Lost), or, for open statuses, restore Probability to what it 
			//   was the last time the user had manually entered it.
			switch (selectedItem.Value)
			{
			case (long)Options.DealStatusOption.Type.Open_NegotiationStage:
			case (long)Options.DealStatusOption.Type.Open_RFI:
				if (ProbabilityPrevious != -1 && ProbabilityPrevious != 100)
				{
					SetField(Database.Deals.Fields.PROBABILITY, ProbabilityPrevious);
				}

				if (ActualCloseDatePrevious != -1)
				{
					SetField(Database.Deals.Fields.ACTUAL_CLOSE_DATE, ActualCloseDatePrevious);
				}
				break;
			case (long)Options.DealStatusOption.Type.Closed_Sold:
				SetField(Database.Deals.Fields.PROBABILITY, 100);
				SetField(Database.Deals.Fields.ACTUAL_CLOSE_DATE, Database.BaseTable.ToDateTime(nowAsUtcMidday));
				break;
			case (long)Options.DealStatusOption.Type.Closed_Lost:
				SetField(Database.Deals.Fields.PROBABILITY, 0);
				SetField(Database.Deals.Fields.ACTUAL_CLOSE_DATE, Database.BaseTable.ToDateTime(nowAsUtcMidday));
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Choosing the manager entry opens the stage list, rebuilds the options and the converter,
		/// then selects the option whose value matches the returned id, if one is found.
		/// </summary>
		protected void ComboBoxStage_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (IsOptionManagerOption(sender, e))
			{
				var newSelectedId = ShowOptionManagerDialog(DealStageListPage.NAVIGATE_URI, sender, e);

				_StageOptions = null;
				OnPropertyChanged(nameof(StageOptions)); // Must occur before UpdateDealStageStatusConverter below!

				UpdateDealStageStatusConverter(nameof(Converters.DealStageStatusConverter));

				Options.DealStageStatusOption selectedOption = null;
				if (newSelectedId >= 0)
				{
					foreach (var stageOption in StageOptions)
					{
						if (stageOption.Value == newSelectedId)
						{
							selectedOption = stageOption;
							break;
						}
					}
				}

				if (selectedOption != null)
				{
					((System.Windows.Controls.ComboBox)sender).SelectedValue = selectedOption;
				}
			}
		}

		/// <summary>
		/// Same pattern for currencies, but the selection is set to the id itself rather than to an
		/// option object.
		/// </summary>
		protected void ComboBoxCurrency_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (IsOptionManagerOption(sender, e))
			{
				var newSelectedId = ShowOptionManagerDialog(ExpensePages.ExpenseCurrencyListPage.NAVIGATE_URI, sender, e);

				_CurrencyOptions = null;
				OnPropertyChanged(nameof(CurrencyOptions));

				if (newSelectedId >= 0)
				{
					((System.Windows.Controls.ComboBox)sender).SelectedValue = newSelectedId;
				}
			}
		}

		public string DealTotalAmount
		{
			get
			{
				// Reads the currency's decimal places from column 2 of its row (0 when there is no
				// row) and passes the integer minor-unit value with them to the formatter; a
				// negative id formats the plain decimal instead.
				long currencySymbolId = GetFieldLong(Database.Deals.Fields.CURRENCY, 0);
				long currencyDecimalPlaces = 0;
				if (currencySymbolId >= 0)
				{
					using (var cdTable = App.DB.ExpenseCurrency.GetRecord(currencySymbolId))
					{
						var cdRow = cdTable.Rows.Count > 0 ? cdTable.Rows[0] : null;
						if (cdRow != null)
						{
							currencyDecimalPlaces = (long)cdRow[2];
						}
					}
					return Database.Expenses.GetFormattedCurrency(null, currencyDecimalPlaces, (long)DealTotalNumber);
				}

				return Database.Expenses.GetFormattedCurrency(DealTotalNumber);
			}
			set
			{
				// Null, empty or exactly "0" resets the total to zero; any other text is parsed.
				if (value != null && value.Length > 0 && !value.Equals("0"))
				{
					long currencySymbolId = GetFieldLong(Database.Deals.Fields.CURRENCY, 0);
					long currencyDecimalPlaces = 0;
					if (currencySymbolId >= 0)
					{
						using (var cdTable = App.DB.ExpenseCurrency.GetRecord(currencySymbolId))
						{
							var cdRow = cdTable.Rows.Count > 0 ? cdTable.Rows[0] : null;
							if (cdRow != null)
							{
								currencyDecimalPlaces = (long)cdRow[2];
							}
						}
					}

					string stringToParse = value;
					bool parseSucceeded = true;

					double valueInDouble = 0;
					long valueInLongTimes10 = 0;

					// The value is tried as given, when each group separator stands before three
					// digits, then with commas turned into periods, then with periods turned into
					// commas, these two without group separators. This accepts either decimal
					// separator whatever the culture, and "12,50" is not read as 1250.
					bool bGroupsValid = !System.Text.RegularExpressions.Regex.IsMatch(stringToParse, System.Text.RegularExpressions.Regex.Escape(System.Globalization.NumberFormatInfo.CurrentInfo.NumberGroupSeparator) + @"(?!\d{3}(\D|$))");
					if (!bGroupsValid || !double.TryParse(stringToParse, out valueInDouble))
					{
						// Try replacing comma with period and try parse again...
						if (!double.TryParse(stringToParse.Replace(",", "."), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out valueInDouble))
						{
							// Try replacing period with comma and try parse again...
							if (!double.TryParse(stringToParse.Replace(".", ","), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out valueInDouble))
							{
								Log.d(TAG, "Failed to parse Deal Total: " + stringToParse);
								parseSucceeded = false;
							}
						}
					}

					// Currency path: the parsed double is scaled by 10 to the power of the decimal
					// places.
					if (parseSucceeded && currencySymbolId >= 0)
					{
						// Scales to minor units, then rounds to the nearest whole unit. Example:
						// "123.45" with 2 places gives 12345.
						valueInDouble *= System.Math.Pow(10, currencyDecimalPlaces);
						valueInLongTimes10 = (long)System.Math.Round(valueInDouble, System.MidpointRounding.AwayFromZero);
						DealTotalNumber = valueInLongTimes10;
					}
					else if (parseSucceeded)
					{
						// Plain-amount path: the original text is parsed again as a decimal, so
						// the value does not pass through a double. If every decimal parse fails,
						// the total stays as it was.
						decimal valueInDecimal = 0;
						if ((bGroupsValid && decimal.TryParse(value, out valueInDecimal)) ||
							decimal.TryParse(value.Replace(",", "."), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out valueInDecimal) ||
							decimal.TryParse(value.Replace(".", ","), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out valueInDecimal))
						{
							DealTotalNumber = valueInDecimal;
						}
					}
				}
				else
				{
					DealTotalNumber = 0;
				}
			}
		}

		public string PriceTotalAmount
		{
			// A blank price shows as formatted zero, a parseable price is reformatted, and any
			// other text is returned as stored. The setter stores the raw text.
			get
			{
				string priceString = GetFieldString("priceString", null);
				decimal priceValue = 0;
				if (string.IsNullOrWhiteSpace(priceString))
				{
					priceString = Database.Expenses.GetFormattedCurrency(priceValue);
				}
				else if (decimal.TryParse(priceString, out priceValue))
				{
					priceString = Database.Expenses.GetFormattedCurrency(priceValue);
				}

				return priceString;
			}
			set
			{
				SetFieldString("priceString", value);
			}
		}

		#endregion

		#region Contact Handling

		/// <summary>
		/// Fills the contact, category, location and private fields from a single contact, with its
		/// id wrapped as a one-item list.
		/// </summary>
		override protected void AddDefaultContact(long lContactID, string sContactName, string sMultiCategory, string sLocation, string sLocationName, string sLocationCompany, string sLocationStreet, string sLocationCity, string sLocationState, string sLocationZip, string sLocationCountry, long lLocationMapType, string sLocationMapFile, string sLocationMapFileOther, double dLocationLatitude, double dLocationLongitude, bool bPrivate)
		{
			base.AddDefaultContact(lContactID, sContactName, sMultiCategory, sLocation, sLocationName, sLocationCompany, sLocationStreet, sLocationCity, sLocationState, sLocationZip, sLocationCountry, lLocationMapType, sLocationMapFile, sLocationMapFileOther, dLocationLatitude, dLocationLongitude, bPrivate);

			SetField(Database.Deals.Fields.MULTICONTACTIDS, Database.BaseTable.NormalizeList(lContactID.ToString()));
			SetField(Database.Deals.Fields.MULTICONTACTNAMES, Database.BaseTable.NormalizeList(sContactName));
			SetField(Database.Deals.Fields.MULTICATEGORY, Database.BaseTable.NormalizeList(sMultiCategory));
			SetField(Database.Deals.Fields.CATEGORY, Database.BaseTable.FirstInList(sMultiCategory));

			SetField(Database.Deals.Fields.LOCATION, sLocation);

			SetField(Database.Deals.Fields.LOCATION_NAME, sLocationName);
			SetField(Database.Deals.Fields.LOCATION_COMPANY, sLocationCompany);
			SetField(Database.Deals.Fields.LOCATION_STREET, sLocationStreet);
			SetField(Database.Deals.Fields.LOCATION_CITY, sLocationCity);
			SetField(Database.Deals.Fields.LOCATION_STATE, sLocationState);
			SetField(Database.Deals.Fields.LOCATION_ZIP, sLocationZip);
			SetField(Database.Deals.Fields.LOCATION_COUNTRY, sLocationCountry);
			SetField(Database.Deals.Fields.LOCATION_MAPTYPE, lLocationMapType);
			SetField(Database.Deals.Fields.LOCATION_MAPFILE, sLocationMapFile);
			SetField(Database.Deals.Fields.LOCATION_MAPFILE_OTHER, sLocationMapFileOther);
			SetField(Database.Deals.Fields.LOCATION_LATITUDE, dLocationLatitude);
			SetField(Database.Deals.Fields.LOCATION_LONGITUDE, dLocationLongitude);

			SetField(Database.Deals.Fields.PRIVATE, (long)(bPrivate ? 1 : 0));
		}

		/// <summary>
		/// Same as AddDefaultContact, but the contact ids and names arrive as lists.
		/// </summary>
		override protected void AddDefaultContacts(string sMultiContactIds, string sMultiContactNames, string sMultiCategory, string sLocation, string sLocationName, string sLocationCompany, string sLocationStreet, string sLocationCity, string sLocationState, string sLocationZip, string sLocationCountry, long lLocationMapType, string sLocationMapFile, string sLocationMapFileOther, double dLocationLatitude, double dLocationLongitude, bool bPrivate)
		{
			base.AddDefaultContacts(sMultiContactIds, sMultiContactNames, sMultiCategory, sLocation, sLocationName, sLocationCompany, sLocationStreet, sLocationCity, sLocationState, sLocationZip, sLocationCountry, lLocationMapType, sLocationMapFile, sLocationMapFileOther, dLocationLatitude, dLocationLongitude, bPrivate);

			SetField(Database.Deals.Fields.MULTICONTACTIDS, Database.BaseTable.NormalizeList(sMultiContactIds));
			SetField(Database.Deals.Fields.MULTICONTACTNAMES, Database.BaseTable.NormalizeList(sMultiContactNames));
			SetField(Database.Deals.Fields.MULTICATEGORY, Database.BaseTable.NormalizeList(sMultiCategory));
			SetField(Database.Deals.Fields.CATEGORY, Database.BaseTable.FirstInList(sMultiCategory));

			SetField(Database.Deals.Fields.LOCATION, sLocation);

			SetField(Database.Deals.Fields.LOCATION_NAME, sLocationName);
			SetField(Database.Deals.Fields.LOCATION_COMPANY, sLocationCompany);
			SetField(Database.Deals.Fields.LOCATION_STREET, sLocationStreet);
			SetField(Database.Deals.Fields.LOCATION_CITY, sLocationCity);
			SetField(Database.Deals.Fields.LOCATION_STATE, sLocationState);
			SetField(Database.Deals.Fields.LOCATION_ZIP, sLocationZip);
			SetField(Database.Deals.Fields.LOCATION_COUNTRY, sLocationCountry);
			SetField(Database.Deals.Fields.LOCATION_MAPTYPE, lLocationMapType);
			SetField(Database.Deals.Fields.LOCATION_MAPFILE, sLocationMapFile);
			SetField(Database.Deals.Fields.LOCATION_MAPFILE_OTHER, sLocationMapFileOther);
			SetField(Database.Deals.Fields.LOCATION_LATITUDE, dLocationLatitude);
			SetField(Database.Deals.Fields.LOCATION_LONGITUDE, dLocationLongitude);

			SetField(Database.Deals.Fields.PRIVATE, (long)(bPrivate ? 1 : 0));
		}

		#endregion

		#region Static Navigation Methods

		public static void Show(System.Windows.Window parent, long lDealID, PageParameters parametersDefault = null)
		{
			var defaultSize = DefaultSize;
			// A positive width and height give Manual, a positive width alone gives Height, a
			// positive height alone gives Width, and otherwise WidthAndHeight. Example: the 2019
			// size of 600 by 0 gives SizeToContent.Height.
			System.Windows.SizeToContent sizeToContent = (defaultSize.Width > 0 && defaultSize.Height > 0) ? System.Windows.SizeToContent.Manual : (defaultSize.Width > 0) ? System.Windows.SizeToContent.Height : (defaultSize.Height > 0) ? System.Windows.SizeToContent.Width : System.Windows.SizeToContent.WidthAndHeight;

			// Copies the caller's parameters and sets the deal id.
			PageParameters parameters = new PageParameters(parametersDefault);
			parameters[PARAMETER_ID] = lDealID;

			var dlg = new Dialogs.DialogWindow(NAVIGATE_URI, App.GetString("DejaDeals"), parameters, sizeToContent, defaultSize);
			if (parent != null)
			{
				dlg.Owner = parent;
			}
			dlg.CenterWindowIfNearEdge = true;
			dlg.ShowDialog();
		}

		#endregion

		#region LinkContactEditControl Events

		protected void LinkContactEditControl_LinkClicked(object source, Controls.LinkContactEditControl.LinkClickedArgs e)
		{
			ContactPages.ContactViewPage.ShowAsDialog(ParentWindow, e.ID);
		}

		protected void LinkContactEditControl_ContactAdded(object source, Controls.LinkContactEditControl.ContactAddedArgs e)
		{
			// A private contact makes the deal private when AutoPrivate is On, or when it is
			// Prompt and the user agrees; any other mode leaves the deal unchanged.
			if (e.Private)
			{
				bool doPrivate = (Prefs.Privacy.AutoPrivate == QuaviRex.Prefs.PrivacyPrefs.AutoPrivateMode.On);

				if (Prefs.Privacy.AutoPrivate == QuaviRex.Prefs.PrivacyPrefs.AutoPrivateMode.Prompt)
				{
					doPrivate = ShowAutoPrivatePrompt();
				}

				if (doPrivate)
				{
					SetField("private", 1L);
				}
			}
		}

		#endregion

		protected void ButtonDateAndTime_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// In this class NoteFieldControl is null; variants supply the text box.
			AddDateTimeStamp(Database.Deals.Fields.NOTE, NoteFieldControl);
		}

		override protected bool IsCopyField(string sField)
		{
			bool bCopy = base.IsCopyField(sField);

			// Identity and timestamp columns are never copied, whatever their case, and SaveRecord
			// sets createDate afresh for copies.
			if ("createDate".Equals(sField, System.StringComparison.InvariantCultureIgnoreCase) ||
				"modifiedHH".Equals(sField, System.StringComparison.InvariantCultureIgnoreCase) ||
				"modifiedPC".Equals(sField, System.StringComparison.InvariantCultureIgnoreCase) ||
				"autoid".Equals(sField, System.StringComparison.InvariantCultureIgnoreCase) ||
				"externalId".Equals(sField, System.StringComparison.InvariantCultureIgnoreCase) ||
				"wirelessID".Equals(sField, System.StringComparison.InvariantCultureIgnoreCase)
				)
			{
				bCopy = false;
			}

			return bCopy;
		}

		/// <summary>
		/// Same refresh as the stage manager entry, without reselecting a stage.
		/// </summary>
		protected void ButtonStageSettings_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			ShowOptionManagerDialog(DealStageListPage.NAVIGATE_URI, sender, null);

			_StageOptions = null;
			OnPropertyChanged(nameof(StageOptions)); // Must occur before UpdateDealStageStatusConverter below!

			UpdateDealStageStatusConverter(nameof(Converters.DealStageStatusConverter));
		}

		/// <summary>
		/// Start or join a Messenger Chat Session with the other user associated with the deal.
		/// </summary>
		protected void ButtonChat_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			StartChat(GetFieldLong(PARAMETER_USER_ID, 0), GetFieldString(PARAMETER_MULTIUSER_ID, null));
		}

		override protected void OnFieldChanged(object sender, System.Data.DataColumnChangeEventArgs e)
		{
			base.OnFieldChanged(sender, e);

			// Column names are compared case-sensitively.
			if (e.Column.ColumnName.Equals("gross") ||
				e.Column.ColumnName.Equals("commission") ||
				e.Column.ColumnName.Equals("overage")
				)
			{
				CalculateTotalFromGross();
			}
		}

		/// <summary>
		/// Calculate the DealTotalAmount based on Gross, Commission %, and Overage.
		/// </summary>
		protected void CalculateTotalFromGross()
		{
			// decimal.Parse throws on a non-numeric commission; the exception is logged and the
			// total is left as it was.
			try
			{
				string grossString = GetFieldString("gross", null);
				string commissionString = GetFieldString("commission", null);
				string overageString = GetFieldString("overage", null);

				if (string.IsNullOrWhiteSpace(grossString))
				{
					grossString = "0";
				}

				if (string.IsNullOrWhiteSpace(commissionString))
				{
					commissionString = "0";
				}

				if (string.IsNullOrWhiteSpace(overageString))
				{
					overageString = "0";
				}

				decimal grossNumber = Database.Expenses.CurrencyToDecimal(grossString);
				decimal commissionNumber = decimal.Parse(commissionString);
				decimal overageNumber = Database.Expenses.CurrencyToDecimal(overageString);

				if (commissionNumber < 0.0m)
				{
					commissionNumber = 0.0m;
				}

				if (commissionNumber > 100.0m)
				{
					commissionNumber = 100.0m;
				}

				// Convert commissionNumber from percentage to fractional
				commissionNumber /= 100;

				// Example: gross 1000, commission 5 (0.05 after division), overage 20 gives 1000 ×
				// 0.05 + 20 = 70; a commission of 150 is clamped to 100 first.
				decimal totalNumber = (grossNumber * commissionNumber) + overageNumber;

				// Assigned through the setter so the text is scaled to the currency's minor units
				// and the total is marked as changed.
				this.DealTotalAmount = Database.Expenses.GetFormattedCurrency(totalNumber);
			}
			catch (System.Exception ex)
			{
				Log.e(TAG, "CalculateTotalFromGross()", ex);
			}
		}
	}
}
