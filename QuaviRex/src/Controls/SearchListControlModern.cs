/*
 * Wraps an autocomplete text box (TextBoxSearch) with a two-level popup menu for choosing search
 * fields, filter and ordering, and with key, clear and text events for the host page. Hosts set
 * the three option lists and the selected IDs through dependency properties. The change callbacks
 * raise PropertyChanged for the computed SearchMenuOptions, SearchMenuOptions2,
 * IsSearchMenuVisible and HintTextActual so bindings refresh. The menu button opens the first
 * popup, which has one entry per non-empty list; picking one sets SearchMenuMode, which picks the
 * list the second popup shows, and picking there stores that option's ID. Typed text flows from
 * the inner box into Text, which raises SearchTextChanged, and AddToMRU keeps a
 * semicolon-delimited recent-search list that feeds the box's suggestions.
 */
using QuaviRex.Helpers;
using QuaviRex.Pages;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace QuaviRex.Controls {
    public partial class SearchListControlModern : UserControl, INotifyPropertyChanged
    {
        private const string TAG = "SearchListControlModern";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Selects which of the three option lists the second popup shows; None means no list has
        /// been picked since the menu was last opened from the button.
        /// </summary>
        public enum SearchMenuType
        {
            None = 0,
            Fields = 1,
            Filter = 2,
            By = 3,
        }

        /// <summary>
        /// IDs of the top-level entries built by SearchMenuOptions; ContextMenuList_ItemSelected
        /// maps them back to the SearchMenuType whose numeric values they mirror.
        /// </summary>
        public const long SEARCH_OPTION_FIELDS = 1;
        public const long SEARCH_OPTION_FILTER = 2;
        public const long SEARCH_OPTION_BY = 3;

        public SearchListControlModern()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Changes to Text, whether set by the host or copied from the inner box in
        /// TextBoxSearch_TextChanged, run SearchChanged; as with any dependency property, setting
        /// an equal string again does not run the callback.
        /// </summary>
        private static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
                typeof(string), typeof(SearchListControlModern), new PropertyMetadata(null, SearchChanged));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Semicolon-delimited recent searches; every change is pushed to the inner box as its
        /// suggestion source by MRUListChanged, and AddToMRU rewrites the whole string.
        /// </summary>
        public static readonly DependencyProperty MRUListProperty = DependencyProperty.Register("MRUList",
              typeof(string), typeof(SearchListControlModern), new PropertyMetadata(null, MRUListChanged));
        public string MRUList
        {
            get { return (string)GetValue(MRUListProperty); }
            set { SetValue(MRUListProperty, value); }
        }

        /// <summary>
        /// Reads the inner box's dropdown state, the same flag the key handler checks before
        /// forwarding arrow, Enter and Escape keys.
        /// </summary>
        public bool IsSuggestionsVisible
        {
            get
            {
                return TextBoxSearch.IsSuggestionsVisible;
            }
        }

        /// <summary>
        /// Each read builds a new, empty ContextMenu.
        /// </summary>
        public ContextMenu SearchContextMenu
        {
            get
            {
                return new ContextMenu();
            }
        }

        /// <summary>
        /// Options for the Fields submenu; only assigning a different list runs
        /// OnSearchFieldsChanged, so adding items to the existing list in place does not refresh
        /// the computed menu properties.
        /// </summary>
        public static readonly DependencyProperty SearchFieldsProperty = DependencyProperty.Register("SearchFields",
            typeof(List<SearchMenuOption>), typeof(SearchListControlModern), new PropertyMetadata(null, OnSearchFieldsChanged));
        public List<SearchMenuOption> SearchFields
        {
            get { return (List<SearchMenuOption>)GetValue(SearchFieldsProperty); }
            set { SetValue(SearchFieldsProperty, value); }
        }

        /// <summary>
        /// Same pattern as SearchFields, for the Filter submenu.
        /// </summary>
        public static readonly DependencyProperty SearchFilterProperty = DependencyProperty.Register("SearchFilter",
           typeof(List<SearchMenuOption>), typeof(SearchListControlModern), new PropertyMetadata(null, OnSearchFilterChanged));
        public List<SearchMenuOption> SearchFilter
        {
            get { return (List<SearchMenuOption>)GetValue(SearchFilterProperty); }
            set { SetValue(SearchFilterProperty, value); }
        }

        /// <summary>
        /// Same pattern as SearchFields, for the By submenu.
        /// </summary>
        public static readonly DependencyProperty SearchByProperty = DependencyProperty.Register("SearchBy",
           typeof(List<SearchMenuOption>), typeof(SearchListControlModern), new PropertyMetadata(null, OnSearchByChanged));
        public List<SearchMenuOption> SearchBy
        {
            get { return (List<SearchMenuOption>)GetValue(SearchByProperty); }
            set { SetValue(SearchByProperty, value); }
        }

        /// <summary>
        /// Raw hint text; HintTextActual derives the displayed hint from it and is re-announced by
        /// OnHintTextChanged.
        /// </summary>
        public static readonly DependencyProperty HintTextProperty = DependencyProperty.Register("HintText",
            typeof(string), typeof(SearchListControlModern), new PropertyMetadata(null, OnHintTextChanged));
        public string HintText
        {
            get { return (string)GetValue(HintTextProperty); }
            set { SetValue(HintTextProperty, value); }
        }
        /// <summary>
        /// Falls back to the localized "Search" string when the hint is null or blank, then appends
        /// an ellipsis unless the text already ends with a period: "Find" gives "Find...", while
        /// "Find..." or "Done." stays as is.
        /// </summary>
        public string HintTextActual
        {
            get
            {
                string sText = (string)GetValue(HintTextProperty);
                if (string.IsNullOrWhiteSpace(sText))
                {
                    sText = App.GetString("Search");
                }
                if (sText != null && !sText.EndsWith(".")) sText += "...";
                return sText;
            }
        }

        /// <summary>
        /// Currently chosen option ID in each submenu, defaulting to 0; SearchMenuOptions matches
        /// these against option IDs to show the chosen name, and only SelectedSearchByID has a
        /// callback that re-announces SearchMenuOptions.
        /// </summary>
        public static readonly DependencyProperty SelectedSearchFieldsIDProperty = DependencyProperty.Register("SelectedSearchFieldsID",
            typeof(long), typeof(SearchListControlModern), new PropertyMetadata((long)0));
        public static readonly DependencyProperty SelectedSearchFilterIDProperty = DependencyProperty.Register("SelectedSearchFilterID",
            typeof(long), typeof(SearchListControlModern), new PropertyMetadata((long)0));
        public static readonly DependencyProperty SelectedSearchByIDProperty = DependencyProperty.Register("SelectedSearchByID",
            typeof(long), typeof(SearchListControlModern), new PropertyMetadata((long)0, OnSelectedSearchByChanged));

        #region SearchMenuMode Property: The current menu mode (search fields, search filter, or search by)
        private SearchMenuType _SearchMenuMode = SearchMenuType.None;
        public SearchMenuType SearchMenuMode
        {
            get { return this._SearchMenuMode; }
            set
            {
                // Notifies the mode and SearchMenuOptions only on a real change;
                // SearchMenuOptions2 is not raised here, so ContextMenuList_ItemSelected raises it
                // itself after switching mode.
                if (this._SearchMenuMode != value)
                {
                    this._SearchMenuMode = value;
                    OnPropertyChanged("SearchMenuMode");
                    OnPropertyChanged("SearchMenuOptions");
                }
            }
        }
        #endregion
        /// <summary>
        /// Builds the first-level menu afresh on each read: one entry per non-empty list, in
        /// Fields, Filter, By order, each with its SEARCH_OPTION_* ID, a localized label and the
        /// name of the option whose ID equals the current selection, or null if none does. For
        /// example, with SearchFields holding IDs 5 and 7 and SelectedSearchFieldsID 7, the Fields
        /// entry carries option 7's name; an empty SearchFilter adds no Filter entry.
        /// </summary>
        public List<SearchMenuOption> SearchMenuOptions
        {
            get
            {
                List<SearchMenuOption> options = new List<SearchMenuOption>();
                if (SearchFields != null && SearchFields.Count > 0)
                {
                    string sSelected = null;
                    foreach(SearchMenuOption option in SearchFields)
                    {
                        if (option.ID == SelectedSearchFieldsID)
                        {
                            sSelected = option.Name;
                            break;
                        }
                    }
                    options.Add(new SearchMenuOption(SEARCH_OPTION_FIELDS, App.GetString("SearchFields"), sSelected));
                }
                if (SearchFilter != null && SearchFilter.Count > 0)
                {
                    string sSelected = null;
                    foreach (SearchMenuOption option in SearchFilter)
                    {
                        if (option.ID == SelectedSearchFilterID)
                        {
                            sSelected = option.Name;
                            break;
                        }
                    }
                    options.Add(new SearchMenuOption(SEARCH_OPTION_FILTER, App.GetString("SearchFilter"), sSelected));
                }
                if (SearchBy != null && SearchBy.Count > 0)
                {
                    string sSelected = null;
                    foreach (SearchMenuOption option in SearchBy)
                    {
                        if (option.ID == SelectedSearchByID)
                        {
                            sSelected = option.Name;
                            break;
                        }
                    }
                    options.Add(new SearchMenuOption(SEARCH_OPTION_BY, App.GetString("SearchBy"), sSelected));
                }
                return options;
            }
        }
        /// <summary>
        /// Second-level items for the current SearchMenuMode, copied into a new list; mode None, or
        /// a null list for the chosen mode, yields an empty list.
        /// </summary>
        public List<SearchMenuOption> SearchMenuOptions2
        {
            get
            {
                List<SearchMenuOption> options = new List<SearchMenuOption>();
                if (SearchMenuMode == SearchMenuType.Fields && SearchFields != null)
                {
                    options.AddRange(SearchFields);
                }
                else if (SearchMenuMode == SearchMenuType.Filter && SearchFilter != null)
                {
                    options.AddRange(SearchFilter);
                }
                else if (SearchMenuMode == SearchMenuType.By && SearchBy != null)
                {
                    options.AddRange(SearchBy);
                }
                return options;
            }
        }
        public long SelectedSearchFieldsID
        {
            get { return (long)GetValue(SelectedSearchFieldsIDProperty); }
            set { SetValue(SelectedSearchFieldsIDProperty, value); }
        }
        public long SelectedSearchFilterID
        {
            get { return (long)GetValue(SelectedSearchFilterIDProperty); }
            set { SetValue(SelectedSearchFilterIDProperty, value); }
        }
        public long SelectedSearchByID
        {
            get { return (long)GetValue(SelectedSearchByIDProperty); }
            set { SetValue(SelectedSearchByIDProperty, value); }
        }

        /// <summary>
        /// True when any of the three lists has items; both computed lists are rebuilt on every
        /// read.
        /// </summary>
        public bool IsSearchMenuVisible
        {
            get
            {
                return (SearchMenuOptions.Count > 0 || SearchMenuOptions2.Count > 0);
            }
        }
        
        public static readonly DependencyProperty ShowClearSearchProperty = DependencyProperty.Register("ShowClearSearch",
            typeof(bool), typeof(SearchListControlModern), new PropertyMetadata(true));
        public bool ShowClearSearch
        {
            get
            {
                return (bool)GetValue(ShowClearSearchProperty);
            }
            set
            {
                SetValue(ShowClearSearchProperty, value);
            }
        }

        /// <summary>
        /// Raised from TextBoxSearch_PreviewKeyDown only while the suggestion dropdown is closed;
        /// while it is open these keys are left unhandled and reach the inner box.
        /// </summary>
        public event RoutedEventHandler DownArrowPressed;
        public event RoutedEventHandler UpArrowPressed;
        public event RoutedEventHandler EnterPressed;
        public event RoutedEventHandler EscapePressed;


        /// <summary>
        /// Payload of SearchTextChanged, holding the Text value at the moment it changed.
        /// </summary>
        public class SearchTextChangedArgs
        {
            public string Text;

            public SearchTextChangedArgs(string sText)
            {
                this.Text = sText;
            }
        }
        public delegate void SearchTextChangedHandler(Object source, SearchTextChangedArgs e);
        public event SearchTextChangedHandler SearchTextChanged;
        /// <summary>
        /// Static dependency-property callback that forwards to the instance method of the control
        /// whose Text changed.
        /// </summary>
        private static void SearchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SearchListControlModern)d).SearchChanged();
        }
        /// <summary>
        /// Raises SearchTextChanged with the current Text; nothing happens when no handler is
        /// attached.
        /// </summary>
        protected void SearchChanged()
        {
            if (this.SearchTextChanged != null)
            {
                this.SearchTextChanged.Invoke(this, new SearchTextChangedArgs(Text));
            }
        }
        #region Property Changes Blocker

        private void OnPropertyChanged(string sPropertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
            }
        }
        #endregion

        private static void MRUListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SearchListControlModern c = d as SearchListControlModern;
            if (c is SearchListControlModern)
                c.MRUListChanged();
        }
        /// <summary>
        /// Hands the whole delimited string to the inner box, which therefore sees every MRUList
        /// change, including those made by AddToMRU.
        /// </summary>
        private void MRUListChanged()
        {
            TextBoxSearch.AutoCompleteItemsDelimited = this.MRUList;
        }
        /// <summary>
        /// Ignores blank values and values of two characters or fewer; otherwise inserts the value
        /// at the front unless a case-insensitive match exists, where an entry that merely starts
        /// with the value also counts. For example, with "reports;notes", adding "rep" or "NOTES"
        /// changes nothing, while "memo" is put first ahead of "reports" and "notes". MRUList is
        /// reassigned only when the list changed.
        /// </summary>
        public void AddToMRU(string sValue)
        {
            if (string.IsNullOrWhiteSpace(sValue))
                return;
            if (sValue.Length <= 2)
                return;

            bool bListChanged = false;
            List<string> search_list = Utility.StringToList(this.MRUList, ";");
            // A null result from StringToList is treated as an empty history and replaced by a
            // one-item list.
            if (search_list != null)
            {
                bool bFound = false;
                foreach (string s in search_list)
                {
                    if (s == null) continue;
                    if (s.Equals(sValue, StringComparison.InvariantCultureIgnoreCase)) { bFound = true; break; }
                    if (s.StartsWith(sValue, StringComparison.InvariantCultureIgnoreCase)) { bFound = true; break; }
                }
                if (!bFound)
                {
                    search_list.Insert(0, sValue);
                    bListChanged = true;
                }
            }
            else
            {
                search_list = new List<string>();
                search_list.Add(sValue);
                bListChanged = true;
            }
            if (bListChanged)
            {
                this.MRUList = Utility.ListToString(search_list, ";");
            }
        }
        /// <summary>
        /// Runs before the inner box sees the key. Down, Up and Enter go to the host only when the
        /// suggestion dropdown is closed and a handler exists, and only then are marked handled;
        /// Escape first closes an open dropdown and reaches the host only when the dropdown is
        /// already closed.
        /// </summary>
        private void TextBoxSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                if (!TextBoxSearch.IsSuggestionsVisible)
                {
                    if (this.DownArrowPressed != null)
                    {
                        this.DownArrowPressed.Invoke(this, new RoutedEventArgs());
                        e.Handled = true;
                    }
                }
            }
            else if (e.Key == Key.Up)
            {
                if (!TextBoxSearch.IsSuggestionsVisible && this.UpArrowPressed != null)
                {
                    this.UpArrowPressed.Invoke(this, new RoutedEventArgs());
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                if (!TextBoxSearch.IsSuggestionsVisible && this.EnterPressed != null)
                {
                    this.EnterPressed.Invoke(this, new RoutedEventArgs());
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Escape)
            {
                if (TextBoxSearch.IsSuggestionsVisible)
                {
                    TextBoxSearch.IsSuggestionsVisible = false;
                    e.Handled = true;
                }
                else if (this.EscapePressed != null)
                {
                   this.EscapePressed.Invoke(this, new RoutedEventArgs());
                   e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Copies the inner box's text into Text, which runs SearchChanged when the value differs.
        /// </summary>
        private void TextBoxSearch_TextChanged(object source, AutoCompleteTextBox.TextChangedArgs e)
        {
            this.Text = e.Text;
        }
        
        /// <summary>
        /// First-level selection: closes both popups, clears any earlier second-level selection,
        /// switches SearchMenuMode to the chosen list and raises SearchMenuOptions2 so the second
        /// list rebinds before it opens.
        /// </summary>
        private void ContextMenuList_ItemSelected(object source, ContextMenuList.ItemSelectedArgs e)
        {
            SearchMenuType old_menu_mode = SearchMenuMode;

            Log.d(TAG, "ContextMenuList_ItemSelected(" + old_menu_mode.ToString () + ") START");
            if (e.Selected is SearchMenuOption)
            {
                SearchMenuOption item = (SearchMenuOption)e.Selected;
                Log.d(TAG, "Item: " + item.Name + " (" + item.ID.ToString() + ")");

                CloseContextMenu();

                this.ContextMenuList2.ClearSelection();

                switch (item.ID)
                {
                    case SEARCH_OPTION_FIELDS:
                        SearchMenuMode = SearchMenuType.Fields;
                        break;
                    case SEARCH_OPTION_FILTER:
                        SearchMenuMode = SearchMenuType.Filter;
                        break;
                    case SEARCH_OPTION_BY:
                        SearchMenuMode = SearchMenuType.By;
                        break;
                    default:
                        Log.d(TAG, "ContextMenuList2_ItemSelected() Unexpected SearchMenuID: " + item.ID.ToString());
                        break;

                }
                OnPropertyChanged("SearchMenuOptions2");

                // The second popup is opened through the dispatcher at Input priority, so it opens
                // after this handler returns instead of while the first popup is being closed
                // inside it.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input,
                   new Action(delegate ()
                   {
                       PopupContextMenu2.IsOpen = true;
                   }));
            }
            Log.d(TAG, "ContextMenuList_ItemSelected(" + old_menu_mode.ToString() + ") END");
        }

        /// <summary>
        /// Second-level selection: stores the picked option's ID in the selected-ID property
        /// matching SearchMenuMode, then closes both popups; with mode None it only logs.
        /// </summary>
        private void ContextMenuList2_ItemSelected(object source, ContextMenuList.ItemSelectedArgs e)
        {
            SearchMenuType old_menu_mode = SearchMenuMode;
            Log.d(TAG, "ContextMenuList2_ItemSelected(" + old_menu_mode.ToString () + ") START");
            if (e.Selected is SearchMenuOption)
            {
                SearchMenuOption item = (SearchMenuOption)e.Selected;
                Log.d(TAG, "Item: " + item.Name + " (" + item.ID.ToString() + ")");

                if (SearchMenuMode == SearchMenuType.Fields)
                {
                    this.SelectedSearchFieldsID = item.ID;
                }
                else if (SearchMenuMode == SearchMenuType.Filter)
                {
                    this.SelectedSearchFilterID = item.ID;
                }
                else if (SearchMenuMode == SearchMenuType.By)
                {
                    this.SelectedSearchByID = item.ID;
                }
                else
                {
                    Log.d(TAG, "ContextMenuList2_ItemSelected() Unexpected SearchMenuMode: " + SearchMenuMode.ToString());
                }
                CloseContextMenu();
            }
            Log.d(TAG, "ContextMenuList2_ItemSelected(" + old_menu_mode.ToString() + ") END");
        }

        /// <summary>
        /// A click while either popup is open only closes it. Otherwise the first popup opens only
        /// when ContextMenuList has at least one item, after SearchMenuMode is reset to None.
        /// </summary>
        private void ButtonMenu_Click(object sender, RoutedEventArgs e)
        {
            //Toggle the pop-up close
            if (PopupContextMenu.IsOpen || PopupContextMenu2.IsOpen)
            {
                CloseContextMenu();
                return;
            }

            if (this.ContextMenuList.ItemsSource == null)
            {
                return;
            }

            this.SearchMenuMode = SearchMenuType.None;

            // Probes the ItemsSource for a first item without counting, since it is only known as
            // an IEnumerable.
            IEnumerator e_list = this.ContextMenuList.ItemsSource.GetEnumerator();
            e_list.Reset();
            if (!e_list.MoveNext())
            {
                //No items in list, leave our DDL closed.
                return;
            }

            // Forces the system menu drop alignment to false while the popup opens, keeping the
            // previous value, then writes that value back.
            bool bChanged = AdjustDropAlignment(false);

            this.ContextMenuList.ClearSelection();
            PopupContextMenu.IsOpen = true;

            AdjustDropAlignment(bChanged);
        }
        /// <summary>
        /// Closes both popups together; it only logs and writes when at least one is open.
        /// </summary>
        public void CloseContextMenu()
        {
            if (PopupContextMenu.IsOpen || PopupContextMenu2.IsOpen)
            {
                Log.d(TAG, "CloseContextMenu()");
                this.PopupContextMenu.IsOpen = false;
                this.PopupContextMenu2.IsOpen = false;
            }
        }

        /// <summary>
        /// Writes the private static _menuDropAlignment field of SystemParameters through
        /// reflection and returns the value MenuDropAlignment reported before the write.
        /// </summary>
        private bool AdjustDropAlignment(bool bValue)
        {
            FieldInfo fi = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);
            bool r = SystemParameters.MenuDropAlignment;
            fi.SetValue(null, bValue);
            return r;
        }

        /// <summary>
        /// Each of the three list callbacks re-announces every computed property that depends on
        /// the lists, so bindings to both menus and to IsSearchMenuVisible refresh.
        /// </summary>
        private static void OnSearchFieldsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as SearchListControlModern;
            if (control is SearchListControlModern)
            {
                control.OnPropertyChanged("SearchMenuOptions");
                control.OnPropertyChanged("SearchMenuOptions2");
                control.OnPropertyChanged("IsSearchMenuVisible");
            }
        }
        private static void OnSearchFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as SearchListControlModern;
            if (control is SearchListControlModern)
            {
                control.OnPropertyChanged("SearchMenuOptions");
                control.OnPropertyChanged("SearchMenuOptions2");
                control.OnPropertyChanged("IsSearchMenuVisible");
            }
        }
        private static void OnSearchByChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as SearchListControlModern;
            if (control is SearchListControlModern)
            {
                control.OnPropertyChanged("SearchMenuOptions");
                control.OnPropertyChanged("SearchMenuOptions2");
                control.OnPropertyChanged("IsSearchMenuVisible");
            }
        }
        private static void OnHintTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as SearchListControlModern;
            if (control is SearchListControlModern)
            {
                control.OnPropertyChanged("HintTextActual");
            }
        }

        /// <summary>
        /// Passes keyboard focus from the control itself to the inner search box.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            this.TextBoxSearch.Focus();
        }

        /// <summary>
        /// A click while a popup is open only closes it; otherwise ClearSearchClicked is raised,
        /// and Text is left unchanged here.
        /// </summary>
        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            //Toggle the pop-up close
            if (PopupContextMenu.IsOpen || PopupContextMenu2.IsOpen)
            {
                CloseContextMenu();
                return;
            }

            if (ClearSearchClicked != null)
            {
                ClearSearchClicked.Invoke(this, new RoutedEventArgs());
            }
        }
        public event RoutedEventHandler ClearSearchClicked;

        /// <summary>
        /// Refreshes the first-level menu so the By entry shows the newly chosen option's name.
        /// </summary>
        private static void OnSelectedSearchByChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as SearchListControlModern;
            if (control is SearchListControlModern)
            {
                control.OnPropertyChanged("SearchMenuOptions");
            }
        }
    }
}
