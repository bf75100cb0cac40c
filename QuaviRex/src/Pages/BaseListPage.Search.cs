/*
 * Routes keyboard, mouse and filter input on a list page into searching, selection, private-record
 * masking and layout sizing. Typed characters reach `SearchText` either directly in the search box
 * or through `BaseListPage_PreviewTextInput`. `OnSearchTextChanged` then waits 500 ms on a pool
 * thread and continues on `TaskSchedulerUI`, where it either jumps to a matching id or refreshes
 * the list. The handlers share `SearchText`, `LastSearchChange`, `LastTextInputEvent`,
 * `SelectedSearchID`/`2`/`3` and `SelectedRecordID`, so the order in which they set these values
 * matters. The category picker, the template swap for private masking and the splitter-driven
 * width percentage each feed their result back through `RefreshList` or the list control's
 * properties.
 */
using AWeberHelper;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Pages.CategoryPages;
using QuaviRex.Prefs;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using QuoteWerksHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using static QuaviRex.Database.BaseTable;

namespace QuaviRex.Pages {
    public abstract partial class BaseListPage : BasePage, IRecordDisplayListWithViewEdit {
        #region Search Handing
        /// <summary>
        /// Debounces searching: each call stamps `LastSearchChange`, sleeps 500 ms off the UI
        /// thread and then continues on the UI scheduler. Only a continuation that finds at least
        /// 500 ms since the latest stamp refreshes, so a burst of typing yields one refresh.
        /// Example: keys at 0 ms and 300 ms; the first continuation runs near 500 ms, sees about
        /// 200 ms elapsed and only logs; the second runs near 800 ms, sees about 500 ms and
        /// refreshes.
        /// </summary>
        protected virtual void OnSearchTextChanged() {
            bool bRunSearch = false;
            // Typing clears this flag; only the Return key in `BaseListPage_PreviewKeyDown` sets
            // it back to true.
            ManualSearchActivated = false;
            // With automatic search off, only the view page's highlight follows the text, and the
            // list waits for Return.
            if (!Prefs.General.AutomaticSearch) {
                HighlightSearchText();
                return;
            }
            // A text of exactly one character is not debounced here, which leaves it to the
            // single-key tap path in `BaseListPage_PreviewTextInput`; null, empty and longer texts
            // all start the wait.
            if (SearchText == null || SearchText.Length != 1) {
                LastSearchChange = DateTime.Now;
                bRunSearch = true;
                // The sleep runs on a pool thread so the UI keeps responding; the continuation
                // goes back through `TaskSchedulerUI` because it touches controls.
                Task.Run(() => {
                    Thread.Sleep(500);
                }).ContinueWith((T) => {
                    // If the page is not loaded yet, this change is dropped unless 10 seconds or
                    // more have passed since the last change, in which case the whole debounce is
                    // started again.
                    if (!IsLoaded) {
                        Log.d(TAG, "OnSearchTextChanged() Ignoring, IsLoaded is false");
                        if ((DateTime.Now - LastSearchChange).TotalMilliseconds >= 10000) {
                            Log.d(TAG, "OnSearchTextChanged() Searching again after waiting for load");
                            OnSearchTextChanged();
                        }
                        return;
                    }
                    // Jump-to mode moves the selection instead of filtering: it needs non-blank
                    // text and an id field, selects the id returned by `GetJumpToID`, scrolls to
                    // it and returns without refreshing.
                    if (!String.IsNullOrWhiteSpace(SearchText) && Prefs.General.SearchResults == GeneralPrefs.SearchResultsOption.JumpTo && !String.IsNullOrWhiteSpace(IDField)) {
                        long lJumpToID = GetJumpToID();
                        // Zero or a negative id means no record matched the text.
                        if (lJumpToID > 0) {
                            Log.d(TAG, "OnSearchTextChanged() Jumping to id: " + lJumpToID);
                            if (ListControl != null) ListControl.SelectedValue = lJumpToID;
                            ScrollToSelectedIndex();
                        }
                        else {
                            Log.d(TAG, "OnSearchTextChanged() JumpToID failed to find relevant id with this character (" + SearchText + ")");
                        }
                        // Refreshes the view page's highlight to the current text even when no
                        // record was found.
                        if (bRunSearch || !String.IsNullOrEmpty(ViewPage.SearchText)) HighlightSearchText();
                        return;
                    }
                    if (bRunSearch || !String.IsNullOrEmpty(ViewPage.SearchText)) HighlightSearchText();
                    // Measured from the most recent change, not from this call, so any later
                    // keystroke makes this value small and stops this continuation.
                    long milliseconds = (long)(DateTime.Now - LastSearchChange).TotalMilliseconds;
                    if (milliseconds >= 500) {
                        Log.d(TAG, "OnSearchTextChanged() Timer");
                        // For tables larger than 10,000 rows, sets
                        // `SkipNextRecordSelectionOnRefresh` before refreshing; the Return key
                        // path uses the same threshold.
                        if (RecordTable != null && 10000 < RecordTable.Rows.Count) {
                            SkipNextRecordSelectionOnRefresh = true;
                        }
                        RefreshList();
                        return;
                    }
                    // A continuation that was overtaken by later typing ends here without
                    // refreshing.
                    Log.d(TAG, "OnSearchTextChanged() Waiting on user to stop typing (" + milliseconds + " ms)");
                }, TaskSchedulerUI);
            }
        }
        /// <summary>
        /// Sends `HighlightText` rather than `SearchText` to the view page, and does nothing when
        /// no view page is attached.
        /// </summary>
        private void HighlightSearchText() {
            if (ViewPage != null) {
                ViewPage.SearchText = HighlightText;
            }
        }
        /// <summary>
        /// Escape, carriage return, line feed and Tab arrive as text input; they are treated as
        /// commands, not as search characters. Null or empty text is not special.
        /// </summary>
        private bool IsSearchTextSpecial(string sText) {
            if (String.IsNullOrEmpty(sText)) return false;
            if (sText == "\x1B") return true;
            if (sText == "\r" || sText == "\n") return true;
            if (sText == "\t") return true;
            return false;
        }
        /// <summary>
        /// Turns typing anywhere on the page into search input. Keys typed in another text box are
        /// left to that box. Keys typed while focus is elsewhere start or extend the search text.
        /// Escape, Tab and Enter are then handled as commands, and an Escape still unhandled after
        /// that clears a group filter or leaves multi-select mode.
        /// </summary>
        private void BaseListPage_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Uses the keyboard focus when the page's focus scope reports no focused element.
            IInputElement oFocusedElement = FocusManager.GetFocusedElement(this);
            if (oFocusedElement == null) {
                oFocusedElement = Keyboard.FocusedElement;
            }
            // Typing in any other text box or rich text box must not be taken over; only the
            // search box itself goes on to the checks below.
            if (oFocusedElement is TextBox || oFocusedElement is RichTextBox) {
                if (SearchControl == null || !SearchControl.IsFocusedSearchText) {
                    return;
                }
            }
            Log.d(TAG, "BaseListPage_PreviewTextInput: " + e.Text);
            // The type-ahead branch applies only when focus is outside the search box, the text is
            // a plain character, and the page is neither in mini mode nor using a title-bar
            // search.
            if (SearchControl != null && !SearchControl.IsFocusedSearchText && !IsSearchTextSpecial(e.Text) && !IsMiniMode && !UseSearchInTitlebar) {
                //Only pay attention if we don't have focus on the search text
                double milliseconds = LastTextInputEvent == DateTime.MinValue ? Double.MaxValue : (DateTime.Now - LastTextInputEvent).TotalMilliseconds;
                // A key pressed after more than 500 ms of quiet, while the search box is hidden,
                // replaces the text and acts as a tap. If the text is still that single character
                // 500 ms later, the list jumps to the next row whose sort value starts with it.
                // Example: pressing "m" selects the next row beginning with "M"; pressing it again
                // after a pause moves on to the following one.
                if (milliseconds > 500 && SearchVisibility == Visibility.Collapsed) {
                    SearchText = e.Text;
                    Task.Run(() => {
                        Thread.Sleep(500);
                        // Reads `SearchText` from the pool thread; any further key within the 500
                        // ms makes the text longer and cancels the tap.
                        if (SearchText != null && SearchText.Length == 1) {
                            return true;
                        }
                        return false;
                    }).ContinueWith(T => {
                        if (T.Result == true) {
                            FindNextRecordWithSearchTap();
                        }
                    }, TaskSchedulerUI);
                }
                else if (milliseconds > 0) {
                    if (SearchText != null) {
                        SearchText += e.Text;
                    }
                    else {
                        SearchText = e.Text;
                    }
                    Log.d(TAG, "BaseListPage_PreviewTextInput() Focusing on search due to keyboard input");
                    SearchControl.FocusOnSearch();
                }
                // Stamped for every key taken here, so the next key's gap is measured from this
                // one. Marking the event handled keeps the character out of the focused control.
                LastTextInputEvent = DateTime.Now;
                e.Handled = true;
            }
            // The command keys below are checked whether or not the type-ahead branch ran above.
            if (SearchControl != null && !IsMiniMode) {
                if (e.Text == "\x1B") { //Escape, Actually that would require the browser to catch it first
                    // Escape clears the search and returns focus to the list. While the
                    // suggestions popup is open, Escape is left for the popup instead.
                    if (SearchControl.IsFocusedSearchText || !String.IsNullOrEmpty(SearchText)) {
                        if (!SearchControl.IsSuggestionsVisible) {
                            SearchText = null;
                            e.Handled = true;
                            FocusOnList();
                            return;
                        }
                    }
                }
                // Tab cycles the search target; with Shift held, `NextSearchField2` cycles the
                // second option list instead of the first.
                if (e.Text == "\t") {
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) {
                        //Next Search Field - Reverse order
                        NextSearchField2();
                    }
                    else {
                        //Next Search Field - Normal Order
                        NextSearchField();
                    }
                    return;
                }
                // Enter inside the search box runs a pending search when `RunSearchNextEnter` is
                // set and then clears that flag; otherwise it moves focus to the list.
                if (e.Text == "\r" || e.Text == "\n") { //Enter
                    if (SearchControl.IsFocusedSearchText) {
                        if (RunSearchNextEnter) {
                            Log.d(TAG, "BaseListPage_PreviewTextInput() Enter pressed in search");
                            RefreshList();
                            RunSearchNextEnter = false;
                        }
                        else {
                            e.Handled = true;
                            FocusOnList();
                            // In a single-select picker whose search left exactly one record,
                            // Enter picks that record and closes the picker window.
                            if (IsPicker && !IsPickerMultiSelect && RecordCount == 1 && !String.IsNullOrEmpty(SearchText)) {
                                //Select the only item returned since IsPicker and !IsPickerMultiSelect
                                Log.d(TAG, "OnSelectionChanged() Clearing SelectedRecordIDs - Picker and Search");
                                // The list is cleared first so the picker returns just the one id.
                                SelectedRecordIDs.Clear();
                                if (ListControl != null) {
                                    DataRowView drv = ListControl.Items[0] as DataRowView;
                                    if (drv != null)
                                        SelectedRecordIDs.Add((long)drv[IDField]);
                                }
                                ParentWindow?.Close();
                            }
                        }
                        return;
                    }
                }
            }
            // A second chance for Escape when nothing above handled it: first drop an active
            // contact link filter, otherwise leave multiple-selection mode in a list that is not a
            // picker.
            if (!e.Handled) {
                if (e.Text == "\x1B") { //Escape part 2, Browser may just sends without sending handled
                    if (ContactLinkIDList != null && 0 < ContactLinkIDList.Count) {
                        ClearFilter(true);
                        return;
                    }
                    if (ListControl != null && ListControl.SelectionMode == SelectionMode.Multiple && !IsPicker) {
                        OnTopBarSelectMultiple();
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Runs before the focused control sees the key.
        /// </summary>
        private void BaseListPage_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Delete in the list (not in a text box) deletes the selection where an edit page exists.
            if (e.Key == Key.Delete && EditPageUri != null && ListControl != null && ListControl.IsKeyboardFocusWithin && !(Keyboard.FocusedElement is TextBox)) {
                OnDeleteSelection();
                e.Handled = true;
                return;
            }
            // Ctrl+V in the list (not in a text box) pastes the clipboard into the list.
            if (e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control && ListControl != null && ListControl.IsKeyboardFocusWithin && !(Keyboard.FocusedElement is TextBox)) {
                PasteCommand.Execute(null);
                e.Handled = true;
                return;
            }
            if (SearchControl != null) {
                // Tab in the search box cycles the target. The modifiers must be exactly Shift to
                // switch to the second option list.
                if (SearchControl.IsFocusedSearchText && e.Key == Key.Tab && IsMiniMode == false) { //Tab for Search Target
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift) {
                        NextSearchField2();
                    }
                    else {
                        NextSearchField();
                    }
                    e.Handled = true;
                    return;
                }
                // With the search in the title bar, Escape clears the text and moves focus to the
                // list; marking it handled keeps it from also acting as back navigation.
                if (e.Key == Key.Escape && UseSearchInTitlebar) {
                    SearchText = null;
                    FocusOnList();  //Prevent back from running
                    e.Handled = true;
                    return;
                }
                // Return anywhere on the page forces an immediate refresh that bypasses the
                // debounce, and `ManualSearchActivated` marks that refresh as requested by the
                // user.
                if (e.Key == Key.Return) {
                    ManualSearchActivated = true;
                    if (RecordTable != null && 10000 < RecordTable.Rows.Count) {
                        SkipNextRecordSelectionOnRefresh = true;
                    }
                    RefreshList();
                }
            }
        }
        /// <summary>
        /// Hides the search box when it loses focus with blank text, unless the pointer is over the
        /// search control, for example on its buttons. `BeginInvoke` defers the check until the
        /// current focus change has been processed.
        /// </summary>
        private void TextBoxSearchControl_LostFocus(object sender, RoutedEventArgs e) {
            if (SearchControl != null && !SearchControl.IsMouseOver) {
                Dispatcher.BeginInvoke(new Action(() => {
                    if (String.IsNullOrWhiteSpace(SearchText)) {
                        SearchVisibility = Visibility.Collapsed;
                    }
                }));
            }
        }
        /// <summary>
        /// These setters are the only places in this code where a search target changes; the
        /// `NextSearchField` methods all end in one of them.
        /// </summary>
        protected void OnSearchField(long lSearchID) {
            SelectedSearchID = lSearchID;
        }
        protected void OnSearchField2(long lSearchID2) {
            SelectedSearchID2 = lSearchID2;
        }
        protected void OnSearchField3(long lSearchID3) {
            SelectedSearchID3 = lSearchID3;
        }
        /// <summary>
        /// Does nothing unless the parent window is active, so a background window does not take
        /// focus. It prefers the selected row's container so arrow keys carry on from the
        /// selection, and falls back to the list itself when nothing is selected or the row has no
        /// generated container.
        /// </summary>
        protected void FocusOnList() {
            if (ParentWindow == null || !ParentWindow.IsActive) return;
            if (ListControl != null) {
                Log.d(TAG, "FocusOnList()");
                if (ListControl.SelectedIndex >= 0) {
                    ListViewItem lvItem = ListControl.ItemContainerGenerator.ContainerFromIndex(ListControl.SelectedIndex) as ListViewItem;
                    if (lvItem != null) {
                        lvItem.Focus();
                    }
                    else {
                        ListControl.Focus();
                    }
                }
                else {
                    ListControl.Focus();
                }
            }
        }
        /// <summary>
        /// Type-ahead on the sort column: starting just after the current selection, it finds the
        /// first row whose `FIELD_SORTDATA` text starts with `SearchText`, ignoring case, and wraps
        /// to the top. It needs a sort field, that column and non-empty text. Example: five rows,
        /// selection at index 3, and only index 1 matching; the scan checks 4, then 0 and 1, and
        /// picks 1.
        /// </summary>
        protected void FindNextRecordWithSearchTap() {
            if (ListControl == null) return;
            if (String.IsNullOrEmpty(SelectedSortField)) return;
            if (!RecordTable.Columns.Contains(FIELD_SORTDATA)) return;
            if (String.IsNullOrEmpty(SearchText)) return;
            Log.d(TAG, "FindNextRecordWithSearchTap()");
            int listIter = 0;
            int currentIndex = ListControl.SelectedIndex;
            // The scan is bounded by `RecordCount`; a missing or out-of-range selection restarts
            // it at row 0.
            int maxIndex = (int)RecordCount;
            if (currentIndex < 0) currentIndex = 0;
            if (currentIndex >= maxIndex) currentIndex = 0;
            int index = RecordTable.Columns.IndexOf(FIELD_SORTDATA);
            object o = null;
            long lFoundIndex = -1;
            //Find next
            if (lFoundIndex == -1) {
                // First pass covers the rows after the current one.
                listIter = currentIndex + 1;
                while (listIter < maxIndex) {
                    o = RecordTable.Rows[listIter][index];
                    if (o != null && o.ToString().StartsWith(SearchText, StringComparison.InvariantCultureIgnoreCase)) {
                        lFoundIndex = listIter;
                        break;
                    }
                    listIter++;
                }
            }
            //Find next starting from top
            if (lFoundIndex == -1) {
                // Second pass covers the rows above the current one; the current row is never
                // rechecked, so if only it matches, nothing moves.
                listIter = 0;
                while (listIter < currentIndex) {
                    o = RecordTable.Rows[listIter][index];
                    if (o != null && o.ToString().StartsWith(SearchText, StringComparison.InvariantCultureIgnoreCase)) {
                        lFoundIndex = listIter;
                        break;
                    }
                    listIter++;
                }
            }
            //Found
            if (lFoundIndex != -1) {
                // Pickers only scroll, so a tap does not select a record in them.
                if (!IsPicker) {
                    ListControl.SelectedIndex = (int)lFoundIndex;
                }
                ListControl.ScrollIntoView(ListControl.Items[(int)lFoundIndex]);
            }
        }
        /// <summary>
        /// Advances the first search target to the next option in the top bar's search field combo,
        /// wrapping at the end. It needs at least two options. An id that is not in the list counts
        /// as index 0, so the choice moves to index 1. Example: ids 10, 20, 30 with 30 current
        /// gives index 2, then 3, which wraps to 0 and picks 10.
        /// </summary>
        protected void NextSearchField() {
            if (IsMiniMode) return;
            TopBarComboOption option = TopBarHelper.GetOption(TopBarHelper.TOPBAR_ID_SEARCH_FIELD) as TopBarComboOption;
            if (option != null && option.Options.Count >= 2) {
                int nSelectedIndex = -1;
                int count = option.Options.Count;
                for (int iter = 0; iter < count; iter++) {
                    if (option.Options[iter].ID == SelectedSearchID) {
                        nSelectedIndex = iter;
                        break;
                    }
                }
                if (nSelectedIndex < 0) nSelectedIndex = 0;
                nSelectedIndex++;
                if (nSelectedIndex >= option.Options.Count) nSelectedIndex = 0;
                TopBarComboOption.Option o = option.Options[nSelectedIndex];
                if (o != null) {
                    OnSearchField(o.ID);
                }
            }
        }
        /// <summary>
        /// Cycles the second search target through `GetSearchOptions2` the same way. A single
        /// option is accepted here: its index goes 0, 1, then wraps back to 0, so the same value is
        /// set again.
        /// </summary>
        protected void NextSearchField2() {
            if (IsMiniMode) return;
            List<BaseOption<long>> lSearchOptions2 = GetSearchOptions2();
            if (lSearchOptions2 != null && 0 < lSearchOptions2.Count) {
                int nSelectedIndex = -1;
                int count = lSearchOptions2.Count;
                for (int iter = 0; iter < count; iter++) {
                    if (lSearchOptions2[iter].Value == SelectedSearchID2) {
                        nSelectedIndex = iter;
                        break;
                    }
                }
                if (nSelectedIndex < 0) nSelectedIndex = 0;
                nSelectedIndex++;
                if (nSelectedIndex >= lSearchOptions2.Count) nSelectedIndex = 0;
                OnSearchField2(lSearchOptions2[nSelectedIndex].Value);
            }
        }
        /// <summary>
        /// Cycles the third search target through `GetSearchOptions3` with the same wrap rule as
        /// the second.
        /// </summary>
        protected void NextSearchField3() {
            if (IsMiniMode) return;
            List<BaseOption<long>> lSearchOptions3 = GetSearchOptions3();
            if (lSearchOptions3 != null && 0 < lSearchOptions3.Count) {
                int nSelectedIndex = -1;
                int count = lSearchOptions3.Count;
                for (int iter = 0; iter < count; iter++) {
                    if (lSearchOptions3[iter].Value == SelectedSearchID3) {
                        nSelectedIndex = iter;
                        break;
                    }
                }
                if (nSelectedIndex < 0) nSelectedIndex = 0;
                nSelectedIndex++;
                if (nSelectedIndex >= lSearchOptions3.Count) nSelectedIndex = 0;
                OnSearchField3(lSearchOptions3[nSelectedIndex].Value);
            }
        }
        private void SearchControl_SearchTargetClicked(object sender, RoutedEventArgs e) {
            NextSearchField();
        }
        private void SearchControl_SearchTarget2Clicked(object sender, RoutedEventArgs e) {
            NextSearchField2();
        }
        private void SearchControl_SearchTarget3Clicked(object sender, RoutedEventArgs e) {
            NextSearchField3();
        }
        /// <summary>
        /// Up arrow from the search box wraps to the last row, and down arrow goes to the first.
        /// Focus moves only when that row's container has been generated.
        /// </summary>
        private void SearchControl_UpArrowPressed(object sender, RoutedEventArgs e) {
            if (ListControl == null) return;
            ListControl.SelectedIndex = ListControl.Items.Count - 1;
            ListViewItem lvItem = ListControl.ItemContainerGenerator.ContainerFromIndex(ListControl.SelectedIndex) as ListViewItem;
            if (lvItem != null) {
                lvItem.Focus();
            }
        }
        private void SearchControl_DownArrowPressed(object sender, RoutedEventArgs e) {
            if (ListControl == null) return;
            ListControl.SelectedIndex = 0;
            ListViewItem lvItem = ListControl.ItemContainerGenerator.ContainerFromIndex(ListControl.SelectedIndex) as ListViewItem;
            if (lvItem != null) {
                lvItem.Focus();
            }
        }
        /// <summary>
        /// Clicking clear when the text is already blank also turns off
        /// `LaunchListInSearchModeOverrides`. When there was text, it clears the text and refreshes
        /// the list.
        /// </summary>
        private void SearchControl_ClearSearchClicked(object sender, RoutedEventArgs e) {
            bool bCleared = String.IsNullOrWhiteSpace(SearchText);
            Log.d(TAG, "SearchControl_ClearSearchClicked()");
            if (bCleared) LaunchListInSearchModeOverrides = false;
            SearchText = null;
            FocusOnList();
            if (!bCleared) {
                //Only refresh the list if we had some search text, otherwise hitting the x with no text would render all records
                RefreshList();
            }
        }

        /// <summary>
        /// A double click opens a view dialog only in mini mode with view-on-selection; in every
        /// other case it edits the selected record.
        /// </summary>
        protected void Base_ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (IsMiniMode && OpenViewOnSelection) {
                ShowViewDialog(ViewPageUri, SelectedRecordID);
            }
            else {
                OnEditRecord(SelectedRecordID);
            }
        }

