/*
 * Turns one database record into a plain-text block with one labelled field per line, such as a
 * contact, event, task, memo, history, expense, deal or contact note. RecordToString picks a
 * per-kind builder from the record type. Each builder loads the row, formats each field through
 * BuildLabelValue and the small converter helpers, and collects the results in a list. Fields with
 * no value come back as null or blank and are dropped when the list is joined with CRLF. No state
 * is shared between calls, so the methods can be called in any order.
 */
using QuaviRex.Converters;
using QuaviRex.Database;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace QuaviRex.Helpers
{
	public static class CopyRecord
	{
		/// <summary>
		/// Passes 0 as the second id. For events, that makes EventToString look up the event's
		/// first internal event by itself.
		/// </summary>
		public static string RecordToString(long lID, Database.BaseTable.RecordType recordType)
		{
			return CopyRecord.RecordToString(lID, 0, recordType);
		}

		/// <summary>
		/// lID2 is only used for events, where it selects the internal event (occurrence). A record
		/// type with no case here, including contact notes, leaves the result null rather than an
		/// empty string.
		/// </summary>
		public static string RecordToString(long lID, long lID2, Database.BaseTable.RecordType recordType)
		{
			string strRecordString = null;
			switch (recordType)
			{
				case Database.BaseTable.RecordType.Contact:
					strRecordString = CopyRecord.ContactToString(lID);
					break;
				case Database.BaseTable.RecordType.Event:
					strRecordString = CopyRecord.EventToString(lID, lID2);
					break;
				case Database.BaseTable.RecordType.Task:
					strRecordString = CopyRecord.TaskToString(lID);
					break;
				case Database.BaseTable.RecordType.Memo:
					strRecordString = CopyRecord.MemoToString(lID);
					break;
				case Database.BaseTable.RecordType.History:
					strRecordString = CopyRecord.HistoryToString(lID);
					break;
				case Database.BaseTable.RecordType.Expense:
					strRecordString = CopyRecord.ExpenseToString(lID);
					break;
				case Database.BaseTable.RecordType.Deal:
					strRecordString = CopyRecord.DealToString(lID);
					break;
			}

			return strRecordString;
		}

		/// <summary>
		/// Builds the contact text in a fixed order: company, name, categories, phones, emails,
		/// IMs, websites, job fields, family fields, dates, the private flag, custom fields, linked
		/// contacts, addresses, and then the note. If the contact row is missing, the result is an
		/// empty string.
		/// </summary>
		public static string ContactToString(long lID)
		{
			StringBuilder sb = new StringBuilder();

			using (DataTable tableContact = App.DB.Contacts.GetRecord(lID))
			{
				if (tableContact != null && tableContact.Rows.Count > 0)
				{
					DataRow recordContact = tableContact.Rows[0];
					List<string> listFields = new List<string>();
					List<string> listTemp = null;

					// Company and name carry no label. A blank value makes BuildLabelValue return
					// null, so that line disappears in the join below.
					listFields.Add(CopyRecord.BuildLabelValue(null, recordContact[(int)Database.Contacts.FieldIndex.CompanyName] as string));
					listFields.Add(CopyRecord.BuildLabelValue(null, recordContact[(int)Database.Contacts.FieldIndex.Name] as string));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Category"), CategoriesToString(recordContact[(int)Database.Contacts.FieldIndex.Categories] as string)));

					// Each group helper returns its own list of already formatted lines. The count
					// check keeps an empty group from adding anything.
					listTemp = GetContactPhones(recordContact);
					if (listTemp != null && listTemp.Count > 0)
						listFields.AddRange(listTemp);
					listTemp = GetContactEmails(recordContact);
					if (listTemp != null && listTemp.Count > 0)
						listFields.AddRange(listTemp);
					listTemp = GetContactIMs(recordContact);
					if (listTemp != null && listTemp.Count > 0)
						listFields.AddRange(listTemp);
					listTemp = GetContactWebsites(recordContact);
					if (listTemp != null && listTemp.Count > 0)
						listFields.AddRange(listTemp);

					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("JobTitle"), recordContact[(int)Database.Contacts.FieldIndex.Title] as string));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Department"), recordContact[(int)Database.Contacts.FieldIndex.Department] as string));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("AssistantName"), recordContact[(int)Database.Contacts.FieldIndex.AssistantName] as string));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Spouse"), recordContact[(int)Database.Contacts.FieldIndex.Spouse] as string));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Children"), recordContact[(int)Database.Contacts.FieldIndex.Children] as string));
					// Birthday and anniversary are stored as text, not as the numeric timestamps
					// used elsewhere, so they go through ContactDateToString.
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Birthday"), ContactDateToString(recordContact[(int)Database.Contacts.FieldIndex.Birthday] as string)));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Anniversary"), ContactDateToString(recordContact[(int)Database.Contacts.FieldIndex.Anniversary] as string)));
					// Only a stored value of exactly 1 adds the "Private" line. Any other value
					// gives "", which the join drops.
					listFields.Add(CopyRecord.BuildLabelValue(null, ((long)recordContact[(int)Database.Contacts.FieldIndex.Private] == 1 ? App.GetString("Private") : "")));

					listTemp = GetContactCustomFields(recordContact);
					if (listTemp != null && listTemp.Count > 0)
						listFields.AddRange(listTemp);
					// The "Contacts:" header line is added only when GetContactLinks returned at
					// least one entry. The linked entries then follow it on their own lines.
					listTemp = GetContactLinks(recordContact[(int)Database.Contacts.FieldIndex.LinkedName] as string, recordContact[(int)Database.Contacts.FieldIndex.LinkedID] as string);
					if (listTemp != null && listTemp.Count > 0)
					{
						listFields.Add(App.GetString("Contacts") + ":");
						listFields.AddRange(listTemp);
					}

					listTemp = GetContactAddresses(recordContact);
					if (listTemp != null && listTemp.Count > 0)
						listFields.AddRange(listTemp);

					// HTML notes are reduced to plain text before AddNote, so the copied text
					// carries no markup.
					string sNote = recordContact[(int)Database.Contacts.FieldIndex.Notes] as string;
					if (HtmlHelper.IsHTML(sNote))
						sNote = HtmlHelper.StripHTML(sNote);
					AddNote(sNote, listFields);

					// Joins the collected lines. Null or whitespace entries are skipped, and CRLF
					// goes only between kept lines, so the result has no leading or trailing
					// break. For the lines "Acme", null, "Category: A", the result is
					// "Acme\r\nCategory: A".
					foreach (string sLine in listFields)
					{
						if (!string.IsNullOrWhiteSpace(sLine))
						{
							if (sb.Length > 0)
								sb.Append("\r\n");
							sb.Append(sLine);
						}
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Nearly all fields come from the internal event row. The Events row supplies only the
		/// note. If the internal event row is missing, the result is empty even when the event
		/// exists.
		/// </summary>
		public static string EventToString(long lEventID, long lInternalEventID)
		{
			StringBuilder sb = new StringBuilder();
			// A non-positive internal id means no occurrence was chosen, so the event's first
			// internal event is fetched instead.
			if (lInternalEventID <= 0)
				lInternalEventID = App.DB.GetFirstInternalEventID(lEventID, true);

			using (DataTable tableEvents = App.DB.Events.GetRecord(lEventID))
			{
				using (DataTable tableInternalEvents = App.DB.InternalEvents.GetRecord(lInternalEventID))
				{
					if (tableInternalEvents != null && tableInternalEvents.Rows.Count > 0)
					{
						DataRow recordInternalEvent = tableInternalEvents.Rows[0];
						// The event row may be missing. In that case recordEvent stays null and
						// only the note is skipped below.
						DataRow recordEvent = (tableEvents != null && tableEvents.Rows.Count > 0 ? tableEvents.Rows[0] : null);

						List<string> listFields = new List<string>();
						List<string> listTemp = null;

						listFields.Add(CopyRecord.BuildLabelValue(null, recordInternalEvent[(int)Database.InternalEvents.FieldIndex.Title] as string));
						listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Category"), CategoriesToString(recordInternalEvent[(int)Database.InternalEvents.FieldIndex.Categories] as string)));
						// Start and end use the all-day flag, so all-day events show a date only,
						// in the stored zone. Timed events are shown in local date and time.
						listFields.Add(CopyRecord.BuildLabelValue(App.GetString("StartDate"), EventDateToString((long)recordInternalEvent[(int)Database.InternalEvents.FieldIndex.StartDate], ((long)recordInternalEvent[(int)Database.InternalEvents.FieldIndex.AllDayEvent] == 1))));
						listFields.Add(CopyRecord.BuildLabelValue(App.GetString("EndDate"), EventDateToString((long)recordInternalEvent[(int)Database.InternalEvents.FieldIndex.EndDate], ((long)recordInternalEvent[(int)Database.InternalEvents.FieldIndex.AllDayEvent] == 1))));
						// The alarm is always formatted as a timed value. A zero alarm yields
						// null, and the line is dropped.
						listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Alarm"), EventDateToString((long)recordInternalEvent[(int)Database.InternalEvents.FieldIndex.AlarmDue], false)));
						listFields.Add(CopyRecord.BuildLabelValue(null, (((long)recordInternalEvent[(int)Database.InternalEvents.FieldIndex.Status] == 1) ? App.GetString("Complete") : "")));
						listFields.Add(CopyRecord.BuildLabelValue(null, (((long)recordInternalEvent[(int)Database.InternalEvents.FieldIndex.Private] == 1) ? App.GetString("Private") : "")));
						listTemp = GetContactLinks(recordInternalEvent[(int)Database.InternalEvents.FieldIndex.LinkedName] as string, recordInternalEvent[(int)Database.InternalEvents.FieldIndex.LinkedID] as string);
						if (listTemp != null && listTemp.Count > 0)
						{
							listFields.Add(App.GetString("Contacts") + ":");
							listFields.AddRange(listTemp);
						}

						listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Location"), recordInternalEvent[(int)Database.InternalEvents.FieldIndex.Location] as string));
						
						// Recurrence text is built from the RRule together with the occurrence's
						// start date. A value with no label goes straight in as a line of its own.
						listFields.Add(CopyRecord.BuildLabelValue(null, GetRecurring(recordInternalEvent[(int)Database.InternalEvents.FieldIndex.RRule] as string, (long)recordInternalEvent[(int)Database.InternalEvents.FieldIndex.StartDate])));

						if (recordEvent != null)
						{
							string sNote = recordEvent[(int)Database.Events.FieldIndex.Notes] as string;
							if (HtmlHelper.IsHTML(sNote))
								sNote = HtmlHelper.StripHTML(sNote);
							AddNote(sNote, listFields);
						}

						// Same join as for contacts: blank lines are dropped and CRLF goes between
						// the kept ones.
						foreach (string sLine in listFields)
						{
							if (!string.IsNullOrWhiteSpace(sLine))
							{
								if (sb.Length > 0)
									sb.Append("\r\n");
								sb.Append(sLine);
							}
						}
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Builds the task text. Start and due dates are shown as long dates without a local-time
		/// shift, while the alarm is converted to local date and time.
		/// </summary>
		public static string TaskToString(long lID)
		{
			StringBuilder sb = new StringBuilder();

			using (DataTable tableTask = App.DB.Tasks.GetRecord(lID))
			{
				if (tableTask != null && tableTask.Rows.Count > 0)
				{
					DataRow recordTask = tableTask.Rows[0];

					List<string> listFields = new List<string>();
					List<string> listTemp = null;

					listFields.Add(CopyRecord.BuildLabelValue(null, recordTask[(int)Database.Tasks.FieldIndex.Title] as string));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Category"), CategoriesToString(recordTask[(int)Database.Tasks.FieldIndex.Categories] as string)));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("StartsOn"), TaskDateToString((long)recordTask[(int)Database.Tasks.FieldIndex.StartDate])));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("DueOn"), TaskDateToString((long)recordTask[(int)Database.Tasks.FieldIndex.Due])));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Alarm"), TaskAlarmToString((long)recordTask[(int)Database.Tasks.FieldIndex.Alarm])));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Project"), recordTask[(int)Database.Tasks.FieldIndex.Project] as string));
					// Priority is formatted from both the number and the stored priority string,
					// through the converter set up in GetPriority.
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Priority"), GetPriority((long)recordTask[(int)Database.Tasks.FieldIndex.Priority], recordTask[(int)Database.Tasks.FieldIndex.PriorityString] as string)));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Status"), GetTaskStatus(recordTask[(int)Database.Tasks.FieldIndex.Status] as string)));
					// Completion has no label of its own. GetTaskCompletion returns either
					// "Complete" or an already labelled percentage.
					listFields.Add(CopyRecord.BuildLabelValue(null, GetTaskCompletion((long)recordTask[(int)Database.Tasks.FieldIndex.Complete], (long)recordTask[(int)Database.Tasks.FieldIndex.PercentComplete])));
					listFields.Add(CopyRecord.BuildLabelValue(null, (((long)recordTask[(int)Database.Tasks.FieldIndex.Private] == 1) ? App.GetString("Private") : "")));

					listTemp = GetContactLinks(recordTask[(int)Database.Tasks.FieldIndex.LinkedName] as string, recordTask[(int)Database.Tasks.FieldIndex.LinkedID] as string);
					if (listTemp != null && listTemp.Count > 0)
					{
						listFields.Add(App.GetString("Contacts") + ":");
						listFields.AddRange(listTemp);
					}

					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Location"), recordTask[(int)Database.Tasks.FieldIndex.Location] as string));

					// The task's recurrence is anchored on its due date, whereas events use their
					// start date.
					listFields.Add(CopyRecord.BuildLabelValue(null, GetRecurring(recordTask[(int)Database.Tasks.FieldIndex.RRule] as string, (long)recordTask[(int)Database.Tasks.FieldIndex.Due])));

					string sNote = recordTask[(int)Database.Tasks.FieldIndex.Notes] as string;
					if (HtmlHelper.IsHTML(sNote))
						sNote = HtmlHelper.StripHTML(sNote);
					AddNote(sNote, listFields);

					foreach (string sLine in listFields)
					{
						if (!string.IsNullOrWhiteSpace(sLine))
						{
							if (sb.Length > 0)
								sb.Append("\r\n");
							sb.Append(sLine);
						}
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Builds the memo text. The memo body is handled like the notes of the other record kinds
		/// and is placed last.
		/// </summary>
		public static string MemoToString(long lID)
		{
			StringBuilder sb = new StringBuilder();

			using (DataTable tableMemo = App.DB.Memos.GetRecord(lID))
			{
				if (tableMemo != null && tableMemo.Rows.Count > 0)
				{
					DataRow recordMemo = tableMemo.Rows[0];

					List<string> listFields = new List<string>();
					List<string> listTemp = null;

					listFields.Add(CopyRecord.BuildLabelValue(null, recordMemo[(int)Database.Memos.FieldIndex.Title] as string));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Category"), CategoriesToString(recordMemo[(int)Database.Memos.FieldIndex.Categories] as string)));

					listTemp = GetContactLinks(recordMemo[(int)Database.Memos.FieldIndex.LinkedName] as string, recordMemo[(int)Database.Memos.FieldIndex.LinkedID] as string);
					if (listTemp != null && listTemp.Count > 0)
					{
						listFields.Add(App.GetString("Contacts") + ":");
						listFields.AddRange(listTemp);
					}

					listFields.Add(CopyRecord.BuildLabelValue(null, (((long)recordMemo[(int)Database.Memos.FieldIndex.Private] == 1) ? App.GetString("Private") : "")));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Location"), recordMemo[(int)Database.Memos.FieldIndex.Location] as string));
					// The memo date is shown as local date and time. A zero date yields null,
					// which drops the line.
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Date"), MemoDateTimeToString((long)recordMemo[(int)Database.Memos.FieldIndex.Date])));

					string sNote = recordMemo[(int)Database.Memos.FieldIndex.Memo] as string;
					if (HtmlHelper.IsHTML(sNote))
						sNote = HtmlHelper.StripHTML(sNote);
					AddNote(sNote, listFields);

					foreach (string sLine in listFields)
					{
						if (!string.IsNullOrWhiteSpace(sLine))
						{
							if (sb.Length > 0)
								sb.Append("\r\n");
							sb.Append(sLine);
						}
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Builds the history text. The Notes column supplies the unlabelled first line, while the
		/// Description column is what goes into the trailing note block.
		/// </summary>
		public static string HistoryToString(long lID)
		{
			StringBuilder sb = new StringBuilder();

			using (DataTable tableHistory = App.DB.Histories.GetRecord(lID))
			{
				if (tableHistory != null && tableHistory.Rows.Count > 0)
				{
					DataRow recordHistory = tableHistory.Rows[0];

					List<string> listFields = new List<string>();
					List<string> listTemp = null;

					listFields.Add(CopyRecord.BuildLabelValue(null, recordHistory[(int)Database.Histories.FieldIndex.Notes] as string));
					// History uses a Category column, named in the singular, but it is still split
					// as a ';' list like the other categories.
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Category"), CategoriesToString(recordHistory[(int)Database.Histories.FieldIndex.Category] as string)));
					// Type and result are combined into one unlabelled line by
					// HistoryTypeToString.
					listFields.Add(CopyRecord.BuildLabelValue(null, HistoryTypeToString((long)recordHistory[(int)Database.Histories.FieldIndex.Type], (long)recordHistory[(int)Database.Histories.FieldIndex.Result])));
					// Date and duration share one line, for example "<date>, <duration>". Either
					// part may be missing.
					listFields.Add(CopyRecord.BuildLabelValue(null, HistoryDateDurationToString((long)recordHistory[(int)Database.Histories.FieldIndex.Date], (long)recordHistory[(int)Database.Histories.FieldIndex.Duration])));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Priority"), GetPriority((long)recordHistory[(int)Database.Histories.FieldIndex.Priority], recordHistory[(int)Database.Histories.FieldIndex.PriorityString] as string)));
					listFields.Add(CopyRecord.BuildLabelValue(null, ((long)recordHistory[(int)Database.Histories.FieldIndex.Private] == 1 ? App.GetString("Private") : "")));

					listTemp = GetContactLinks(recordHistory[(int)Database.Histories.FieldIndex.LinkedName] as string, recordHistory[(int)Database.Histories.FieldIndex.LinkedID] as string);
					if (listTemp != null && listTemp.Count > 0)
					{
						listFields.Add(App.GetString("Contacts") + ":");
						listFields.AddRange(listTemp);
					}

					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Location"), recordHistory[(int)Database.Histories.FieldIndex.Location] as string));

					string sNote = recordHistory[(int)Database.Histories.FieldIndex.Description] as string;
					if (HtmlHelper.IsHTML(sNote))
						sNote = HtmlHelper.StripHTML(sNote);
					AddNote(sNote, listFields);

					foreach (string sLine in listFields)
					{
						if (!string.IsNullOrWhiteSpace(sLine))
						{
							if (sb.Length > 0)
								sb.Append("\r\n");
							sb.Append(sLine);
						}
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Builds the expense text. Type, payment method and currency are looked up by id in their
		/// own tables, so each of those helpers runs a further query.
		/// </summary>
		public static string ExpenseToString(long lID)
		{
			StringBuilder sb = new StringBuilder();

			using (DataTable tableExpense = App.DB.Expenses.GetRecord(lID))
			{
				if (tableExpense != null && tableExpense.Rows.Count > 0)
				{
					DataRow recordExpense = tableExpense.Rows[0];

					List<string> listFields = new List<string>();
					List<string> listTemp = null;

					// The layoutname column supplies the unlabelled first line of the expense.
					listFields.Add(CopyRecord.BuildLabelValue(null, recordExpense[(int)Database.Expenses.FieldIndex.layoutname] as string));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Category"), CategoriesToString(recordExpense[(int)Database.Expenses.FieldIndex.Category] as string)));
					listFields.Add(CopyRecord.BuildLabelValue(null, ExpenseTypeToString((long)recordExpense[(int)Database.Expenses.FieldIndex.ExpenseType])));
					// A zero amount gives null, which drops the amount line entirely.
					listFields.Add(CopyRecord.BuildLabelValue(null, ExpenseAmountToString((long)recordExpense[(int)Database.Expenses.FieldIndex.Amount], (long)recordExpense[(int)Database.Expenses.FieldIndex.Currency])));
					listFields.Add(CopyRecord.BuildLabelValue(null, ExpensePaymentToString((long)recordExpense[(int)Database.Expenses.FieldIndex.Payment])));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Date"), ExpenseDateTimeToString((long)recordExpense[(int)Database.Expenses.FieldIndex.Date])));
					listFields.Add(CopyRecord.BuildLabelValue(null, ((long)recordExpense[(int)Database.Expenses.FieldIndex.Private] == 1 ? App.GetString("Private") : "")));

					listTemp = GetContactLinks(recordExpense[(int)Database.Expenses.FieldIndex.LinkedName] as string, recordExpense[(int)Database.Expenses.FieldIndex.LinkedID] as string);
					if (listTemp != null && listTemp.Count > 0)
					{
						listFields.Add(App.GetString("Contacts") + ":");
						listFields.AddRange(listTemp);
					}

					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Location"), recordExpense[(int)Database.Expenses.FieldIndex.Location] as string));

					string sNote = recordExpense[(int)Database.Expenses.FieldIndex.Notes] as string;
					if (HtmlHelper.IsHTML(sNote))
						sNote = HtmlHelper.StripHTML(sNote);
					AddNote(sNote, listFields);

					foreach (string sLine in listFields)
					{
						if (!string.IsNullOrWhiteSpace(sLine))
						{
							if (sb.Length > 0)
								sb.Append("\r\n");
							sb.Append(sLine);
						}
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Builds the deal text. Dates are shown as long dates without a local-time shift. Days
		/// open is derived from the open date and the actual close date; the estimated close date
		/// is not used for it.
		/// </summary>
		public static string DealToString(long lID)
		{
			StringBuilder sb = new StringBuilder();

			using (DataTable tableDeal = App.DB.Deals.GetRecord(lID))
			{
				if (tableDeal != null && tableDeal.Rows.Count > 0)
				{
					DataRow recordDeal = tableDeal.Rows[0];

					List<string> listFields = new List<string>();
					List<string> listTemp = null;

					listFields.Add(CopyRecord.BuildLabelValue(null, recordDeal[(int)Database.Deals.FieldIndex.Title] as string));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Category"), CategoriesToString(recordDeal[(int)Database.Deals.FieldIndex.Category] as string)));
					listFields.Add(CopyRecord.BuildLabelValue(null, ((long)recordDeal[(int)Database.Deals.FieldIndex.Private] == 1 ? App.GetString("Private") : "")));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("OpenDate"), DealDateToString((long)recordDeal[(int)Database.Deals.FieldIndex.OpenDate])));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("EstimatedCloseDate"), DealDateToString((long)recordDeal[(int)Database.Deals.FieldIndex.CloseDate])));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("ActualCloseDate"), DealDateToString((long)recordDeal[(int)Database.Deals.FieldIndex.ActualCloseDate])));
					// Days open needs both the open date and the actual close date. An open deal
					// with no actual close date gets no line.
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("DaysOpen"), DealDaysOpen((long)recordDeal[(int)Database.Deals.FieldIndex.OpenDate], (long)recordDeal[(int)Database.Deals.FieldIndex.ActualCloseDate])));
					// The total is formatted whenever a currency id is zero or more, so a zero
					// total still produces a "Total" line.
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Total"), DealTotal((long)recordDeal[(int)Database.Deals.FieldIndex.ExpensesTotal], (long)recordDeal[(int)Database.Deals.FieldIndex.ExpensesCurrency])));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Source"), recordDeal[(int)Database.Deals.FieldIndex.Source] as string));
					// Status and probability share the "Status" line, for example "<status> 60%".
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Status"), DealStatusProbability((long)recordDeal[(int)Database.Deals.FieldIndex.Status], (long)recordDeal[(int)Database.Deals.FieldIndex.Probability])));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Stage"), DealStage((long)recordDeal[(int)Database.Deals.FieldIndex.Stage])));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Custom1"), recordDeal[(int)Database.Deals.FieldIndex.Custom1] as string));
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Custom2"), recordDeal[(int)Database.Deals.FieldIndex.Custom2] as string));

					listTemp = GetContactLinks(recordDeal[(int)Database.Deals.FieldIndex.LinkedName] as string, recordDeal[(int)Database.Deals.FieldIndex.LinkedID] as string);
					if (listTemp != null && listTemp.Count > 0)
					{
						listFields.Add(App.GetString("Contacts") + ":");
						listFields.AddRange(listTemp);
					}

					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Location"), recordDeal[(int)Database.Deals.FieldIndex.Location] as string));

					string sNote = recordDeal[(int)Database.Deals.FieldIndex.Notes] as string;
					if (HtmlHelper.IsHTML(sNote))
						sNote = HtmlHelper.StripHTML(sNote);
					AddNote(sNote, listFields);

					foreach (string sLine in listFields)
					{
						if (!string.IsNullOrWhiteSpace(sLine))
						{
							if (sb.Length > 0)
								sb.Append("\r\n");
							sb.Append(sLine);
						}
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Builds the text for a contact note. Apart from the private flag, it reads its columns by
		/// name. RecordToString has no case for it, so it is reached only by calling it directly.
		/// </summary>
		public static string ContactNoteToString(long lID)
		{
			StringBuilder sb = new StringBuilder();

			using (DataTable tableContactNote = App.DB.ContactNotes.GetRecord(lID))
			{
				if (tableContactNote != null && tableContactNote.Rows.Count > 0)
				{
					DataRow recordContactNote = tableContactNote.Rows[0];

					List<string> listFields = new List<string>();

					listFields.Add(CopyRecord.BuildLabelValue(null, recordContactNote["subject"] as string));
					// The private line depends on a stored value of exactly 1 in the column picked
					// by FieldIndex.key.
					listFields.Add(CopyRecord.BuildLabelValue(null, ((long)recordContactNote[(int)Database.ContactNotes.FieldIndex.key] == 1 ? App.GetString("Private") : "")));
					// The date is formatted like a memo date: converted to local time, and dropped
					// when zero.
					listFields.Add(CopyRecord.BuildLabelValue(App.GetString("Date"), MemoDateTimeToString((long)recordContactNote["date"])));

					string sNote = recordContactNote["note"] as string;
					if (HtmlHelper.IsHTML(sNote))
						sNote = HtmlHelper.StripHTML(sNote);
					AddNote(sNote, listFields);

					foreach (string sLine in listFields)
					{
						if (!string.IsNullOrWhiteSpace(sLine))
						{
							if (sb.Length > 0)
								sb.Append("\r\n");
							sb.Append(sLine);
						}
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Central rule for every line: a blank value gives null, so the field vanishes from the
		/// output. A blank label gives the bare value. Otherwise the result is "label: value", for
		/// example ("Department", "Sales") gives "Department: Sales".
		/// </summary>
		private static string BuildLabelValue(string sLabel, string sValue)
		{
			if (!string.IsNullOrWhiteSpace(sValue))
			{
				if (!string.IsNullOrWhiteSpace(sLabel))
					return sLabel + ": " + sValue;
				return sValue;
			}
			return null;
		}

		/// <summary>
		/// Reads the first eight characters as a year (4 digits), month (2) and day (2). For
		/// example, "19850314" becomes 14 March 1985, built at 12:00 local time before formatting
		/// as a long date.
		/// </summary>
		private static string ContactDateToString(string sValue)
		{
			if (string.IsNullOrWhiteSpace(sValue))
				return null;

			int iYear = 0, iMonth = 0, iDay = 0;
			int.TryParse(sValue.Substring(0, 4), out iYear);
			int.TryParse(sValue.Substring(4, 2), out iMonth);
			int.TryParse(sValue.Substring(6, 2), out iDay);

			return DateTimeFormatter.LongDate(new System.DateTime(iYear, iMonth, iDay, 12, 0, 0, System.DateTimeKind.Local));
		}

		/// <summary>
		/// Walks all ten phone slots. Work, home and mobile numbers get numbered labels by how many
		/// of that kind came before. The other kinds get one fixed label each. A kind with no case
		/// here leaves the label null, so only the number is shown.
		/// </summary>
		private static List<string> GetContactPhones(DataRow record)
		{
			List<string> listWorks = new List<string>();
			List<string> listHomes = new List<string>();
			List<string> listMobiles = new List<string>();
			List<string> listOthers = new List<string>();
			int iWorkIndex = 0, iHomeIndex = 0, iMobileIndex = 0;

			for (int i = 1; i <= 10; ++i)
			{
				bool bFound = false;
				string sLabel = null;
				// The label column is read as a long and cast to the enum, so the column must hold
				// a long value.
				Database.Contacts.PhoneLabel enumPhoneLabel = (Database.Contacts.PhoneLabel)(long)record[Database.Contacts.Fields.GetPhoneLabel(i)];
				string sPhone = record[Database.Contacts.Fields.GetPhoneValue(i)] as string;
				if (!string.IsNullOrWhiteSpace(sPhone))
				{
					switch (enumPhoneLabel)
					{
						case Database.Contacts.PhoneLabel.Work:
							// Only the first three numbers of a kind get a label. A fourth work
							// number leaves sLabel null, and BuildLabelValue then yields just the
							// number.
							switch (iWorkIndex)
							{
								case 0: sLabel = App.GetString("PhoneWork"); break;
								case 1: sLabel = App.GetString("PhoneWork2"); break;
								case 2: sLabel = App.GetString("PhoneWork3"); break;
							}
							++iWorkIndex;
							listWorks.Add(BuildLabelValue(sLabel, sPhone));
							bFound = true;
							break;
						case Database.Contacts.PhoneLabel.Home:
							switch (iHomeIndex)
							{
								case 0: sLabel = App.GetString("PhoneHome"); break;
								case 1: sLabel = App.GetString("PhoneHome2"); break;
								case 2: sLabel = App.GetString("PhoneHome3"); break;
							}
							++iHomeIndex;
							listHomes.Add(BuildLabelValue(sLabel, sPhone));
							bFound = true;
							break;
						case Database.Contacts.PhoneLabel.Mobile:
							switch (iMobileIndex)
							{
								case 0: sLabel = App.GetString("PhoneMobile"); break;
								case 1: sLabel = App.GetString("PhoneMobile2"); break;
								case 2: sLabel = App.GetString("PhoneMobile3"); break;
							}
							++iMobileIndex;
							listMobiles.Add(BuildLabelValue(sLabel, sPhone));
							bFound = true;
							break;
						case Database.Contacts.PhoneLabel.FaxWork:
							sLabel = App.GetString("PhoneWorkFax");
							break;
						case Database.Contacts.PhoneLabel.Assistant:
							sLabel = App.GetString("PhoneAssistant");
							break;
						case Database.Contacts.PhoneLabel.CompanyMain:
							sLabel = App.GetString("PhoneCompany");
							break;
						case Database.Contacts.PhoneLabel.Other:
							sLabel = App.GetString("PhoneOther");
							break;
						case Database.Contacts.PhoneLabel.Radio:
							sLabel = App.GetString("PhoneRadio");
							break;
						case Database.Contacts.PhoneLabel.Pager:
							sLabel = App.GetString("PhonePager");
							break;
						case Database.Contacts.PhoneLabel.Car:
							sLabel = App.GetString("PhoneCar");
							break;
						case Database.Contacts.PhoneLabel.Main:
							sLabel = App.GetString("PhoneMain");
							break;
					}

					// bFound marks numbers already placed in their own group. Every other kind
					// goes to listOthers in slot order.
					if (!bFound)
						listOthers.Add(BuildLabelValue(sLabel, sPhone));
				}
			}

			// Inserting at index 0 in reverse order gives the final order works, homes, mobiles,
			// others. For example, slots Fax, Mobile, Work come out as Work, Mobile, Fax.
			// listOthers itself is reused as the result.
			List<string> listPhones = listOthers;
			listPhones.InsertRange(0, listMobiles);
			listPhones.InsertRange(0, listHomes);
			listPhones.InsertRange(0, listWorks);

			return listPhones;
		}

		/// <summary>
		/// Emails are added without a label, in slot order 1 to 3, and blank slots are skipped.
		/// </summary>
		private static List<string> GetContactEmails(DataRow record)
		{
			List<string> listEmails = new List<string>();

			for (int i = 1; i <= 3; ++i)
			{
				string sEmail = record[Database.Contacts.Fields.GetEmailValue(i)] as string;
				if (!string.IsNullOrWhiteSpace(sEmail))
					listEmails.Add(sEmail);
			}

			return listEmails;
		}

		/// <summary>
		/// The label depends on the slot number, not on how many entries are filled. An IM stored
		/// only in slot 2 is therefore labelled "IMChat2".
		/// </summary>
		private static List<string> GetContactIMs(DataRow record)
		{
			List<string> listIMs = new List<string>();

			for (int i = 1; i <= 3; ++i)
			{
				string sLabel = null;
				Database.Contacts.IMLabel enumLabel = (Database.Contacts.IMLabel)(long)record[Database.Contacts.Fields.GetIMLabel(i)];
				string sEmail = record[Database.Contacts.Fields.GetIMValue(i)] as string;
				if (!string.IsNullOrWhiteSpace(sEmail))
				{
					switch (i)
					{
						case 1: sLabel = App.GetString("IMChat"); break;
						case 2: sLabel = App.GetString("IMChat2"); break;
						case 3: sLabel = App.GetString("IMChat3"); break;
					}
					listIMs.Add(BuildLabelValue(sLabel, sEmail));
				}
			}

			return listIMs;
		}

		/// <summary>
		/// As with IMs, website labels follow the slot number. A website only in slot 3 is labelled
		/// "Website3".
		/// </summary>
		private static List<string> GetContactWebsites(DataRow record)
		{
			List<string> listWebsites = new List<string>();

			for (int i = 1; i <= 3; ++i)
			{
				string sLabel = null;
				string sWebsite = record[Database.Contacts.Fields.GetUrlURL(i)] as string;
				if (!string.IsNullOrWhiteSpace(sWebsite))
				{
					switch (i)
					{
						case 1: sLabel = App.GetString("Website"); break;
						case 2: sLabel = App.GetString("Website2"); break;
						case 3: sLabel = App.GetString("Website3"); break;
					}

					listWebsites.Add(BuildLabelValue(sLabel, sWebsite));
				}
			}

			return listWebsites;
		}

		/// <summary>
		/// Maps user-field numbers to their defined names from the Userfields table. Contact custom
		/// slot i takes the name defined for number i when that name is non-blank, and otherwise
		/// keeps the name stored in the contact row.
		/// </summary>
		private static List<string> GetContactCustomFields(DataRow record)
		{
			List<string> listCustomFields = new List<string>();
			Dictionary<long, string> dictionaryCustomFields = new Dictionary<long, string>();

			using (DataTable tableCustomFields = App.DB.Userfields.GetRecords())
			{
				if (tableCustomFields != null && tableCustomFields.Rows.Count > 0)
				{
					foreach (DataRow recordCustomField in tableCustomFields.Rows)
					{
						long lNumber = (long)recordCustomField[(int)Database.Userfields.FieldIndex.Number];
						string sName = recordCustomField[(int)Database.Userfields.FieldIndex.Name] as string;

						// The indexer assignment lets a later row with the same number replace an
						// earlier one, with no exception on duplicates.
						dictionaryCustomFields[lNumber] = sName;
					}
				}
			}

			for (int i = 1; i <= 20; ++i)
			{
				string sName = record[Database.Contacts.Fields.GetCustomName(i)] as string;
				string sValue = record[Database.Contacts.Fields.GetCustomValue(i)] as string;

				// Only slots with a non-blank value are shown. If both names are blank, the value
				// appears without a label.
				if (!string.IsNullOrWhiteSpace(sValue))
				{
					if (dictionaryCustomFields.ContainsKey((long)i))
					{
						string sUserfieldName = dictionaryCustomFields[i];
						if (!string.IsNullOrWhiteSpace(sUserfieldName))
							sName = sUserfieldName;
					}

					listCustomFields.Add(BuildLabelValue(sName, sValue));
				}
			}

			return listCustomFields;
		}

		/// <summary>
		/// Returns null when both strings are blank. Otherwise it splits both strings on ';' and
		/// loops up to the longer list's length. Each entry comes from the first argument's list,
		/// with null where that list runs out; the join step later drops those nulls.
		/// </summary>
		private static List<string> GetContactLinks(string sMultiContactNames, string sMultiContactIds)
		{
			if (string.IsNullOrWhiteSpace(sMultiContactNames) && string.IsNullOrWhiteSpace(sMultiContactIds))
				return null;

			List<string> listLinked = new List<string>();
			List<string> listIds = BaseTable.ToList(sMultiContactNames, ';');
			List<string> listNames = BaseTable.ToList(sMultiContactIds, ';');
			int count = 0;
			if (listIds != null)
				count = listIds.Count;
			// The count is the larger of the two list lengths. A null list from BaseTable.ToList
			// counts as zero.
			if (listNames != null && listNames.Count > count)
				count = listNames.Count;

			for (int i = 0; i < count; ++i)
			{
				string sName = (listIds != null && i < listIds.Count ? listIds[i] : null);
				string sId = (listNames != null && i < listNames.Count ? listNames[i] : null);

				listLinked.Add(sName);
			}

			return listLinked;
		}

		/// <summary>
		/// Each of the three address slots with a non-blank freeform text becomes one entry. The
		/// entry is the label, a colon and CRLF, then the address, so the address starts on its own
		/// line.
		/// </summary>
		private static List<string> GetContactAddresses(DataRow record)
		{
			List<string> listAddresses = new List<string>();
			
			for (int i = 1; i <= 3; ++i)
			{
				string sLabel = null;
				Database.Contacts.AddressLabel enumLabel = (Database.Contacts.AddressLabel)(long)record[Database.Contacts.Fields.GetAddressLabel(i)];
				string sAddress = record[Database.Contacts.Fields.GetAddressFreeform(i)] as string;
				if (!string.IsNullOrWhiteSpace(sAddress))
				{
					// Only Work, Home and Other have labels. Any other stored label leaves sLabel
					// null, and the entry then begins with the colon.
					switch (enumLabel)
					{
						case Database.Contacts.AddressLabel.Work:
							sLabel = App.GetString("AddressWork");
							break;
						case Database.Contacts.AddressLabel.Home:
							sLabel = App.GetString("AddressHome");
							break;
						case Database.Contacts.AddressLabel.Other:
							sLabel = App.GetString("AddressOther");
							break;
					}
					listAddresses.Add(sLabel + ":\r\n" + sAddress);
				}
			}

			return listAddresses;
		}

		/// <summary>
		/// Puts the localized "Note" heading and CRLF in front of the note. The whole text is
		/// passed as the value with no label, so BuildLabelValue keeps it as it is. A blank note
		/// adds nothing.
		/// </summary>
		private static void AddNote(string sNote, List<string> listFields)
		{
			if (!string.IsNullOrWhiteSpace(sNote))
			{
				sNote = App.GetString("Note") + ":\r\n" + sNote;
				listFields.Add(BuildLabelValue(null, sNote));
			}
		}

		/// <summary>
		/// Zero means no date and yields null. Otherwise the stored value is shown as a long date
		/// without a local-time conversion.
		/// </summary>
		private static string TaskDateToString(long lDate)
		{
			if (lDate == 0)
				return null;
			return DateTimeFormatter.LongDate(BaseTable.ToDateTime(lDate));
		}

		/// <summary>
		/// Unlike task dates, the alarm is converted to local time and shown with its time of day.
		/// </summary>
		private static string TaskAlarmToString(long lDate)
		{
			if (lDate == 0)
				return null;
			System.DateTime date = BaseTable.ToDateTime(lDate);
			date = date.ToLocalTime();
			return DateTimeFormatter.LongDateTime(date);
		}

		/// <summary>
		/// A fresh converter is set to the user's task priority style with UseSymbol off, then
		/// given the number and the stored string together as a multi-value input.
		/// </summary>
		private static string GetPriority(long lPriority, string sPriorityString)
		{
			PriorityConverter converter = new PriorityConverter();
			converter.PriorityStyle = App.Prefs.Tasks.PriorityStyle;
			converter.UseSymbol = false;
			return converter.Convert(new object[] { lPriority, sPriorityString }, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture) as string;
		}

		private static string GetTaskStatus(string sStatus)
		{
			TaskStatusConverter converter = new TaskStatusConverter();
			return converter.Convert(sStatus, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture) as string;
		}

		/// <summary>
		/// If both values are zero or below, there is nothing to show. Any completion of 1 or more
		/// shows "Complete" whatever the percentage. Otherwise the percentage gets its own label,
		/// for example 40 gives "PercentComplete: 40%" with the localized label.
		/// </summary>
		private static string GetTaskCompletion(long lComplete, long lPercentComplete)
		{
			if (lComplete <= 0 && lPercentComplete <= 0)
				return null;
			if (lComplete >= 1)
				return App.GetString("Complete");
			return CopyRecord.BuildLabelValue(App.GetString("PercentComplete"), lPercentComplete.ToString() + "%");
		}

		/// <summary>
		/// The converter takes the rule and the anchor date as a pair. The line it returns is used
		/// without a label.
		/// </summary>
		private static string GetRecurring(string sRRule, long lStartDate)
		{
			RRuleToDisplayConverter converter = new RRuleToDisplayConverter();
			return converter.Convert(new object[] { sRRule, lStartDate }, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture) as string;
		}

		private static string MemoDateTimeToString(long lDate)
		{
			if (lDate == 0)
				return null;
			
			System.DateTime date = BaseTable.ToDateTime(lDate);
			date = date.ToLocalTime();
			return DateTimeFormatter.LongDateTime(date);
		}

		/// <summary>
		/// Joins the non-blank ';' items with ", ", for example "A;;B" gives "A, B". If every item
		/// is blank, the result is "", which BuildLabelValue drops.
		/// </summary>
		private static string CategoriesToString(string sMultiCategories)
		{
			if (string.IsNullOrWhiteSpace(sMultiCategories))
				return null;

			string sCategories = "";
			var categories = BaseTable.ToList(sMultiCategories, ';');
			foreach (string sCategory in categories)
			{
				if (!string.IsNullOrWhiteSpace(sCategory))
				{
					if (sCategories.Length > 0)
						sCategories += ", ";
					sCategories += sCategory;
				}
			}

			return sCategories;
		}

		/// <summary>
		/// Zero yields null. All-day dates skip the local-time conversion and show a date only.
		/// Timed dates are converted to local time and show date and time.
		/// </summary>
		private static string EventDateToString(long lDate, bool bAllday)
		{
			if (lDate == 0)
				return null;

			System.DateTime date = BaseTable.ToDateTime(lDate);

			if (!bAllday)
			{
				date = date.ToLocalTime();
				return DateTimeFormatter.LongDateTime(date);
			}
			else
			{
				return DateTimeFormatter.LongDate(date);
			}
		}

		/// <summary>
		/// Type and result go to the converter as one two-value input. The converter's text is used
		/// as an unlabelled line.
		/// </summary>
		private static string HistoryTypeToString(long lHistoryType, long lHistoryResult)
		{
			HistoryTypeConverter converter = new HistoryTypeConverter();
			return converter.Convert(new object[] { lHistoryType, lHistoryResult }, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture) as string;
		}

		/// <summary>
		/// Date and duration are each optional. A non-positive date leaves MinValue, which the
		/// check below treats as "no date". For example, date 0 with duration 30 returns just the
		/// formatted duration, and both missing return "".
		/// </summary>
		private static string HistoryDateDurationToString(long lDate, long lDuration)
		{
			System.DateTime date = System.DateTime.MinValue;
			if (lDate > 0)
			{
				date = BaseTable.ToDateTime(lDate);
				date = date.ToLocalTime();
			}
			string sDateTime = "";
			if (date != System.DateTime.MinValue)
				sDateTime = DateTimeFormatter.LongDateTime(date);
			if (lDuration > 0)
			{
				if (sDateTime.Length > 0)
					sDateTime += ", ";
				// The duration is narrowed to int before formatting.
				sDateTime += DateTimeFormatter.Duration((int)lDuration, false);
			}
			return sDateTime;
		}

		/// <summary>
		/// A negative id means no type and yields null. Otherwise the type name comes from the
		/// ExpenseTypes row, or null when no row matches.
		/// </summary>
		private static string ExpenseTypeToString(long lType)
		{
			if (lType < 0)
				return null;
			string sType = null;
			using (DataTable tableExpenseTypes = App.DB.ExpenseTypes.GetRecord(lType))
			{
				DataRow recordType = (tableExpenseTypes.Rows.Count > 0 ? tableExpenseTypes.Rows[0] : null);
				if (recordType != null)
					sType = recordType[(int)Database.ExpenseTypes.FieldIndex.Type] as string;
			}

			return sType;
		}

		/// <summary>
		/// A zero amount yields null. The currency row supplies the currency text and a multiplier,
		/// and both go to GetFormattedCurrency with the raw amount. With no currency row, they stay
		/// null and 0.
		/// </summary>
		private static string ExpenseAmountToString(long lAmount, long lCurrency)
		{
			if (lAmount == 0)
				return null;
			string sCurrency = null;
			long lMultiplier = 0;
			using (DataTable tableExpenseCurrency = App.DB.ExpenseCurrency.GetRecord(lCurrency))
			{
				DataRow recordCurrency = (tableExpenseCurrency.Rows.Count > 0 ? tableExpenseCurrency.Rows[0] : null);
				if (recordCurrency != null)
				{
					sCurrency = recordCurrency[(int)Database.ExpenseCurrency.FieldIndex.type] as string;
					lMultiplier = (long)recordCurrency[(int)Database.ExpenseCurrency.FieldIndex.multiplier];
				}
			}

			return Database.Expenses.GetFormattedCurrency(sCurrency, lMultiplier, lAmount);
		}

		/// <summary>
		/// Same pattern as the type lookup: a negative id yields null, and a missing row leaves the
		/// result null.
		/// </summary>
		private static string ExpensePaymentToString(long lPayment)
		{
			if (lPayment < 0)
				return null;
			string sPayment = null;

			using (DataTable tableExpensePayments = App.DB.ExpenseMethods.GetRecord(lPayment))
			{
				DataRow recordPayment = (tableExpensePayments.Rows.Count > 0 ? tableExpensePayments.Rows[0] : null);
				if (recordPayment != null)
					sPayment = recordPayment[(int)Database.ExpenseMethods.FieldIndex.Type] as string;
			}

			return sPayment;
		}

		/// <summary>
		/// Zero yields null. Otherwise the value is shown in local date and time, like memo dates.
		/// </summary>
		private static string ExpenseDateTimeToString(long lDate)
		{
			if (lDate == 0)
				return null;

			System.DateTime date = BaseTable.ToDateTime(lDate);
			date = date.ToLocalTime();
			return DateTimeFormatter.LongDateTime(date);
		}

		/// <summary>
		/// Deal dates are shown as long dates without a local-time conversion. Zero yields null.
		/// </summary>
		private static string DealDateToString(long lDate)
		{
			if (lDate == 0)
				return null;

			return DateTimeFormatter.LongDate(BaseTable.ToDateTime(lDate));
		}

		/// <summary>
		/// Both dates must be non-zero. The difference is cut to whole days, so 3.9 days gives 3. A
		/// result of 0 or less gives null and no line.
		/// </summary>
		private static string DealDaysOpen(long lOpenDate, long lActualCloseDate)
		{
			if (lOpenDate == 0 || lActualCloseDate == 0)
				return null;

			string sDaysOpen = null;

			System.DateTime openDate = BaseTable.ToDateTime(lOpenDate);
			System.DateTime closeDate = BaseTable.ToDateTime(lActualCloseDate);
			int daysOpen = (int)(closeDate - openDate).TotalDays;
			if (daysOpen > 0)
				sDaysOpen = DateTimeFormatter.GetDurationDays(daysOpen);

			return sDaysOpen;
		}

		/// <summary>
		/// Only a negative currency id skips formatting. Otherwise the currency is looked up as for
		/// expenses, and the total is formatted even when it is zero.
		/// </summary>
		private static string DealTotal(long lTotal, long lCurrency)
		{
			string sTotal = null;

			if (lCurrency >= 0)
			{
				string sCurrency = null;
				long lMultiplier = 0;

				using (DataTable tableExpenseCurrency = App.DB.ExpenseCurrency.GetRecord(lCurrency))
				{
					DataRow recordCurrency = (tableExpenseCurrency.Rows.Count > 0 ? tableExpenseCurrency.Rows[0] : null);
					if (recordCurrency != null)
					{
						sCurrency = recordCurrency[(int)Database.ExpenseCurrency.FieldIndex.type] as string;
						lMultiplier = (long)recordCurrency[(int)Database.ExpenseCurrency.FieldIndex.multiplier];
					}
				}
				sTotal = Database.Expenses.GetFormattedCurrency(sCurrency, lMultiplier, lTotal);
			}

			return sTotal;
		}

		/// <summary>
		/// Starts with the converter's status text, with null treated as "". A positive probability
		/// is appended after a space, or alone when the status is empty. For example, status text S
		/// with 75 gives "S 75%", and an empty status with 75 gives "75%".
		/// </summary>
		private static string DealStatusProbability(long lStatus, long lProbability)
		{
			DealStatusConverter converter = new DealStatusConverter();
			string sString = converter.Convert(lStatus, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture) as string;
			if (sString == null)
				sString = "";
			if (lProbability > 0)
			{
				if (sString.Length > 0)
					sString += " ";
				sString += lProbability.ToString() + "%";
			}
			return sString;
		}

		/// <summary>
		/// The stage number is turned into text by DealStageConverter. A null result drops the
		/// "Stage" line.
		/// </summary>
		private static string DealStage(long lStage)
		{
			DealStageConverter converter = new DealStageConverter();
			return converter.Convert(lStage, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture) as string;
		}
	}
}
