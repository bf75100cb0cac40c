/*
 * Shows and edits a list of contacts linked to a record. The Contacts dependency property holds
 * the list, and VisibleContacts is that list filtered by LinkType. The add button opens a contact
 * picker dialog. The chosen IDs go to AddToContactList, which builds a new collection, reads names
 * and the first address from the database, fills the Location properties when they are blank,
 * raises ContactAdded, and assigns the new collection to Contacts. The add and delete handlers
 * always assign a new collection rather than editing in place, so OnContactsChanged runs and
 * refreshes VisibilityContactList and VisibleContacts for bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using System.Windows.Markup;

using QuaviRex.Database;
using QuaviRex.Pages.ContactPages;
using QuaviRex.Pages;
using QuaviRex.Dialogs;

namespace QuaviRex.Controls
{
	public partial class LinkContactEditControl : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Tag passed to Log.e when the add handler catches an exception.
		/// </summary>
		private const String TAG = "LinkContactEditControl";

		/// <summary>
		/// Raised for the plain CLR properties VisibilityContactList, ContactScrollHeight and
		/// VisibleContacts, which are not dependency properties and so need this to reach bindings.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Visible only while Contacts holds at least one entry; OnContactsChanged sets it, so it
		/// follows Contacts only when a new list is assigned.
		/// </summary>
		public Visibility VisibilityContactList
		{
			get 
			{
				return _VisibilityContactList;
			}
			set
			{
				_VisibilityContactList = value;
				OnPropertyChanged("VisibilityContactList");
			}
		}

		/// <summary>
		/// Assigning a different list runs OnContactsChanged; adding to or removing from the
		/// current list in place does not.
		/// </summary>
		public IList<LinkedContact> Contacts
		{
			get { return (IList<LinkedContact>)this.GetValue(ContactsProperty); }
			set
			{
				this.SetValue(ContactsProperty, value);
			}
		}

		/// <summary>
		/// With LinkType All this returns the Contacts list itself. Otherwise it builds a new
		/// filtered list on each read, so the result is a snapshot. Here the account and project
		/// checks pass the name as both arguments, whereas AddToContactList passes the name and the
		/// company.
		/// </summary>
		public IList<LinkContactEditControl.LinkedContact> VisibleContacts
		{
			get
			{
				if (this.LinkType == LinkContactEditControl.ContactLinkType.All)
				{
					return this.Contacts;
				}

				// Create a new list of just the contacts depending on which type of link we need.
				// This is usually when this component is used on a Project or Account page.
				List<LinkContactEditControl.LinkedContact> listContacts = new List<LinkContactEditControl.LinkedContact>();

				foreach (LinkContactEditControl.LinkedContact pContact in this.Contacts)
				{
					// NoSpecial keeps ordinary contacts, and keeps accounts or projects only when
					// IncludeAccounts or IncludeProjects is set. Accounts keeps only accounts, and
					// Projects keeps only projects. Example: with LinkType Accounts, a contact for
					// which IsAccount is false is dropped.
					if(((this.LinkType == LinkContactEditControl.ContactLinkType.NoSpecial &&
				       (this.IncludeAccounts || (Database.Contacts.IsAccount(pContact.Name, pContact.Name) == false)) &&
				       (this.IncludeProjects || (Database.Contacts.IsProject(pContact.Name, pContact.Name) == false)))) ||

				      (this.LinkType == LinkContactEditControl.ContactLinkType.Accounts &&
				       Database.Contacts.IsAccount(pContact.Name, pContact.Name)) ||

				      (this.LinkType == LinkContactEditControl.ContactLinkType.Projects &&
				       Database.Contacts.IsProject(pContact.Name, pContact.Name)))
					{
						listContacts.Add(pContact);
					}
				}

				return listContacts;
			}
		}

		/// <summary>
		/// Null means use the global preference App.Prefs.Contacts.PickerMultiSelect. The same rule
		/// decides both how the picker opens and how its result is merged into the list.
		/// </summary>
		private bool? _PickerMultiSelect = null;

		public bool? PickerMultiSelect
		{
			get
			{
				return _PickerMultiSelect;
			}
			set
			{
				_PickerMultiSelect = value;
			}
		}


		/// <summary>
		/// Defaults to 250 and notifies bindings when changed.
		/// </summary>
		public Double ContactScrollHeight
		{
			get 
			{
				return _ContactScrollHeight;
			}
			set
			{
				_ContactScrollHeight = value;
				OnPropertyChanged("ContactScrollHeight");
			}
		}

		private Visibility _VisibilityContactList = Visibility.Collapsed;

		private Double _ContactScrollHeight = 250;

		public LinkContactEditControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Raises PropertyChanged only when something is subscribed.
		/// </summary>
		protected void OnPropertyChanged(String sProperty)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
			}
		}

		/// <summary>
		/// One entry in the linked list. Two entries are equal by ID when both IDs are nonzero, and
		/// otherwise by name.
		/// </summary>
		public class LinkedContact
		{
			public String Name { get; set; }

			public long ID { get; set; }

			public String Phone { get; set; }

			public Database.Contacts.PhoneLabel PhoneLabel { get; set; }

			public String Company { get; set; }

			/// <summary>
			/// Name-only entry with ID 0, no phone, no phone label and no company.
			/// </summary>
			public LinkedContact(String sName)
				: this(sName, 0, null, Database.Contacts.PhoneLabel.None, null)
			{
			}

			/// <summary>
			/// Entry with a name and ID but no phone or company.
			/// </summary>
			public LinkedContact(String sName, long lID)
				: this(sName, lID, null, Database.Contacts.PhoneLabel.None, null)
			{
			}

			public LinkedContact(
				string sName, long lID, string sPhone, Database.Contacts.PhoneLabel phoneLabel, String sCompany)
			{
				this.Name = sName;
				this.ID = lID;
				this.Phone = sPhone;
				this.PhoneLabel = phoneLabel;

				// Company is stored only when it differs from the name, ignoring case. Example:
				// name "Acme" with company "ACME" leaves Company null, so the company is not shown
				// twice.
				if (0 != string.Compare(sName, sCompany, StringComparison.InvariantCultureIgnoreCase))
				{
					this.Company = sCompany;
				}
			}

			/// <summary>
			/// When both IDs are nonzero, only the IDs are compared, so two "Ann" entries with IDs
			/// 5 and 6 differ. When either ID is 0, the names are compared ignoring case, so ID 5
			/// "Ann" equals ID 0 "ann". AddToContactList uses this through Contains to skip
			/// duplicates.
			/// </summary>
			public override bool Equals(object obj)
			{
				if (obj == null || !(obj is LinkedContact))
				{
					return false;
				}

				LinkedContact pContact = obj as LinkedContact;

				if (this.ID != 0 && pContact.ID != 0)
				{
					if (pContact.ID == this.ID)
					{
						return true;
					}
					else
					{
						return false;
					}
				}

				if (0 == string.Compare(this.Name, pContact.Name, StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}

				return false;
			}

			/// <summary>
			/// Sum of the name's hash, when the name is not blank, and the ID's hash, when the ID
			/// is nonzero. An entry with a blank name and ID 0 hashes to 0.
			/// </summary>
			public override int GetHashCode()
			{
				int iRes = 0;

				if (!string.IsNullOrWhiteSpace(this.Name))
				{
					iRes += this.Name.GetHashCode();
				}

				if (this.ID != 0)
				{
					iRes += this.ID.GetHashCode();
				}

				return iRes;
			}

			/// <summary>
			/// Example: name "Ann" with ID 5 gives "Ann (5)"; ID 0 gives just "Ann"; a blank name
			/// with ID 0 gives an empty string.
			/// </summary>
			public override string ToString()
			{
				string sResult = "";

				if (!string.IsNullOrWhiteSpace(this.Name))
				{
					sResult += this.Name;
				}

				if (this.ID != 0)
				{
					sResult += " (" + this.ID + ")";
				}

				return sResult;
			}
		}

		/// <summary>
		/// The default value is a collection created once when the property is registered.
		/// OnContactsChanged runs whenever a different list is assigned.
		/// </summary>
		public static readonly DependencyProperty ContactsProperty =
			DependencyProperty.Register("Contacts", typeof(IList<LinkedContact>),
				typeof(LinkContactEditControl),
				new PropertyMetadata(new ObservableCollection<LinkedContact>(), OnContactsChanged));

		/// <summary>
		/// Layout switch for the control's markup; defaults to false.
		/// </summary>
		public bool UseTwoColumns
		{
			get { return (bool)this.GetValue(UseTwoColumnsProperty); }
			set { this.SetValue(UseTwoColumnsProperty, value); }
		}
		public static readonly DependencyProperty UseTwoColumnsProperty =
			DependencyProperty.Register("UseTwoColumns", typeof(bool), typeof(LinkContactEditControl), new PropertyMetadata(false));

		/// <summary>
		/// Location and the Location properties that follow bind two-way by default, so an address
		/// that AddToContactList copies from a linked contact flows back to the bound source.
		/// </summary>
		public string Location
		{
			get { return (string)this.GetValue(LocationProperty); }
			set { this.SetValue(LocationProperty, value); }
		}
		public static readonly DependencyProperty LocationProperty =
			DependencyProperty.Register("Location", typeof(string), typeof(LinkContactEditControl),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public string LocationName
		{
			get { return (string)this.GetValue(LocationNameProperty); }
			set { this.SetValue(LocationNameProperty, value); }
		}
		public static readonly DependencyProperty LocationNameProperty =
			DependencyProperty.Register("LocationName", typeof(string), typeof(LinkContactEditControl),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public string LocationCompany
		{
			get { return (string)this.GetValue(LocationCompanyProperty); }
			set { this.SetValue(LocationCompanyProperty, value); }
		}
		public static readonly DependencyProperty LocationCompanyProperty =
			DependencyProperty.Register("LocationCompany", typeof(string), typeof(LinkContactEditControl),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public string LocationStreet
		{
			get { return (string)this.GetValue(LocationStreetProperty); }
			set { this.SetValue(LocationStreetProperty, value); }
		}
		public static readonly DependencyProperty LocationStreetProperty =
			DependencyProperty.Register("LocationStreet", typeof(string), typeof(LinkContactEditControl),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public string LocationCity
		{
			get { return (string)this.GetValue(LocationCityProperty); }
			set { this.SetValue(LocationCityProperty, value); }
		}
		public static readonly DependencyProperty LocationCityProperty =
			DependencyProperty.Register("LocationCity", typeof(string), typeof(LinkContactEditControl),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public string LocationState
		{
			get { return (string)this.GetValue(LocationStateProperty); }
			set { this.SetValue(LocationStateProperty, value); }
		}
		public static readonly DependencyProperty LocationStateProperty =
			DependencyProperty.Register("LocationState", typeof(string), typeof(LinkContactEditControl),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public string LocationZip
		{
			get { return (string)this.GetValue(LocationZipProperty); }
			set { this.SetValue(LocationZipProperty, value); }
		}
		public static readonly DependencyProperty LocationZipProperty =
			DependencyProperty.Register("LocationZip", typeof(string), typeof(LinkContactEditControl),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public string LocationCountry
		{
			get { return (string)this.GetValue(LocationCountryProperty); }
			set { this.SetValue(LocationCountryProperty, value); }
		}
		public static readonly DependencyProperty LocationCountryProperty =
			DependencyProperty.Register("LocationCountry", typeof(string), typeof(LinkContactEditControl),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public string LocationMapFile
		{
			get { return (string)this.GetValue(LocationMapFileProperty); }
			set { this.SetValue(LocationMapFileProperty, value); }
		}
		public static readonly DependencyProperty LocationMapFileProperty =
			DependencyProperty.Register("LocationMapFile", typeof(string), typeof(LinkContactEditControl),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public string LocationMapFileOther
		{
			get { return (string)this.GetValue(LocationMapFileOtherProperty); }
			set { this.SetValue(LocationMapFileOtherProperty, value); }
		}
		public static readonly DependencyProperty LocationMapFileOtherProperty =
			DependencyProperty.Register("LocationMapFileOther", typeof(string), typeof(LinkContactEditControl),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// The default is written as (long)0 because WPF requires a default value to match the
		/// registered type, and a plain 0 would be an int.
		/// </summary>
		public long LocationMapType
		{
			get { return (long)this.GetValue(LocationMapTypeProperty); }
			set { this.SetValue(LocationMapTypeProperty, value); }
		}
		public static readonly DependencyProperty LocationMapTypeProperty =
			DependencyProperty.Register("LocationMapType", typeof(long), typeof(LinkContactEditControl),
				new FrameworkPropertyMetadata((long)0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public double LocationLatitude
		{
			get { return (double)this.GetValue(LocationLatitudeProperty); }
			set { this.SetValue(LocationLatitudeProperty, value); }
		}
		public static readonly DependencyProperty LocationLatitudeProperty =
			DependencyProperty.Register("LocationLatitude", typeof(double), typeof(LinkContactEditControl),
				new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public double LocationLongitude
		{
			get { return (double)this.GetValue(LocationLongitudeProperty); }
			set { this.SetValue(LocationLongitudeProperty, value); }
		}
		public static readonly DependencyProperty LocationLongitudeProperty =
			DependencyProperty.Register("LocationLongitude", typeof(double), typeof(LinkContactEditControl),
				new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// An outside button can be assigned here; OnAddContactButtonChanged wires its Click to
		/// open the same picker as the built-in add button.
		/// </summary>
		public Button AddContactButton
		{
			get { return (Button)this.GetValue(AddContactButtonProperty); }
			set { this.SetValue(AddContactButtonProperty, value); }
		}
		public static readonly DependencyProperty AddContactButtonProperty = DependencyProperty.Register("AddContactButton",
			typeof(Button), typeof(LinkContactEditControl), new PropertyMetadata(null, OnAddContactButtonChanged));

		/// <summary>
		/// Read only by the NoSpecial filter, to let accounts through; it defaults to false.
		/// </summary>
		public bool IncludeAccounts
		{
			get { return (bool)this.GetValue(IncludeAccountsProperty); }
			set { this.SetValue(IncludeAccountsProperty, value); }
		}
		public static readonly DependencyProperty IncludeAccountsProperty = DependencyProperty.Register("IncludeAccounts",
			typeof(bool), typeof(LinkContactEditControl), new PropertyMetadata(false));

		/// <summary>
		/// Read only by the NoSpecial filter, to let projects through; it defaults to false.
		/// </summary>
		public bool IncludeProjects
		{
			get { return (bool)this.GetValue(IncludeProjectsProperty); }
			set { this.SetValue(IncludeProjectsProperty, value); }
		}
		public static readonly DependencyProperty IncludeProjectsProperty = DependencyProperty.Register("IncludeProjects",
			typeof(bool), typeof(LinkContactEditControl),  new PropertyMetadata(false));

		/// <summary>
		/// All applies no filter. NoSpecial keeps ordinary contacts. Accounts and Projects restrict
		/// both the list and the picker to that kind of record.
		/// </summary>
		public enum ContactLinkType { All, NoSpecial, Accounts, Projects }
		public ContactLinkType LinkType
		{
			get => (ContactLinkType)this.GetValue(LinkTypeProperty);
			set => this.SetValue(LinkTypeProperty, value);
		}

		public static readonly DependencyProperty LinkTypeProperty = DependencyProperty.Register("LinkType",
			typeof(ContactLinkType), typeof(LinkContactEditControl),  new PropertyMetadata(ContactLinkType.All));

		/// <summary>
		/// When true, the first address found on a newly linked contact fills the blank Location
		/// properties; it defaults to true.
		/// </summary>
		public bool AddLocationToLinkedContacts
		{
			get { return (bool)this.GetValue(AddLocationToLinkedContactsProperty); }
			set { this.SetValue(AddLocationToLinkedContactsProperty, value); }
		}
		public static readonly DependencyProperty AddLocationToLinkedContactsProperty =
			DependencyProperty.Register("AddLocationToLinkedContacts", typeof(bool), typeof(LinkContactEditControl), new PropertyMetadata(true));

		public delegate void ContactAddedHandler(object source, ContactAddedArgs e);
		/// <summary>
		/// Private is true when the contact's database record has private equal to 1.
		/// </summary>
		public class ContactAddedArgs
		{
			public String Name;
			public long ID;
			public bool Private;
			public ContactAddedArgs(String sName, long lID, bool bPrivate)
			{
				this.Name = sName;
				this.ID = lID;
				this.Private = bPrivate;
			}
		}
		/// <summary>
		/// Raised once for each accepted entry in AddToContactList, including entries that were
		/// already in the list.
		/// </summary>
		public event ContactAddedHandler ContactAdded;

		public delegate void LinkClickedHandler(object source, LinkClickedArgs e);
		public class LinkClickedArgs
		{
			public long ID;
			public String Name;
			public LinkClickedArgs(long lID, String sName)
			{
				this.ID = lID;
				this.Name = sName;
			}
		}
		/// <summary>
		/// Raised when a contact hyperlink is clicked; it carries the ID stored on the link's
		/// TextBlock, and the link text.
		/// </summary>
		public event LinkClickedHandler LinkClicked;

		/// <summary>
		/// Passes the current contacts to the picker as delimited strings. Example: IDs 5 and 7
		/// named Ann and Bob give ";5;7;" and ";Ann;Bob;". An empty list leaves both strings null.
		/// </summary>
		private void ButtonAddContact_Click(object sender, RoutedEventArgs e)
		{
			string contactIDString = null;
			string contactNameString = null;

			try
			{
				if (this.Contacts.Count > 0)
				{
					contactIDString = ";";
					contactNameString = ";";

					foreach (LinkedContact pContact in this.Contacts)
					{
						contactIDString += pContact.ID.ToString() + ";";
						contactNameString += pContact.Name + ";";
					}
				}

				// Update the IDs used in the Contacts list to match any changes made using
				// the Resolve Contacts Utility.
				string rawEmail = null;
				string idList = null;

				// When ResolveContacts returns true, its ID list replaces the one built above, so
				// the picker preselects the resolved IDs.
				if (App.DB.ResolveContacts(
						contactNameString, contactIDString, out rawEmail, out idList))
				{
					contactIDString = idList;
				}

				var pParams = new PageParameters();
				pParams.Add("picker", 1L);
				// The per-control setting wins over the global preference; the picker receives the
				// choice as 1 or 0.
				if (this.PickerMultiSelect == null)
				{
					pParams.Add("pickerMultiple", App.Prefs.Contacts.PickerMultiSelect ? 1L : 0L);
				}
				else
				{
					pParams.Add("pickerMultiple", (bool)this.PickerMultiSelect ? 1L : 0L);
				}
				// Current IDs are sent only when there are any, so the picker opens with them
				// already selected.
				if (!String.IsNullOrEmpty(contactIDString))
				{
					pParams.Add(BasePage.PARAMETER_SELECTED_IDS, contactIDString);
				}

				Uri pPickerUri = ContactListPage.NAVIGATE_URI;
				string sPickerTitle = App.GetString("DejaContacts");

				// Projects and Accounts switch the picker to a different list page and title and
				// add a filter flag. All and NoSpecial use the general contact list.
				if (this.LinkType == ContactLinkType.Projects)
				{
					pParams["isProject"] = 1L;
					pPickerUri = ContactListPage.NAVIGATE_URI_PROJECTS;
					sPickerTitle = App.GetString("Projects");
				}
				else if (this.LinkType == ContactLinkType.Accounts)
				{
					pParams["isAccount"] = 1L;
					pPickerUri = ContactListPage.NAVIGATE_URI_ACCOUNTS;
					sPickerTitle = App.GetString("Accounts");
				}

				var pDlg = new DialogWindow(pPickerUri, sPickerTitle,
					pParams, SizeToContent.Manual, BaseListPage.GetFloatDefaultSizeStatic(), "ContactPicker");

				// When the control is inside a window, the dialog is owned by that window.
				Window parentWindow = Window.GetWindow(this);
				if (parentWindow != null)
				{
					pDlg.Owner = parentWindow;
				}

				pDlg.BottomBar = DialogWindow.BottomBarMode.OKCancel;
				pDlg.CenterWindowIfNearEdge = true;
				pDlg.ShowDialog();

				// Contacts change only after OK, when the dialog page is a ContactListPage that
				// has at least one selected ID. No names are passed, so the names come from the
				// database.
				if (pDlg.Result == true)
				{
					ContactListPage pContactListPage = pDlg.PageDialog as ContactListPage;
					if (pContactListPage != null)
					{
						if (pContactListPage.SelectedRecordIDs != null && pContactListPage.SelectedRecordIDs.Count > 0)
						{
							AddToContactList(null, pContactListPage.SelectedRecordIDs);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure is logged and swallowed. Contacts is assigned only at the end of
				// AddToContactList, so a failure leaves the previous list in place.
				Log.e(TAG, "ButtonAddContact_Click()", ex);
			}
		}

		/// <summary>
		/// Builds a new collection from the current contacts plus the given names and IDs, then
		/// assigns it to Contacts. iCount is the length of the longer input; missing positions
		/// count as a null name or ID 0.
		/// </summary>
		private void AddToContactList(List<String> listNames, List<long> listIds)
		{
			int iCount = 0;
			int iCurr = 0;
			String sName = null;
			String sCompany = null;
			long lID = 0;

			ObservableCollection<LinkedContact> _listContact = new ObservableCollection<LinkedContact>();

			String sFreeform = null;
			String sName2 = null;
			String sStreet = null;
			String sCity = null;
			String sState = null;
			String sZip = null;
			String sCountry = null;
			String sMapFile = null;
			String sMapFileOther = null;

			String sCompany2 = null;

			long? lMapType = 0;
			Double? dLatitude = 0;
			Double? dLongitude = 0;

			bool bIsPrivate = false;

			// Do this because the list comes back from the Contacts List as an AggregateList.
			// You can't add to or remove from the AggregateList when you do the Databinding
			// with a listview.

			if (listNames != null)
			{
				iCount = listNames.Count;
			}
			if (listIds != null && listIds.Count > iCount)
			{
				iCount = listIds.Count;
			}

			// A per-control PickerMultiSelect overrides the global preference, as in the picker.
			if ((this.PickerMultiSelect ?? App.Prefs.Contacts.PickerMultiSelect) == false)
			{
				// If only one item can be selected, keep the previous contacts
				// in the list.
				foreach (LinkedContact pContact in this.Contacts)
				{
					// Single select adds to the existing list, because the picker returned only
					// the new pick.
					_listContact.Add(pContact);
				}
			}
			else 
			{
				// In multi-select the picker returns the whole selection of its type, so current
				// entries of that type are dropped and re-added from the result. With LinkType All
				// nothing is kept, and the list becomes exactly the picker's selection.
				if (this.LinkType != ContactLinkType.All && this.Contacts != null && this.Contacts.Count > 0)
				{
					// If we only want certain types, i.e. Accounts or Projects, and we are
					// adding multiple items, keep the contacts that are not of the type being
					// picked.  The picker returns the selected ones of that type.
					foreach (LinkedContact pContact in this.Contacts)
					{
						bool bIsAccount = Database.Contacts.IsAccount(pContact.Name, pContact.Name);
						bool bIsProject = Database.Contacts.IsProject(pContact.Name, pContact.Name);

						if((this.LinkType == ContactLinkType.Projects && !bIsProject) ||
						   (this.LinkType == ContactLinkType.Accounts && !bIsAccount) ||
						   (this.LinkType == ContactLinkType.NoSpecial && (bIsProject || bIsAccount)))
						{
							_listContact.Add(pContact);
						}
					}
				}
			}

			// Now go back through the list and add and new ones to the local collection variable
			// that is tied to the listbox.
			for (iCurr = 0; iCurr < iCount; iCurr++)
			{
				// Reset on each pass so values from the previous index do not carry over.
				sName = null;
				lID = 0;
				sCompany = null;
				bIsPrivate = false;

				if (listNames != null && iCurr < listNames.Count)
				{
					sName = listNames[iCurr];
				}
				if (listIds != null && iCurr < listIds.Count)
				{
					lID = listIds[iCurr];
				}

				LinkedContact pLinkedContact = null;

				// Only a nonzero ID reads the database. An entry with just a name becomes a
				// name-only contact. When no row comes back for an ID, pLinkedContact stays null.
				if (lID != 0)
				{
					// Requests the name, the company, eleven address columns for each of address
					// slots 1 to 3, and the private flag.
					List<string> listFields = new List<string>();
					listFields.Add("fullName");
					listFields.Add("companyName");
					for (int i = 1; i <= 3; i++)
					{
						listFields.Add(Database.Contacts.Fields.GetAddressFreeform(i));
						listFields.Add(Database.Contacts.Fields.GetAddressStreet(i));
						listFields.Add(Database.Contacts.Fields.GetAddressCity(i));
						listFields.Add(Database.Contacts.Fields.GetAddressState(i));
						listFields.Add(Database.Contacts.Fields.GetAddressZipCode(i));
						listFields.Add(Database.Contacts.Fields.GetAddressCountry(i));
						listFields.Add(Database.Contacts.Fields.GetAddressMapFile(i));
						listFields.Add(Database.Contacts.Fields.GetAddressMapFileOther(i));
						listFields.Add(Database.Contacts.Fields.GetAddressMapType(i));
						listFields.Add(Database.Contacts.Fields.GetAddressLatitude(i));
						listFields.Add(Database.Contacts.Fields.GetAddressLongitude(i));
					}
					listFields.Add("private");

					// If both the name and ID were returned, update our name to be the
					// database name instead of the one (possibly) from the Resolve Contacts
					// utility
					using (DataTable pTable = App.DB.Contacts.GetRecord(lID, listFields.ToArray()))
					{
						if (pTable != null && pTable.Rows.Count > 0)
						{
							DataRow pRow = (pTable.Rows.Count > 0) ? pTable.Rows[0] : null;

							if (pRow != null)
							{
								// A record with no full name, such as a company-only record, falls
								// back to the company name.
								sName = pRow["fullName"] as String;
								sCompany = pRow["companyName"] as String;

								if (String.IsNullOrEmpty(sName))
								{
									sName = sCompany;
								}

								// The private column is read as a long, and 1 marks the contact as
								// private.
								if ((long)pRow["private"] == 1)
								{
									bIsPrivate = true;
								}

								// If there is not a location yet, use the first one we
								// come to in the database.
								if (String.IsNullOrWhiteSpace(sFreeform))
								{
									// Get all of the address fields from the database
									for (int i = 1; i <= 3; i++)
									{
										// sFreeform lives outside the loop, so once an address is
										// found no later contact is searched. Slots 1 to 3 are
										// checked in order, and the first non-blank freeform
										// address supplies every location value. sName2 takes the
										// freeform text, not the contact's name.
										sFreeform = pRow[Database.Contacts.Fields.GetAddressFreeform(i)] as String;
										if (!String.IsNullOrWhiteSpace(sFreeform))
										{
											sName2 = sFreeform;
											sCompany2 = pRow["companyName"] as String;
											sStreet = pRow[Database.Contacts.Fields.GetAddressStreet(i)] as String;
											sCity = pRow[Database.Contacts.Fields.GetAddressCity(i)] as String;
											sState = pRow[Database.Contacts.Fields.GetAddressState(i)] as String;
											sZip = pRow[Database.Contacts.Fields.GetAddressZipCode(i)] as String;
											sCountry = pRow[Database.Contacts.Fields.GetAddressCountry(i)] as String;

											sMapFile = pRow[Database.Contacts.Fields.GetAddressMapFile(i)] as String;
											sMapFileOther = pRow[Database.Contacts.Fields.GetAddressMapFileOther(i)] as String;
											// The map type, latitude and longitude columns are
											// unboxed directly as long and double.
											lMapType = (long)pRow[Database.Contacts.Fields.GetAddressMapType(i)];

											dLatitude = (double)pRow[Database.Contacts.Fields.GetAddressLatitude(i)];
											dLongitude = (double)pRow[Database.Contacts.Fields.GetAddressLongitude(i)];

											break;
										}
									}
								}

								pLinkedContact = new LinkedContact(sName, lID);
							}
							else
							{
								pLinkedContact = new LinkedContact(sName);
							}
						}
					}
				}
				else if (!String.IsNullOrEmpty(sName))
				{
					pLinkedContact = new LinkedContact(sName);
				}

				// The same type filter as VisibleContacts, using the record's name and company.
				// With LinkType All, every entry passes.
				if (this.LinkType == ContactLinkType.All ||

				   (this.LinkType == ContactLinkType.NoSpecial &&
				   (this.IncludeAccounts || (Database.Contacts.IsAccount(sName, sCompany) == false)) &&
				   (this.IncludeProjects || (Database.Contacts.IsProject(sName, sCompany) == false))) 
				   ||

				   (this.LinkType == ContactLinkType.Accounts && Database.Contacts.IsAccount(sName, sCompany)) ||

				   (this.LinkType == ContactLinkType.Projects && Database.Contacts.IsProject(sName, sCompany)))
				{
					// Contains uses LinkedContact.Equals, so an entry with an ID already in the
					// list, or a zero-ID entry with the same name, is not added twice.
					if (pLinkedContact != null && false == _listContact.Contains(pLinkedContact))
					{
						_listContact.Add(pLinkedContact);
					}

					// Update the location to match the first contact in the list
					if (string.IsNullOrWhiteSpace(this.Location) && 
						!string.IsNullOrWhiteSpace(sFreeform) && AddLocationToLinkedContacts)
					{
						// Runs only while Location is still blank, so the first address found
						// during this call wins and later contacts do not overwrite it.
						this.Location = sFreeform;
						this.LocationName = sName2;
						this.LocationCompany = sCompany2;
						this.LocationStreet = sStreet;
						this.LocationCity = sCity;
						this.LocationState = sState;
						this.LocationZip = sZip;
						this.LocationCountry = sCountry;

						this.LocationMapType = (long)lMapType;
						this.LocationMapFile = sMapFile;

						this.LocationMapFileOther = sMapFileOther;
						this.LocationLatitude = (double)dLatitude;

						this.LocationLongitude = (double)dLongitude;
					}

					// This is raised for every accepted entry, including duplicates.
					// pLinkedContact is null when the ID had no database row, so no event is
					// raised for that case.
					if (this.ContactAdded != null && pLinkedContact != null)
					{
						// The args carry the entry's stored name and ID, along with the private
						// flag read for this position.
						this.ContactAdded(this, new ContactAddedArgs(pLinkedContact.Name, pLinkedContact.ID, bIsPrivate));
					}
				}
			}

			// Update the UI to show contacts if there are contacts
			this.Contacts = _listContact;
		}

		/// <summary>
		/// The clicked button's Tag holds the LinkedContact it belongs to. The entry is removed by
		/// reference comparison, not by Equals. A new collection is assigned so that
		/// OnContactsChanged runs.
		/// </summary>
		private void ButtonDeleteItem_Click(object sender, RoutedEventArgs e)
		{
			Button pButton = sender as Button;
			ObservableCollection<LinkedContact> _listContact = new ObservableCollection<LinkedContact>();

			if (pButton != null)
			{
				LinkedContact pContactToDelete = pButton.Tag as LinkedContact;

				if (pContactToDelete != null)
				{
					foreach (var pContact in this.Contacts)
					{
						if (pContact != pContactToDelete)
						{
							_listContact.Add(pContact);
						}
					}

					this.Contacts = _listContact;
				}
			}
		}

		/// <summary>
		/// Forwards the change notification from the static dependency-property callback to the
		/// instance.
		/// </summary>
		private static void OnContactsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as LinkContactEditControl).OnContactsChanged();
		}
		private void OnContactsChanged()
		{
			// Recomputes visibility and tells bindings that VisibleContacts may have changed.
			// VisibleContacts is computed on read, so it has no change of its own to report.
			this.VisibilityContactList = (this.Contacts != null && this.Contacts.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
			OnPropertyChanged("VisibleContacts");
		}

		private static void OnAddContactButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			LinkContactEditControl pCtl = d as LinkContactEditControl;
			if(pCtl != null)
			{
				pCtl.OnAddContactButtonChanged();
			}
		}
		private void OnAddContactButtonChanged()
		{
			if (this.AddContactButton != null)
			{
				// Removing the handler before adding it keeps a single handler when the same
				// button is assigned again.
				this.AddContactButton.Click -= new RoutedEventHandler(this.AddContactButton_Click);
				this.AddContactButton.Click += new RoutedEventHandler(this.AddContactButton_Click);
			}
		}

		private void AddContactButton_Click(object sender, RoutedEventArgs e)
		{
			// Runs the built-in add handler with the outside button as the sender.
			this.ButtonAddContact_Click(this.AddContactButton, e);
		}

		/// <summary>
		/// Reads the contact ID from the Tag of the TextBlock that contains the hyperlink, and uses
		/// 0 when the Tag is not a long. The link's Uri text is sent as the name. Marking the event
		/// handled stops it from routing further.
		/// </summary>
		private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			long lID = 0;

			TextBlock pTextBlock = null;

			Hyperlink pLink = sender as Hyperlink;
			if (pLink != null)
			{
				pTextBlock = pLink.Parent as TextBlock;
			}
			if (pTextBlock != null && pTextBlock.Tag is long)
			{
				lID = (long)pTextBlock.Tag;
			}

			if (this.LinkClicked != null)
			{
				this.LinkClicked(this, new LinkClickedArgs(lID, e.Uri.ToString()));
			}

			e.Handled = true;
		}
	}
}
