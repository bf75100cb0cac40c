/*
 * Manages the filtering, selection and deletion-progress behaviour of a record list page. Four
 * filter lists (categories, queries, contact-link IDs and contact-link names) are shared state:
 * IsFilterSet reads them and ClearFilter resets them. OnViewContactsSelected turns the selected
 * records into a contact-link filter stored in preferences. AddContactLinkIdsToSelection folds
 * ContactLinkIDList into a parameterized selection string. Multi-select toggling remembers the
 * list's earlier selection mode so it can be restored later.
 */
namespace QuaviRex.Pages
{
    using System;
    using System.Linq;
    using System.Data;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Collections.Generic;
    using QuaviRex.Database;
    using QuaviRex.Helpers;
    using QuaviRex.Options;
    using QuaviRex.Dialogs;
    using QuaviRex.Prefs;


    public abstract partial class BaseListPage : BasePage, IRecordDisplayListWithViewEdit
    {
        /// <summary>
        /// Keeps the base decision unless a view page is attached and the entry equals the one that
        /// view page would create, which is then rejected.
        /// </summary>
        protected override bool IsActionHistoryUsable(ActionHistory actionHistory)
        {
            bool bRet = base.IsActionHistoryUsable(actionHistory);
            if (ViewPage != null && actionHistory != null && actionHistory.Equals(ViewPage.CreateActionHistory()))
            {
                bRet = false;
            }
            return bRet;
        }

        void OnTopBarBack()
        {
            GoBackActionHistory();
        }

        /// <summary>
        /// Appends to the caller's list instead of replacing its contents, so options already in it
        /// are kept.
        /// </summary>
        void GetBackOptions(List<BaseOption<long>> listOptions)
        {
            listOptions.AddRange(ActionHistory.GetBackContextMenuOptions(PageRecordType));
        }

        /// <summary>
        /// Selects the first record only when no ListControl exists and records were found, so
        /// there is a current record without a list to click.
        /// </summary>
        protected virtual void OnSearchCompleted() 
        {
            Log.d(TAG, "OnSearchCompleted()");

            if (ListControl == null && RecordCount > 0)
            {
                CurrentIndex = 0;
            }
        }

        /// <summary>
        /// Picker pages never toggle. The first call saves the list's current mode as the mode to
        /// return to; if that mode is already Multiple, Extended is saved instead so that toggling
        /// off leaves Multiple. Example: the mode is Single, so the first call saves Single and
        /// sets Multiple, and the second call restores Single.
        /// </summary>
        void OnTopBarSelectMultiple()
        {
            if (IsPicker)
            {
                return;
            }

            Log.d(TAG, "OnTopBarSelectMultiple()");
            if (DefaultListSelectionMode == null)
            {
                if (ListControl.SelectionMode != SelectionMode.Multiple)
                {
                    DefaultListSelectionMode = ListControl.SelectionMode;
                }
                else
                {
                    DefaultListSelectionMode = SelectionMode.Extended;
                }
            }

            IsPickerMultiSelect = !IsPickerMultiSelect;
            ListControl.SelectionMode = IsPickerMultiSelect ? SelectionMode.Multiple : DefaultListSelectionMode.Value;
        }

        /// <summary>
        /// Handling the press on an already selected item stops it from reaching the list, so
        /// right-clicking inside a multi-row selection leaves that selection intact.
        /// </summary>
        protected void ListViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListViewItem listViewitem = sender as ListViewItem;
            if ((listViewitem != null) && listViewitem.IsSelected)
            {
                e.Handled = true;
            }
        }

        protected virtual void OnReportParameters(ReportHelper.ReportParameters reportParameters)
        {
        }

        protected virtual void ApplySpecialFilters(DataTable records)
        {
        }

