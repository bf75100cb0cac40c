/*
 * Lists expense currencies from the ExpenseCurrency table. The user adds, renames, changes digits
 * or deletes them through a two-field text dialog rather than a separate edit page. Add and edit
 * both go through AddOrEditRecord. It reads any existing row, shows the dialog and writes the name
 * and digit count. It then sets SelectIDOnRefresh and reloads the list so the affected row is
 * selected. Deletes remove rows from the table, reload the list and report each removed ID with an
 * unknown record type.
 */
using QuaviRex.Controls;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static QuaviRex.Pages.BasePage;

namespace QuaviRex.Pages.ExpensePages
{
	/// <summary>
	/// Interaction logic for ExpenseCurrencyListPage.xaml
	/// </summary>
	public partial class ExpenseCurrencyListPage : BaseListPage
	{
		private const string TAG = "ExpenseCurrencyListPage";

		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/ExpensePages/ExpenseCurrencyListPage.xaml", UriKind.Relative);

		protected override Uri SelfUri => NAVIGATE_URI;
		protected override Uri ViewPageUri => null;
		protected override Uri EditPageUri => null;
		protected override Uri MiniListPageUri => null;
		protected override Uri NavigationUriDataGridPage => null;
		protected override ExpandShrinkControl ExpandShrinkControl => null;
		protected override Grid GridNoRecordsControl => null;
		protected override string PageDisplayName => App.GetString("DejaExpense");
		protected override TopBarControl TopBarControl => TopBarOptionControl;
		protected override System.Windows.Controls.ListView ListControl => ListViewRecords;
		protected override string IDField => "_id";
		protected override string UserField => null;
		protected override string MultiUserField => null;
		protected override string CategoryField => null;
		protected override string MultiCategoryField => null;
		protected override System.Windows.Controls.Frame ViewFrameControl => null;
		protected override System.Windows.Controls.Frame ViewFrameControlList => null;
		protected override System.Windows.Controls.GridSplitter GridSplitterControl => null;
		protected override SearchListControl SearchControl => SearchListControl;
		protected override CategoryFilterButton CategoryFilterButton => null;
		protected override Button ButtonPrivateViewControl => null;
		protected override Grid GridPrivateViewControl => null;
		protected override GridSplitter GridSplitterRightSideControl => null;

		public ExpenseCurrencyListPage() : base()
		{
			InitializeComponent();

			MinIDForEdit = 0; // Let them edit currencies which they add
		}

		/// <summary>
		/// Fetches every currency row with no selection, ordered by name length and then by name.
		/// For example, "$" (length 1) comes before "EUR" (length 3), and "EUR" comes before "USD"
		/// because they are the same length.
		/// </summary>
		protected override DataTable LoadRecords(bool bAllFields = false)
		{
			return App.DB.ExpenseCurrency.GetRecords(null, null, "length(name), name");
		}

		/// <summary>
		/// Returns the second column of the record, the value the edit dialog shows as the symbol,
		/// or an empty string when no row comes back; the single-delete confirmation message uses
		/// it to name the record.
		/// </summary>
		protected override string GetRecordDisplayString(long lID)
		{
			string sName = "";

			using (DataTable dataTable = App.DB.ExpenseCurrency.GetRecord(lID))
			{
				if (dataTable != null)
				{
					DataRow dataRow = (dataTable.Rows.Count > 0) ? dataTable.Rows[0] : null;
					if (dataRow != null)
						sName = (string)dataRow[1];
					dataRow = null;
				}
			}

			return sName;
		}

		/// <summary>
		/// Runs the base handling first, then deletes the row and reloads the list, and only after
		/// that reports the deletion with RecordType.Unknown as its type.
		/// </summary>
		protected override void OnDeleteRecord(long lID)
		{
			base.OnDeleteRecord(lID);

			Log.d(TAG, "OnDeleteRecord(" + lID.ToString() + ")");

			App.DB.ExpenseCurrency.DeleteRecord(lID);

			RefreshList();

			OnRecordDeleted(Database.BaseTable.RecordType.Unknown, lID);
		}

