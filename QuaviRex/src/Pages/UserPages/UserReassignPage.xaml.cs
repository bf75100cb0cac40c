/*
 * Lets the user pick a target user and the kinds of records to move from a source user, and
 * returns those choices to the caller of ShowAsDialog. ShowAsDialog passes the source ID as a page
 * parameter. LoadParameters assigns it to SourceUserID, whose setter looks up the display name and
 * raises a change for UserList so the target list is rebuilt without the source. The page is its
 * own DataContext, so the controls bind directly to SelectedUserID and the Include flags. After
 * the dialog closes, the out values are read from the page only if it was accepted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using QuaviRex.Helpers;
using QuaviRex.Dialogs;
using QuaviRex.Options;
using QuaviRex.Database;
using QuaviRex.Controls;


namespace QuaviRex.Pages.UserPages
{
	/// <summary>
	/// Interaction logic for UserReassignPage.xaml
	/// </summary>
	public partial class UserReassignPage : BasePage
	{
		private const String TAG = "UserReassignPage";

		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/UserPages/UserReassignPage.xaml", UriKind.Relative);

		private String _SourceUserName;
		private long _SourceUserID;
		private long _SelectedUserID;
		/// <summary>
		/// Every record kind starts selected, so everything is moved unless the user clears a box.
		/// </summary>
		private bool _IncludeContacts = true;
		private bool _IncludeCalendar = true;
		private bool _IncludeTasks = true;
		private bool _IncludeMemos = true;
		private bool _IncludeHistories = true;
		private bool _IncludeExpenses = true;
		private bool _IncludeDeals = true;

		protected override Uri SelfUri { get { return NAVIGATE_URI; } }
		protected override TopBarControl TopBarControl { get { return null; } }
		protected override String PageDisplayName { get { return App.GetString("ReassignRecords"); } }

		public static Size DefaultSize { get { return new Size(350, 350); } }

		public String SourceUserName
		{
			get { return _SourceUserName; }
			set
			{
				_SourceUserName = value;
				OnPropertyChanged("SourceUserName");
			}
		}
		public long SourceUserID
		{
			get { return _SourceUserID; }
			set
			{
				_SourceUserID = value;
				// If no row is found and the ID is not 0, SourceUserName keeps its previous value.
				using (DataTable table = App.DB.Users.GetRecord(_SourceUserID))
				{ 
					if ((table != null) && (table.Rows.Count > 0))
						SourceUserName = table.Rows[0][BaseListPage.PARAMETER_NAME] as String;
				}
				// ID 0 is shown as Unassigned whatever the lookup returned.
				if (value == 0)
					SourceUserName = App.GetString("Unassigned");
				OnPropertyChanged("UserList");
			}
		}
		public long SelectedUserID
		{
			get { return _SelectedUserID; }
			set
			{
				_SelectedUserID = value;
				OnPropertyChanged("SelectedUserID");
			}
		}
		public List<BaseOption<long>> UserList
		{
			get
			{
				// The list is rebuilt on every read. The Unassigned option comes first unless the
				// source equals Constants.UNASSIGNED_ID. It is followed by every other user, read
				// by column position, with the id in column 0 and the name in column 1.
				List<BaseOption<long>> users = new List<BaseOption<long>>();
				
				if (SourceUserID != Constants.UNASSIGNED_ID)
					users.Add(new BaseOption<long>(App.GetString("Unassigned"), Constants.UNASSIGNED_ID));
				using (DataTable table = App.DB.Users.GetRecords("_id!=?", new String[] { SourceUserID.ToString() }))
				{ 
					if ((table != null) && (table.Rows.Count > 0))
					{
						foreach(DataRow row in table.Rows)
						{
							BaseOption<long> option = new BaseOption<long>(row[1] as String, (long)row[0]);
							users.Add(option);
						}
					}
				}
				// Reading the list has a side effect. When the source and target are both still 0,
				// the first option becomes the target, so the selection does not start empty.
				if ((SelectedUserID == 0) && (SourceUserID == 0) && (users.Count > 0))
					SelectedUserID = users[0].Value;
				return users;
			}
		}
		public bool IncludeContacts
		{
			get { return _IncludeContacts; }
			set
			{
				_IncludeContacts = value;
				OnPropertyChanged("IncludeContacts");
			}
		}
		public bool IncludeCalendar
		{
			get { return _IncludeCalendar; }
			set
			{
				_IncludeCalendar = value;
				OnPropertyChanged("IncludeCalendar");
			}
		}
		public bool IncludeTasks
		{
			get { return _IncludeTasks; }
			set
			{
				_IncludeTasks = value;
				OnPropertyChanged("IncludeTasks");
			}
		}
		public bool IncludeMemos
		{
			get { return _IncludeMemos; }
			set
			{
				_IncludeMemos = value;
				OnPropertyChanged("IncludeMemos");
			}
		}
		public bool IncludeHistories
		{
			get { return _IncludeHistories; }
			set
			{
				_IncludeHistories = value;
				OnPropertyChanged("IncludeHistories");
			}
		}
		public bool IncludeExpenses
		{
			get { return _IncludeExpenses; }
			set
			{
				_IncludeExpenses = value;
				OnPropertyChanged("IncludeExpenses");
			}
		}
		public bool IncludeDeals
		{
			get { return _IncludeDeals; }
			set
			{
				_IncludeDeals = value;
				OnPropertyChanged("IncludeDeals");
			}
		}

		public UserReassignPage()
		{
			InitializeComponent();
			this.DataContext = this;
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();

			// A selected ID of -1 shows the heading without a source name; any other value names
			// the source user.
			if (SelectedUserID == -1)
				TextBlockReassignFrom.Text = App.GetString("ReassignRecords");
			else
				TextBlockReassignFrom.Text = App.GetString("ReassignRecordsFrom", SourceUserName);
		}

		protected override void LoadParameters()
		{
			base.LoadParameters();
			long lID = 0;
			// A missing ID parameter leaves the source at 0, which is shown as Unassigned.
			if ((Parameters != null) && (Parameters.Contains(BaseListPage.PARAMETER_ID)))
				lID = Parameters.GetLong(BaseListPage.PARAMETER_ID, 0);
			SourceUserID = lID;
		}

		public static bool ShowAsDialog(Window owner, long lSourceUserID, out long lSelectedUserID,
			out bool bContacts, out bool bEvents, out bool bTasks, out bool bMemos, out bool bHistories,
			out bool bExpenses, out bool bDeals)
		{
			bool bShowOK = false;
			PageParameters parameters = new PageParameters();

			parameters.Add(BaseListPage.PARAMETER_ID, lSourceUserID);

			DialogWindow dialog = new DialogWindow(NAVIGATE_URI, App.GetString("ReassignRecords"), parameters,
				SizeToContent.Manual, DefaultSize, "ReassignRecords");
			if (owner != null)
				dialog.Owner = owner;
			dialog.CenterWindowIfNearEdge = true;
			dialog.CloseOnEscape = true;
			dialog.BottomBar = DialogWindow.BottomBarMode.OKCancel;
			dialog.ShowDialog();

			// The out values are assigned only after the modal dialog returns, and they default to
			// 0 and false. The caller gets those defaults on cancel, or when the hosted page is
			// not a UserReassignPage.
			lSelectedUserID = 0;
			bContacts = false;
			bEvents = false;
			bTasks = false;
			bMemos = false;
			bHistories = false;
			bExpenses = false;
			bDeals = false;

			if (dialog.Result)
			{
				UserReassignPage page = dialog.PageDialog as UserReassignPage;
				if (page != null)
				{
					bShowOK = true;
					lSelectedUserID = page.SelectedUserID;
					bContacts = page.IncludeContacts;
					// bEvents carries the calendar choice.
					bEvents = page.IncludeCalendar;
					bTasks = page.IncludeTasks;
					bMemos = page.IncludeMemos;
					bHistories = page.IncludeHistories;
					bExpenses = page.IncludeExpenses;
					bDeals = page.IncludeDeals;
				}
			}
			return bShowOK;
		}
	}
}