        /// <summary>
        /// The row is looked up by ID to build readable text for the base handler. If no row is
        /// found, or the text is blank, the ID-only overload is used instead.
        /// </summary>
        protected override void OnRecordDeleted(BaseTable.RecordType recordType, long lID)
        {
            string sRecordDisplay = null;
            DataRow row = GetRecordRowByID(lID);
            if (row != null)
            {
                sRecordDisplay = ChangeLog.RecordToString(PageRecordType, lID, row);
            }
            if (!string.IsNullOrWhiteSpace(sRecordDisplay))
            {
                base.OnRecordDeleted(recordType, lID, sRecordDisplay);
            }
            else
            {
                base.OnRecordDeleted(recordType, lID);
            }

            // Counts each deletion while the progress dialog is open. Example: the third of five
            // records shows 3 and 5 in the message.
            if (DialogOnDeleteRecords != null)
            {
                OnDeleteRecordsIndex++;
                DialogOnDeleteRecords.Message = App.GetString("DeletingRecordXofY", OnDeleteRecordsIndex.ToString(), OnDeleteRecordsCount.ToString(), null);
            }
        }

        /// <summary>
        /// A null or empty list returns before the clear, so the current selection stays untouched.
        /// Otherwise the selection is replaced by the rows GetListItems returns.
        /// </summary>
        protected void SelectListItemsByID(List<long> listIds)
        {
            if (listIds == null || listIds.Count == 0)
            {
                return;
            }

            ListControl.SelectedItems.Clear();
            List<DataRowView> listDataRows = GetListItems(listIds);
            if (listDataRows != null && listDataRows.Count > 0)
            {
                foreach (DataRowView dataRowView in listDataRows)
                {
                    ListControl.SelectedItems.Add(dataRowView);
                }
            }
        }

        /// <summary>
        /// Wraps a single ID in a list so both overloads share one path.
        /// </summary>
        protected void SelectListItemsByID(long lID)
        {
            List<long> listIds = new List<long>();
            listIds.Add(lID);

            SelectListItemsByID(listIds);
        }

        protected void OnContactLinkFilterChanged()
        {
            Log.d(TAG, "OnContactLinkFilterChanged()");
        }

        /// <summary>
        /// Wraps the existing selection and adds one OR-ed placeholder per ID. Example: with "a=1",
        /// IDs 5 and 7 and IDField "id", the result is "(a=1) AND (id=? OR id=?)" and "5" and "7"
        /// are appended to the args. With a blank selection the result is just "(id=? OR id=?)".
        /// Args are appended in placeholder order, so listSelectionArgs must already hold the args
        /// for placeholders in the existing selection.
        /// </summary>
        protected void AddContactLinkIdsToSelection(ref string sSelection, List<string> listSelectionArgs)
        {
            if (ContactLinkIDList == null || ContactLinkIDList.Count == 0)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(IDField))
            {
                Log.e(TAG, "AddContactLinkIdsToSelection() failed, IDField must be set");
                return;
            }

            if (listSelectionArgs == null)
            {
                Log.e(TAG, "AddContactLinkIdsToSelection() failed, invalid listSelectionArgs");
                return;
            }

            // bFirst keeps " OR " from appearing before the first term.
            bool bFirst = true;
            string str = "(";
            if (!string.IsNullOrWhiteSpace(sSelection))
            {
                str = "(" + sSelection + ") AND (";
            }