		/// <summary>
		/// Deletes every ID inside one transaction so the rows are committed together, and reloads
		/// the list once after the commit rather than once per row.
		/// </summary>
		protected override void OnDeleteRecords(List<long> listIds)
		{
			base.OnDeleteRecords(listIds);

			Log.d(TAG, "OnDeleteRecords(" + listIds.Count.ToString() + " records)");

			App.DB.BeginTransaction();
			foreach (long id in listIds)
			{
				App.DB.ExpenseCurrency.DeleteRecord(id);
				OnRecordDeleted(Database.BaseTable.RecordType.Unknown, id);
			}
			App.DB.CommitTransaction();

			RefreshList();
		}

		private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Base_ListViewItem_MouseDoubleClick(sender, e);
		}

		private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Base_ListViewItem_PreviewMouseLeftButtonDown(sender, e);
		}

		protected override void UpdateSearchingFieldText()
		{
			base.UpdateSearchingFieldText();
			SearchingFieldText = App.GetString("SearchingField", App.GetString("SearchSubjectNotes"));
		}

		protected override string GetDeleteConfirmationMessage(long lID)
		{
			return App.GetString("DeleteConfirmationExpensePayment", GetRecordDisplayString(lID));
		}

		protected override string GetDeleteConfirmationMultipleMessage(List<long> listIDs)
		{
			return App.GetString("DeleteConfirmationExpensePaymentMultiple", listIDs.Count.ToString());
		}

		protected override Size GetEditDefaultSize()
		{
			return new Size(400, 0); // 0, so we keep the same height
		}

		/// <summary>
		/// lID2 and parametersExtra play no part in the edit itself; the record is changed in the
		/// dialog opened by AddOrEditRecord.
		/// </summary>
		protected override void OnEditRecord(long lID, long lID2, PageParameters parametersExtra = null)
		{
			base.OnEditRecord(lID, lID2);

			AddOrEditRecord(lID);
		}

		protected override void OnAddRecord()
		{
			base.OnAddRecord();
			AddOrEditRecord();
		}

		/// <summary>
		/// An lID below zero means a new record. Otherwise the stored name and digit count prefill
		/// the dialog, and if no row is found the dialog starts with a null name and 0 digits.
		/// </summary>
		protected void AddOrEditRecord(long lID = -1)
		{
			string sName = null;
			long lDigits = 0;

			if (lID >= 0)
			{
				using (DataTable dataTable = App.DB.ExpenseCurrency.GetRecord(lID))
				{
					DataRow dataRow = (dataTable.Rows.Count > 0) ? dataTable.Rows[0] : null;
					if (dataRow != null)
					{
						sName = dataRow[1] as string;
						lDigits = (long)dataRow[2];
					}
				}
			}

			// The first field is the symbol and the second the digit count; nothing is saved when
			// the dialog returns null, is cancelled or has an empty symbol.
			DialogTextInput.DialogTextInputResult result = DialogTextInput.Show(ParentWindow, App.GetString("Symbol"), sName, App.GetString("Digits"), lDigits.ToString());
			if (result != null && result.Result && !String.IsNullOrEmpty(result.Data))
			{
				Dictionary<string, object> values = new Dictionary<string, object>();

				// Digits text that is not a whole number becomes -1, and any negative value leaves
				// digits out of the saved values: "2" stores 2, while "abc" or "-3" writes no
				// digits column, so an update keeps the stored count.
				long lExpenseDigits = -1;
				if (!long.TryParse(result.Data2, out lExpenseDigits))
					lExpenseDigits = -1;

				values[PARAMETER_NAME] = result.Data;
				if (lExpenseDigits >= 0)
					values["digits"] = lExpenseDigits;

				if (lID < 0)
				{
					// Only new rows get a createDate, stamped in UTC; AddRecord returns the new ID
					// so it can be selected after the refresh.
					values["createDate"] = Database.BaseTable.ToDateTime(DateTime.UtcNow);
					lID = App.DB.ExpenseCurrency.AddRecord(values);
				}
				else
				{
					App.DB.ExpenseCurrency.UpdateRecord(lID, values);
				}

				// Set before RefreshList so the reloaded list selects the row that was just added
				// or edited.
				SelectIDOnRefresh = lID;

				RefreshList();
			}

		}
	}
}
