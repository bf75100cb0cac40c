/*
 * Lets the user pick several owners, kept as one serialized string in the two-way MultiUserIDs
 * property, alongside a single UserID. Owners and SelectedUserText are parsed from that string on
 * every read, and a change to it raises PropertyChanged for both so the summary text updates. The
 * button opens the user picker, keeps each existing owner's notify flag, gives new owners the
 * Notify default, and then makes sure UserID still names one of the owners.
 */
using System;
using System.Collections.Generic;
using QuaviRex.Database;
using QuaviRex.Pages.UserPages;
using System.Windows;

namespace QuaviRex.Controls
{
	/// <summary>
	/// Interaction logic for MultiUserSelectionControl.xaml
	/// </summary>
	public partial class MultiUserSelectionControl : BaseUserControl
	{
		private const string TAG = "MultiUserSelectionControl";

		public static readonly DependencyProperty MultiUserIDsProperty = DependencyProperty.Register("MultiUserIDs", typeof(string), typeof(MultiUserSelectionControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, MultiUserIDsChanged));
		public static readonly DependencyProperty UserIDProperty = DependencyProperty.Register("UserID", typeof(long), typeof(MultiUserSelectionControl), new FrameworkPropertyMetadata(0L, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public static readonly DependencyProperty NotifyProperty = DependencyProperty.Register("Notify", typeof(bool), typeof(MultiUserSelectionControl), new PropertyMetadata(false));

		#region Properties

		/// <summary>
		/// One owner shows that user's name, several show a count through the XUsers string, and
		/// none shows the Everyone string.
		/// </summary>
		public string SelectedUserText
		{
			get
			{
				string sText = "";
				if (Owners != null && Owners.Count > 0)
				{
					if (Owners.Count == 1)
					{
						sText = App.DB.Users.GetUserName(Owners[0].UserID);
					}
					else
					{
						sText = App.GetString("XUsers", Owners.Count.ToString());
					}
				}
				else
				{
					sText = App.GetString("Everyone");
				}

				return sText;
			}
		}

		public List<MultiUserOwnerInfo> Owners
		{
			get
			{
				return BaseTable.FromMultiUserID(MultiUserIDs);
			}
		}

		public string MultiUserIDs { get { return (string)GetValue(MultiUserIDsProperty); } set { SetValue(MultiUserIDsProperty, value); } }

		public long UserID { get { return (long)GetValue(UserIDProperty); } set { SetValue(UserIDProperty, value); } }

		/// <summary>
		/// Notify flag given to owners that were not already in the list.
		/// </summary>
		public bool Notify { get { return (bool)GetValue(NotifyProperty); } set { SetValue(NotifyProperty, value); } }

		#endregion // Properties

		#region Constructor

		public MultiUserSelectionControl()
		{
			InitializeComponent();
		}

		#endregion // Constructor

		#region Button Events

		private void ButtonSelectedUsers_Click(object sender, RoutedEventArgs e)
		{
			Log.d(TAG, "ButtonSelectedUsers_Click()");

			string sValue = null;

			// Remembers each current owner's notify flag so it survives the picker round trip.
			Dictionary<long, bool> dictNotify = new Dictionary<long, bool>();
			if (Owners != null && Owners.Count > 0)
			{
				sValue = "";
				foreach (MultiUserOwnerInfo owner in Owners)
				{
					// Builds the picker's preselection as ";id;id;", e.g. owners 5 and 9 give
					// ";5;9;".
					if (sValue.Length == 0)
						sValue = ";";
					sValue = sValue + owner.UserID.ToString() + ";";
					dictNotify[owner.UserID] = owner.Notify;
				}
			}

			List<MultiUserOwnerInfo> listSelectedUsers = null;
			if (UserListPage.ShowPickerDialog(ParentWindow, sValue, out sValue, true))
			{
				if (!string.IsNullOrWhiteSpace(sValue))
				{
					List<string> listStrings = BaseTable.ToList(sValue, ';');
					if (listStrings != null && listStrings.Count > 0)
					{
						listSelectedUsers = new List<MultiUserOwnerInfo>();
						foreach (string sID in listStrings)
						{
							MultiUserOwnerInfo owner = new MultiUserOwnerInfo();
							// An ID that fails to parse or is zero discards the whole picker
							// result, and an empty result is treated the same, so the owners
							// string is cleared.
							Int64.TryParse(sID, out owner.UserID);
							if (owner.UserID == 0)
							{
								listSelectedUsers = null;
								break;
							}

							if (dictNotify.ContainsKey(owner.UserID))
							{
								owner.Notify = dictNotify[owner.UserID];
							}
							else
							{
								owner.Notify = Notify;
							}
							listSelectedUsers.Add(owner);
						}
					}
				}

				if (listSelectedUsers != null && listSelectedUsers.Count == 0)
				{
					listSelectedUsers = null;
				}

				MultiUserIDs = BaseTable.ToMultiUserID(listSelectedUsers);

				// The check expects each owner in the serialized string to appear as ';', the ID
				// and '-', e.g. ";42-" for user 42; if UserID is not among them it moves to the
				// first selected user, or 0 when none remain.
				if (MultiUserIDs == null || UserID == 0 || !MultiUserIDs.Contains(";" + UserID.ToString() + "-"))
				{
					UserID = listSelectedUsers != null ? listSelectedUsers[0].UserID : 0;
				}
			}
		}

		#endregion // Button Events

		#region Events

		private static void MultiUserIDsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			MultiUserSelectionControl multiUserSelectionControl = d as MultiUserSelectionControl;
			if (multiUserSelectionControl != null)
			{
				multiUserSelectionControl.MultiUserIDsChanged();
			}
		}

		private void MultiUserIDsChanged()
		{
			OnPropertyChanged("SelectedUserText");
			OnPropertyChanged("Owners");
		}

		private void BaseUserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Seeds the owner list from a preset UserID when no owners string was bound, using
			// Notify for its flag.
			if (string.IsNullOrWhiteSpace(MultiUserIDs) && UserID > 0)
			{
				List<MultiUserOwnerInfo> listOwners = new List<MultiUserOwnerInfo>();
				MultiUserOwnerInfo owner = new MultiUserOwnerInfo();
				owner.UserID = UserID;
				owner.Notify = Notify;
				listOwners.Add(owner);
				MultiUserIDs = BaseTable.ToMultiUserID(listOwners);
			}
		}

		#endregion // Events


	}
}