            foreach (long lID in ContactLinkIDList)
            {
                if (bFirst == false)
                {
                    str += " OR ";
                }
                else
                {
                    bFirst = false;
                }

                str += IDField + "=?";
                listSelectionArgs.Add(lID.ToString());
            }
            str += ")";
            sSelection = str;
        }

        protected virtual void ConvertToRecordIDForViewContacts(List<long> listIds)
        {
        }

        /// <summary>
        /// Category and query filters are dropped first, so only the contact-link filter applies.
        /// The multi-selection is used when present; otherwise the single SelectedRecordID is used
        /// even if it is 0.
        /// </summary>
        protected virtual void OnViewContactsSelected()
        {
            Log.d(TAG, "OnViewContactsSelected()");
            CategoryFilterList = null;
            QueryFilterList = null;

            List<long> listIDs = new List<long>();
            if (this.SelectedRecordIDs != null && this.SelectedRecordIDs.Count > 0)
            {
                listIDs.AddRange(this.SelectedRecordIDs);
            }
            else
            {
                listIDs.Add(SelectedRecordID);
            }

            List<ContactsPrefs.ContactLinkFilterInfo> listFilter = new List<ContactsPrefs.ContactLinkFilterInfo>();
            // Subclasses may rewrite the IDs in place before each is tagged with this page's
            // record type.
            this.ConvertToRecordIDForViewContacts(listIDs);
            foreach(long lID in listIDs)
            {
                ContactsPrefs.ContactLinkFilterInfo filterInfo = new ContactsPrefs.ContactLinkFilterInfo();
                filterInfo.RecordType = this.PageRecordType;
                filterInfo.RecordID = lID;

                listFilter.Add(filterInfo);
            }

            this.Prefs.Contacts.ContactLinkFilter = ContactsPrefs.ToContactLinkFilterInfo(listFilter);


            // On any other page the Contacts window is opened. On the contact list page itself the
            // filter is applied in place.
            if (!(this is QuaviRex.Pages.ContactPages.ContactListPage))
            {
                App.CurrentApp.ShowMainWindow(App.AppWindow.Contacts, 0);
            }
            else
            {
                UpdateContactLinkFilter();
            }
        }

        protected virtual void UpdateContactLinkFilter()
        {
        }

        /// <summary>
        /// Gathers the distinct contact-link IDs stored in the selected rows' ContactLinkIDField as
        /// ';'-separated text. Example: rows holding "3;4" and "4;9" give 3, 4, 9. The method
        /// returns null when the field name is blank, nothing is selected, or no IDs are found.
        /// </summary>
        protected virtual List<long> GetContactLinkIdsSelected()
        {
            List<long> listIds = null;
            if (!string.IsNullOrWhiteSpace(ContactLinkIDField))
            {
                List<long> listRecordIDs = new List<long>();
                if (this.SelectedRecordIDs != null && this.SelectedRecordIDs.Count > 0)
                {
                    listRecordIDs.AddRange(this.SelectedRecordIDs);
                }
                else if (this.SelectedRecordID != 0)
                {
                    listRecordIDs.Add(this.SelectedRecordID);
                }

                bool bFirst = true;

                foreach (long lRecordID in listRecordIDs)
                {
                    DataRow dataRow = GetRecordRowByID(lRecordID);
                    if (dataRow != null)
                    {
                        if (bFirst)
                        {
                            bFirst = false;
                            // The column is checked only on the first row found; if it is missing,
                            // the loop stops before anything is added, so null is returned.
                            if (!dataRow.Table.Columns.Contains(ContactLinkIDField))
                            {
                                Log.e(TAG, "GetContactLinkIdsSelected() failed, GetRecords() did not retrieve the ContactLinkIDField (" + ContactLinkIDField + ")");
                                break;
                            }

                        }
                        // A non-string value becomes null through the cast and that row is
                        // skipped.
                        string sIDs = dataRow[ContactLinkIDField] as string;
                        if (!string.IsNullOrWhiteSpace(sIDs))
                        {
                            List<long> listIdsTmp = BaseTable.ToList<long>(sIDs, ';');
                            if (listIdsTmp != null && listIdsTmp.Count > 0)
                            {
                                foreach (long lID in listIdsTmp)
                                {
                                    if (listIds == null)
                                    {
                                        listIds = new List<long>();
                                    }

                                    if (!listIds.Contains(lID))
                                    {
                                        listIds.Add(lID);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return listIds;
        }

        /// <summary>
        /// Returns true only if a category that is in the new list but not in the old one is marked
        /// private. Blank names are ignored. Example: old Work and new Work plus Secret, where
        /// Secret is private, gives true. The check is skipped entirely when the page has no
        /// PrivateField.
        /// </summary>
        protected bool IsCategoryPrivate(List<string> listCategoriesOld, List<string> listCategoriesNew)
        {
            if (listCategoriesNew == null || listCategoriesNew.Count == 0)
            { return false; }
            if (string.IsNullOrWhiteSpace(PrivateField))
            { return false; }

            bool bPrivate = false;
            // Falls back to a fresh CategoryManager when the page has none.
            CategoryManager categoryManager = CategoryList;
            if (categoryManager == null)
            {
                categoryManager = new CategoryManager();
            }
            List<string> listCatNew = new List<string>();
            foreach(string sCat in listCategoriesNew)
            {
                if (!string.IsNullOrWhiteSpace(sCat))
                {
                    if (listCategoriesOld == null || !listCategoriesOld.Contains(sCat))
                    {
                        listCatNew.Add(sCat);
                    }
                }
            }

            foreach (string sCat in listCatNew)
            {
                // The "private" value is unboxed as long, so the stored value must be a long; only
                // 1 counts as private.
                if ((long)categoryManager.GetCategory(sCat)["private"] == 1)
                {
                    Log.d(TAG, "VerifyPrivate() Marking record as private, since category '" + sCat + "' is marked as private");
                    bPrivate = true;
                    break;
                }
            }

            return bPrivate;
        }

        /// <summary>
        /// True when any of the four filter lists has at least one entry.
        /// </summary>
        public virtual bool IsFilterSet
        {
            get
            {
                if ((CategoryFilterList != null && CategoryFilterList.Count > 0)
                    || (QueryFilterList != null && QueryFilterList.Count > 0)
                    || (ContactLinkIDList != null && ContactLinkIDList.Count > 0)
                    || (ContactLinkNameList != null && ContactLinkNameList.Count > 0))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Resets all four lists that IsFilterSet checks. It raises the visibility notification so
        /// the category filter display can update, and reloads only when bRefresh is set, letting
        /// callers batch further changes first.
        /// </summary>
        protected virtual void ClearFilter(bool bRefresh)
        {
            Log.d(TAG, "ClearFilter(" + bRefresh.ToString() + ")");
            CategoryFilterList = null;
            QueryFilterList = null;

            // contact filtering:
            ContactLinkIDList = null;
            ContactLinkNameList = null;

            OnPropertyChanged("CategoryFilterListVisibility");
            if (bRefresh)
            {
                RefreshList();
            }
        }

        /// <summary>
        /// The clear-search button resets the text and reloads only when automatic search is off.
        /// </summary>
        protected void TopBarOptionControlFull_ClearSearchClicked(object sender, RoutedEventArgs e)
        {
            if (!Prefs.General.AutomaticSearch)
            {
                ClearSearch();
            }
        }

        void ClearSearch()
        {
            SearchText = null;
            RefreshList();
        }

        /// <summary>
        /// Carries the IDs of the newly selected records to SelectionChangedHandler subscribers.
        /// </summary>
        public class SelectionChangedArgs
        {
            public List<long> SelectedIDs;
            public SelectionChangedArgs(List<long> listSelectedIds)
            {
                SelectedIDs = listSelectedIds;
            }
        };

        /// <summary>
        /// Wraps dropped data for conversion handlers.
        /// </summary>
        public class DropDataConverterArgs
        {
            public DropData Data;
            public DropDataConverterArgs(DropData data)
            {
                Data = data;
            }
        };

        public delegate void SelectionChangedHandler(object source, SelectionChangedArgs e);
        /// <summary>
        /// Returns a bool, so the handler can report whether it dealt with the dropped data.
        /// </summary>
        public delegate bool DropDataConverterHandler(object source, DropData data);
    }
}