        /// <summary>
        /// As a preview handler, this runs before the list changes its selection, so the flags set
        /// here steer the selection handling that follows. Single-select pickers arm a close after
        /// the change. Other lists skip clicks on buttons or check boxes inside the row.
        /// </summary>
        protected void Base_ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            //This gets flagged after PreviewMouseRightButtonDown
            SelectionChangedDueToClick = true;
            if (IsPicker) {
                //If we are picker, close because of Selection
                if (!IsPickerMultiSelect) {
                    //Signal close after selection changes
                    CloseOnSelectionChanged = true;
                }
            }
            else {
                //If not a picker, clicks on delete should ignore and allow all subsequent logic to not cause issues
                if (!IsMouseOverInteractable()) {
                    // The id is read straight from the clicked row, so the dialogs opened below
                    // use that record even before the list updates its selection.
                    ListViewItem lvItem = sender as ListViewItem;
                    DataRowView drv = lvItem.Content as DataRowView;
                    bool bPrivate = false;
                    if (drv != null) {
                        DataRow row = drv.Row;
                        SelectedRecordID = (long)row[IDField];
                        bPrivate = IsPrivate(row);
                    }
                    // When the clicked record is already shown in the view during a search, the
                    // view is added to the action history unless it is already on top of it.
                    if (ViewPage != null && !String.IsNullOrWhiteSpace(SearchText) && SelectedRecordID == ViewPage.RecordID && !ActionHistory.IsTopOfBack(ViewPage.CreateActionHistory())) {
                        //If the search changed and only one result, this may not be entered into the history
                        ViewPage.AddViewToActionHistory();
                    }
                    // Clicking a private record while masking is on asks to reveal it. If masking
                    // is still active afterwards, the click goes no further and the record is not
                    // opened.
                    if (App.CurrentApp.MaskPrivateActive) {
                        if (bPrivate) {
                            Log.d(TAG, "Base_ListViewItem_PreviewMouseLeftButtonDown() skipped, record is private and masking private");
                            App.CurrentApp.ShowPrivate(true, ParentWindow);
                            if (App.CurrentApp.MaskPrivateActive) {
                                return;
                            }
                        }
                    }
                    // The branches are tried in order: floating with view-on-selection, then mini
                    // mode or dashboard, then a repeat click in a floating list. Dialogs open
                    // through `BeginInvoke` so they appear after the mouse event and the selection
                    // change finish.
                    if (IsFloating && OpenViewOnSelection) {
                        //First: we behave like mini mode, if view info
                        Dispatcher.BeginInvoke(new Action(() => {
                            ShowViewDialog(ViewPageUri, SelectedRecordID);
                        }));
                        return;
                    }
                    // A floating page that reaches this branch falls through to the repeat-click
                    // check below.
                    if (IsMiniMode || IsDashboard) {
                        //Second: We behave like mini mode, if view on selection and not edit on selection
                        if (!IsFloating) {
                            if (OpenViewOnSelection) {
                                Dispatcher.BeginInvoke(new Action(() => {
                                    ShowViewDialog(ViewPageUri, SelectedRecordID);
                                }));
                                return;
                            }
                            else {
                                Dispatcher.BeginInvoke(new Action(() => {
                                    OnEditRecord(SelectedRecordID);
                                }));
                                return;
                            }
                        }
                    }
                    //Third: We are in a floating list view and want to edit selected record if selected again
                    if (lvItem != null && lvItem.IsSelected && IsFloating) {
                        Dispatcher.BeginInvoke(new Action(() => {
                            OnEditRecord(SelectedRecordID);
                        }));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The private field is read as a long, and only the value 1 counts as private. Without a
        /// private field, no record is private.
        /// </summary>
        protected virtual bool IsPrivate(DataRow record) {
            bool bPrivate = false;
            if (!string.IsNullOrEmpty(PrivateField)) {
                bPrivate = (long)record[PrivateField] == 1;
            }
            return bPrivate;
        }

        /// <summary>
        /// Walks up from the element under the mouse, taking the templated parent when the logical
        /// parent is missing, until it meets a `Button` or `CheckBox`. The walk also stops at an
        /// ancestor that is not a `FrameworkElement`.
        /// </summary>
        protected bool IsMouseOverInteractable() {
            bool bInteractableClicked = false;
            FrameworkElement fe = Mouse.DirectlyOver as FrameworkElement;
            while (fe != null) {
                if (fe is Button || fe is CheckBox) {
                    bInteractableClicked = true;
                    break;
                }
                if (fe.Parent == null && fe.TemplatedParent != null) {
                    fe = fe.TemplatedParent as FrameworkElement;
                }
                else {
                    fe = fe.Parent as FrameworkElement;
                }
            }
            return bInteractableClicked;
        }
        /// <summary>
        /// A floating list clears its search text whenever its window loses activation.
        /// </summary>
        private void ParentWindow_Deactivated(object sender, EventArgs e) {
            if (SearchControl != null && IsFloating) {
                //If focused on Floating list that appears from closing a dialog, we keep it focused for keyboard input
                SearchText = null; //Otherwise if we click on desktop or another window, we clear this out
            }
        }
        /// <summary>
        /// On reactivation, focus returns to the list so that typing reaches the type-ahead
        /// handler.
        /// </summary>
        private void ParentWindow_Activated(object sender, EventArgs e) {
            if (SearchControl != null && IsFloating) {
                FocusOnList();
            }
        }
        #endregion
        #region Category Filters
        /// <summary>
        /// Builds an SQL sort expression that puts unset times last: null and 0 both become
        /// `long.MaxValue`. Example: for 0, `max(0, ifnull(null, MAX))` gives MAX; for 42, `max(42,
        /// 42)` gives 42.
        /// </summary>
        protected string GetSortTimeFieldUnsetAtEnd(string sField) {
            return "max(ifnull(" + sField + ",0),ifnull(nullif(" + sField + ",0)," + long.MaxValue + "))";
        }
        /// <summary>
        /// Opens the category picker preloaded with the current categories, query filters and
        /// contact groups, each only where the page supports it. The result kinds exclude each
        /// other: categories clear queries and groups, a query filter clears categories and groups,
        /// and groups clear both and rewrite the saved group pref. After any result, query filters
        /// are rebuilt and the list refreshes.
        /// </summary>
        protected virtual void OnCategoryFilter() {
            Log.d(TAG, "OnCategoryFilter()");
            List<long> listGroupIds = null;
            if (GroupFilterSupported) {
                listGroupIds = new List<long>();
                // Seeds the picker only with the saved entries whose record type is `Contact`;
                // entries of other types are ignored.
                List<ContactsPrefs.ContactLinkFilterInfo> listLinkFilters = ContactsPrefs.ToContactLinkFilterInfo(Prefs.Contacts.ContactLinkFilter);
                if (listLinkFilters != null && 0 < listLinkFilters.Count) {
                    foreach (ContactsPrefs.ContactLinkFilterInfo info in listLinkFilters) {
                        if (info.RecordType == RecordType.Contact) {
                            listGroupIds.Add(info.RecordID);
                        }
                    }
                }
            }
            CategoryManager pickerCategoryManager = new CategoryManager();
            bool bMultiSelect = Prefs.Categories.FilterMultiSelect;
            // With multi-select off, the picker is asked to apply a single choice immediately.
            bool bSingleSelectImmediate = !bMultiSelect;
            CategoryListPage.ShowCategoryPicker(ParentWindow, Utility.ListToString(CategoryFilterList, ";"), bMultiSelect, bMultiSelect, pickerCategoryManager, true, true, true, result => {
                if (result.IsCategory) {
                    // An empty category string is turned into null before splitting.
                    CategoryFilterList = Utility.StringToList(!String.IsNullOrEmpty(result.CategoryList) ? result.CategoryList : null, ";");
                    QueryFilterList = null;
                    ContactLinkIDList = null;
                    ContactLinkNameList = null;
                    Prefs.Contacts.ContactLinkFilter = null;
                }
                else if (result.IsFilter) {
                    QueryFilterList = ToList<long>(!String.IsNullOrEmpty(result.FilterList) ? result.FilterList : null);
                    CategoryFilterList = null;
                    ContactLinkIDList = null;
                    ContactLinkNameList = null;
                    Prefs.Contacts.ContactLinkFilter = null;
                }
                else if (result.IsGroup) {
                    ContactLinkIDList = null;
                    ContactLinkNameList = null;
                    QueryFilterList = null;
                    CategoryFilterList = null;
                    // Each picked group id is stored as a contact entry in the pref.
                    // `UpdateContactLinkFilter` runs after the pref has been written or cleared.
                    if (!String.IsNullOrEmpty(result.GroupList)) {
                        listGroupIds = ToList<long>(result.GroupList);
                        List<ContactsPrefs.ContactLinkFilterInfo> listLinkFilters = new List<ContactsPrefs.ContactLinkFilterInfo>();
                        foreach (long id in listGroupIds) {
                            listLinkFilters.Add(new ContactsPrefs.ContactLinkFilterInfo(RecordType.Contact, id));
                        }
                        Prefs.Contacts.ContactLinkFilter = ContactsPrefs.ToContactLinkFilterInfo(listLinkFilters);
                    }
                    else {
                        Prefs.Contacts.ContactLinkFilter = null;
                    }
                    UpdateContactLinkFilter();
                }
                //Rebuild database of query ids (will take some time!)
                RebuildQueryFilters();
                //Refresh the main database
                RefreshList();
                // Tells bindings that the category filter's visibility may have changed.
                OnPropertyChanged("CategoryFilterListVisibility");
            }, null, QueryFilterSupported, NormalizeList(QueryFilterList), bSingleSelectImmediate, PageRecordType, GroupFilterSupported, NormalizeList(listGroupIds));
        }
        private void CategoryFilterButton_Click(object sender, RoutedEventArgs e) {
            OnCategoryFilter();
        }
        #endregion
        #region Selection Changed, etc
        /// <summary>
        /// In a multi-select picker, adds every item to the selection. A single-select picker
        /// closes its window instead, and any other list does nothing.
        /// </summary>
        protected void OnSelectAll() {
            if (ListControl == null) return;
            if (!IsPicker || !IsPickerMultiSelect) {
                if (IsPicker) ParentWindow.Close();
                return;
            }
            foreach (object o in ListControl.Items) {
                ListControl.SelectedItems.Add(o);
            }
        }
        protected void OnSelectNone() {
            ClearSelection();
        }
        /// <summary>
        /// Only multi-select pickers are cleared here; `DeselectAll` below clears the selection in
        /// any list.
        /// </summary>
        public void ClearSelection() {
            if (!IsPicker || !IsPickerMultiSelect) return;
            if (ListControl == null) return;
            ListControl.SelectedItems.Clear();
        }
        /// <summary>
        /// 1 selects details and 2 selects brief; any other value leaves the setting as it is.
        /// </summary>
        protected void OnShowMiniMode(int iSelection) {
            switch (iSelection) {
                case 1: //Details
                    ShowMiniModeData = true;
                    break;
                case 2: //Brief
                    ShowMiniModeData = false;
                    break;
            }
        }
        /// <summary>
        /// Always scrolls the selected item into view. It then forces a layout pass and aligns the
        /// item to the top, unless the list has 2000 or more items and a nonzero group-by is set,
        /// in which case that step is skipped.
        /// </summary>
        protected void ScrollToSelectedIndex() {
            if (ListControl == null) return;
            if (ListControl.SelectedIndex >= 0) {
                Log.d(TAG, "ScrollToSelectedIndex() " + ListControl.SelectedIndex);
                object t = ListControl.Items[ListControl.SelectedIndex];
                if (t != null) {
                    LogItem(t as DataRowView);
                    Log.d(TAG, "ScrollToSelectedIndex() ScrollIntoView()");
                    ListControl.ScrollIntoView(t);
                    if (ListControl.Items.Count < 2000 || SelectedGroupByID == 0) {
                        Log.d(TAG, "ScrollToSelectedIndex() UpdateLayout()");
                        ListControl.UpdateLayout();
                        Log.d(TAG, "ScrollToSelectedIndex() ScrollIntoViewTop()");
                        ListControl.ScrollIntoViewTop(t);
                    }
                    Log.d(TAG, "ScrollToSelectedIndex() Done");
                }
                else {
                    Log.e(TAG, "ScrollToSelectedIndex() failed, invalid item");
                }
            }
        }
        /// <summary>
        /// Scans the displayed items in order, comparing `IDField` as a long. Returns null when
        /// there is no match, no id field or no list.
        /// </summary>
        protected DataRowView FindViewByID(long lID) {
            if (String.IsNullOrWhiteSpace(IDField)) return null;
            if (ListControl == null) return null;
            DataRowView drv = null;
            foreach (DataRowView oItem in ListControl.Items) {
                if (oItem != null) {
                    DataRow row = oItem.Row;
                    if (lID == (long)row[IDField]) {
                        drv = oItem;
                        break;
                    }
                }
            }
            return drv;
        }
        /// <summary>
        /// Logs every column of the row as `[name=value]`, writing "null" for a null value.
        /// </summary>
        protected virtual void LogItem(DataRowView item) {
            if (item == null) {
                Log.d(TAG, "LogItem() return is null");
                return;
            }
            StringBuilder s = new StringBuilder();
            DataRow row = item.Row;
            foreach (DataColumn c in row.Table.Columns) {
                object o = row[c];
                var tStr = o != null ? o.ToString() : "null";
                s.Append("[" + c.ColumnName + "=" + tStr + "] ");
            }
            Log.d(TAG, "LogItem() " + s);
        }
        #endregion
        #region MaskPrivate View
        /// <summary>
        /// While masking is active, switches the list to `PrivateDataTemplteSelector`. The list's
        /// own template and selector are saved only when nothing is saved yet, so repeated calls do
        /// not overwrite them with the private selector. When masking is off, whichever was saved
        /// is restored, with the template preferred.
        /// </summary>
        private void UpdateListControlTemplateForMaskPrivate() {
            if (PrivateDataTemplteSelector == null) return;
            if (ListControl == null) return;
            if (App.CurrentApp.MaskPrivateActive) {
                if (NonPrivateDataTemplate == null && NonPrivateDataTemplateSelector == null) {
                    NonPrivateDataTemplate = ListControl.ItemTemplate;
                    NonPrivateDataTemplateSelector = ListControl.ItemTemplateSelector;
                }
                ListControl.ItemTemplate = null;
                ListControl.ItemTemplateSelector = PrivateDataTemplteSelector;
            }
            else {
                if (NonPrivateDataTemplate != null) {
                    ListControl.ItemTemplateSelector = null;
                    ListControl.ItemTemplate = NonPrivateDataTemplate;
                }
                else if (NonPrivateDataTemplateSelector != null) {
                    ListControl.ItemTemplate = null;
                    ListControl.ItemTemplateSelector = NonPrivateDataTemplateSelector;
                }
            }
        }
        private void ButtonPrivateViewControl_Click(object sender, RoutedEventArgs e) {
            App.CurrentApp.ShowPrivate(true, ParentWindow);
        }
        /// <summary>
        /// Chooses a record to show when masking hides the current one. It takes the first
        /// non-private record among the selected items; failing that, it scans down from the first
        /// selected item and then up from just above it. Returns -1 when there are no fields, no
        /// items or no non-private row.
        /// </summary>
        private long FindNearestNonPrivateRecordID() {
            if (String.IsNullOrEmpty(IDField)) return -1;
            if (String.IsNullOrEmpty(PrivateField)) return -1;
            if (ListControl == null || ListControl.Items == null || ListControl.Items.Count == 0) return -1;
            long lRecordID = -1;
            if (lRecordID == -1 && ListControl.SelectedItems != null && ListControl.SelectedItems.Count > 0) {
                foreach (DataRowView drv in ListControl.SelectedItems) {
                    if ((long)drv[PrivateField] == 0) {
                        lRecordID = (long)drv[IDField];
                        break;
                    }
                }
            }
            if (lRecordID == -1) {
                int startIndex = 0;
                if (ListControl.SelectedItems != null && ListControl.SelectedItems.Count > 0) {
                    startIndex = ListControl.Items.IndexOf(ListControl.SelectedItems[0]);
                }
                if (startIndex < 0) startIndex = 0;
                for (int iIter = startIndex; iIter < ListControl.Items.Count; iIter++) {
                    DataRowView drv = (ListControl.Items[iIter] as DataRowView);
                    if (!IsPrivate(drv.Row)) {
                        lRecordID = (long)drv[IDField];
                        break;
                    }
                }
                if (lRecordID == -1) {
                    for (int iIter = startIndex - 1; iIter >= 0; iIter--) {
                        DataRowView drv = (ListControl.Items[iIter] as DataRowView);
                        if (!IsPrivate(drv.Row)) {
                            lRecordID = (long)drv[IDField];
                            break;
                        }
                    }
                }
            }
            return lRecordID;
        }
        #endregion
        /// <summary>
        /// A list-only page, or one without a view, hides the view pane and sets the list width to
        /// 0, but only when the view frame exists. Otherwise the width comes from the saved
        /// percent, clamped to 20–80 of `ActualWidth`, or from `WidthListOnly` when no percent is
        /// saved. Example: 1000 px wide with 90 saved clamps to 80, giving 800. Mini, floating and
        /// picker pages always get 0.
        /// </summary>
        private void UpdateListWidthForSettings() {
            //If we don't have access to the view, don't show it
            if (ShowListOnly || NoViewRecord) {
                if (ViewFrameControl != null) {
                    ViewFrameControl.Visibility = Visibility.Collapsed;
                    SetListWidth(0);
                    ClearRecordWidth();
                    return;
                }
            }
            double dWidthPerc = WidthListOnly;
            long widthOverGrid = ListViewWidthPercent;
            if (widthOverGrid > 0) {
                if (widthOverGrid < 20) widthOverGrid = 20;
                if (widthOverGrid > 80) widthOverGrid = 80;
                dWidthPerc = (ActualWidth * widthOverGrid / 100);
            }
            SetListWidth(IsMiniMode || IsFloating || IsPicker ? 0 : dWidthPerc);
        }
        /// <summary>
        /// Floating, picker, option manager and no-view pages get tighter margins. The list gets 10
        /// of top padding only when the parent dialog hides its own title bar.
        /// </summary>
        private void UpdateMarginsForSettings() {
            //If floating or picker, we don't need as much default margin for the ListView and Icon Bar.
            if (IsFloating || IsPicker || IsOptionManager || NoViewRecord) {
                if (ListControl != null) {
                    bool bListPageShowTitleBar = false;
                    if (ParentWindow != null && ParentWindow is DialogWindow) {
                        bListPageShowTitleBar = !((DialogWindow)ParentWindow).ShowTitleBar;
                    }
                    if (bListPageShowTitleBar) {
                        ListControl.Padding = new Thickness(0, 10, 0, 0);
                    }
                    else {
                        ListControl.Padding = new Thickness(0, 0, 0, 0);
                    }
                    if (UseRoundedCornersInMainSection) {
                        ListControl.Margin = (Thickness)FindResource("MarginListViewView"); //Was different in Explorer
                    }
                    else {
                        ListControl.Margin = new Thickness(0); //Was different in Explorer
                    }
                }
                if (TopBarControl != null) {
                    TopBarControl.Margin = new Thickness(0);
                }
                if (SearchControl != null) {
                    SearchControl.Margin = new Thickness(0);
                }
                if (CategoryFilterButton != null) {
                    CategoryFilterButton.Margin = new Thickness(0);
                }
            }
        }
        public void DeselectAll() {
            if (ListControl != null) {
                ListControl.SelectedItems.Clear();
            }
        }
        /// <summary>
        /// Attaches or detaches the width handler on the main splitter, and the height handler on
        /// the right-side splitter when that splitter exists.
        /// </summary>
        private void AddRemoveGridSplitterEvent(bool bAdd) {
            AddRemoveGridSplitterEvent(GridSplitterControl, bAdd, new EventHandler(GridSplitterControl_ColumnWidthChanged), null);
            if (GridSplitterRightSideControl != null) {
                AddRemoveGridSplitterEvent(GridSplitterRightSideControl, bAdd, null, new EventHandler(GridSplitterRightSideControl_RowHeightChanged));
            }
        }
        /// <summary>
        /// Converts a dragged column width into a whole percentage of the page width, truncated;
        /// `UpdateListWidthForSettings` later clamps and applies it. Example: 350 px of 1000 gives
        /// 35. A width equal to `WidthListOnly` is not stored.
        /// </summary>
        private void GridSplitterControl_ColumnWidthChanged(object sender, EventArgs e) {
            ColumnDefinition column = sender as ColumnDefinition;
            if (column != null) {
                if (column.Width.Value != WidthListOnly) {
                    long val = 0;
                    val = (long)((column.Width.Value * 100) / ActualWidth);
                    ListViewWidthPercent = val;
                }
            }
        }
    }
}
