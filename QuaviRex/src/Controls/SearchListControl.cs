/*
 * Wraps an inner search box so that its typing, key presses and button clicks come out as this
 * control's own events. Typed text goes from the box's text-changed handlers into the Text
 * dependency property, and that property's change callback raises SearchTextChanged. Up, Down,
 * Enter and Escape are caught before the box handles them, and they become events only while its
 * suggestion list is closed. The semicolon-joined MRUList is copied into the box as its completion
 * items, and AddToMRU puts new searches at its front. Computed visibility and hint properties
 * reach bindings through PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace QuaviRex.Controls
{
    public partial class SearchListControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Tag passed to Log.d so messages from this control can be told apart.
        /// </summary>
        private const string TAG = "SearchListControl";

        public class SearchTextChangedArgs
        {
            public string Text;
            public SearchTextChangedArgs(string sText)
            {
                Text = sText;
            }
        }

        public delegate void SearchTextChangedHandler(object source, SearchTextChangedArgs e);
        public event SearchTextChangedHandler SearchTextChanged;

        public event RoutedEventHandler SearchTargetClicked;
        public event RoutedEventHandler SearchTarget2Clicked;
        public event RoutedEventHandler SearchTarget3Clicked;

        public event RoutedEventHandler DownArrowPressed;
        public event RoutedEventHandler UpArrowPressed;

        public event RoutedEventHandler ClearSearchClicked;
        public event RoutedEventHandler EnterPressed;
        public event RoutedEventHandler EscapePressed;

        /// <summary>
        /// FocusOnSearch sets this when the control has no height yet. UserControl_LayoutUpdated
        /// checks it and repeats the focus request once layout gives a positive height.
        /// </summary>
        bool FocusOnDisplay = false;

        /// <summary>
        /// Its change callback raises SearchTextChanged. WPF calls the callback only when the new
        /// value differs from the old one, so assigning the same text again raises nothing.
        /// </summary>
        private static readonly DependencyProperty TextProperty =
           DependencyProperty.Register("Text", typeof(string), typeof(SearchListControl), new PropertyMetadata(null, new PropertyChangedCallback(SearchChanged)));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static readonly DependencyProperty TextSearchTargetProperty =
           DependencyProperty.Register("TextSearchTarget", typeof(string), typeof(SearchListControl), new PropertyMetadata(null));

        public string TextSearchTarget
        {
            get { return (string)GetValue(TextSearchTargetProperty); }
            set { SetValue(TextSearchTargetProperty, value); }
        }

        /// <summary>
        /// Unlike the first target label, this one has a change callback, because
        /// SearchTarget2Visibility is computed from it and has to be announced again through
        /// PropertyChanged.
        /// </summary>
        private static readonly DependencyProperty TextSearchTarget2Property =
           DependencyProperty.Register("TextSearchTarget2", typeof(string), typeof(SearchListControl), new PropertyMetadata(null, new PropertyChangedCallback(TextSearchTarget2Changed)));

        public string TextSearchTarget2
        {
            get { return (string)GetValue(TextSearchTarget2Property); }
            set { SetValue(TextSearchTarget2Property, value); }
        }

        private static readonly DependencyProperty TextSearchTarget3Property =
           DependencyProperty.Register("TextSearchTarget3", typeof(string), typeof(SearchListControl), new PropertyMetadata(null, new PropertyChangedCallback(TextSearchTarget3Changed)));

        public string TextSearchTarget3
        {
            get { return (string)GetValue(TextSearchTarget3Property); }
            set { SetValue(TextSearchTarget3Property, value); }
        }

        public static readonly DependencyProperty SearchTargetVisibilityProperty =
           DependencyProperty.Register("SearchTargetVisibility", typeof(Visibility), typeof(SearchListControl), new PropertyMetadata(Visibility.Visible));

        public Visibility SearchTargetVisibility
        {
            get { return (Visibility)GetValue(SearchTargetVisibilityProperty); }
            set { SetValue(SearchTargetVisibilityProperty, value); }
        }

        /// <summary>
        /// Collapsed when TextSearchTarget2 is null, empty or whitespace, otherwise Visible. It is
        /// not a dependency property, so bindings learn of a change only from the PropertyChanged
        /// raised by TextSearchTarget2Changed.
        /// </summary>
        public Visibility SearchTarget2Visibility
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(TextSearchTarget2))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility SearchTarget3Visibility
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(TextSearchTarget3))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Semicolon-delimited list of recent searches that AddToMRU maintains. MRUListChanged
        /// copies each new value into TextBoxSearch.AutoCompleteItemsDelimited.
        /// </summary>
        public static readonly DependencyProperty MRUListProperty =
           DependencyProperty.Register("MRUList", typeof(string), typeof(SearchListControl), new PropertyMetadata(null, new PropertyChangedCallback(MRUListChanged)));

        public string MRUList
        {
            get { return (string)GetValue(MRUListProperty); }
            set { SetValue(MRUListProperty, value); }
        }

        /// <summary>
        /// Reads straight through to the inner box, and no change notification is raised for it
        /// here.
        /// </summary>
        public bool IsSuggestionsVisible
        {
            get { return TextBoxSearch.IsSuggestionsVisible;  }
        }

        public static readonly DependencyProperty HintTextProperty =
           DependencyProperty.Register("HintText", typeof(string), typeof(SearchListControl), new PropertyMetadata(null, new PropertyChangedCallback(OnHintTextChanged)));
        
        public string HintText
        {
            get { return (string)GetValue(HintTextProperty); }
            set { SetValue(HintTextProperty, value); }
        }

        /// <summary>
        /// Appends an ellipsis unless the hint already ends with a period. "Find" becomes
        /// "Find...", while "Find." and "Find..." stay as they are and null stays null.
        /// OnHintTextChanged announces this property whenever HintText changes.
        /// </summary>
        public string HintTextActual
        {
            get
            {
                string sHintText = (string)GetValue(HintTextProperty);
                if (sHintText != null && sHintText.EndsWith(".") == false)
                    sHintText += "...";
                return sHintText;
            }
        }

        public static readonly DependencyProperty ShowClearSearchProperty =
            DependencyProperty.Register("ShowClearSearch", typeof(bool), typeof(SearchListControl), new PropertyMetadata(true));

        public bool ShowClearSearch
        {
            get { return (bool)GetValue(ShowClearSearchProperty); }
            set { SetValue(ShowClearSearchProperty, value); }
        }

        public static readonly DependencyProperty ShowFindLabelProperty =
            DependencyProperty.Register("ShowFindLabel", typeof(bool), typeof(SearchListControl), new PropertyMetadata(true));

        public bool ShowFindLabel
        {
            get { return (bool)GetValue(ShowFindLabelProperty); }
            set { SetValue(ShowFindLabelProperty, value); }
        }

        public SearchListControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Static callbacks have no instance, so this one casts the sender back to the control and
        /// raises the event on it.
        /// </summary>
        private static void SearchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SearchListControl ucSearchListControl = d as SearchListControl;
            if (ucSearchListControl != null)
                ucSearchListControl.SearchChanged();
        }

        protected void SearchChanged()
        {
            if (SearchTextChanged != null)
                SearchTextChanged(this, new SearchTextChangedArgs(Text));
        }

        /// <summary>
        /// Focuses the inner text element and sets a zero-length selection at the end of its text.
        /// Text "abc" leaves the caret at index 3, and null text puts it at 0.
        /// </summary>
        public void FocusOnSearch()
        {
            Log.d(TAG, "FocusOnSearch()");
            TextBoxSearch.TextBoxItem.Focus();
            TextBoxSearch.Select(TextBoxSearch.TextBoxItem.Text != null ? TextBoxSearch.TextBoxItem.Text.Length : 0, 0);
            if (this.ActualHeight == 0)
                FocusOnDisplay = true; // If our height is 0, we need to wait until we change, then set the focus
        
        }

        public bool IsFocusedSearchText
        {
            get
            {
                return TextBoxSearch.IsFocused || TextBoxSearch.TextBoxItem.IsFocused;
            }
        }

        /// <summary>
        /// This overload handles a standard TextChangedEventArgs and takes the text from the event
        /// source when that source is a TextBox. The next overload handles the box's own args. Both
        /// assign Text, which raises SearchTextChanged.
        /// </summary>
        private void TextBoxSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txtBox = e.Source as TextBox;
            if (txtBox != null)
                Text = txtBox.Text;
        }

        private void TextBoxSearch_TextChanged(object sender, AutoCompleteTextBox.TextChangedArgs e)
        {
            Text = e.Text;
        }

        /// <summary>
        /// Each target button raises its click again with this control as sender and new
        /// RoutedEventArgs, so subscribers never see the inner button.
        /// </summary>
        private void ButtonSearchTarget_Click(object sender, RoutedEventArgs e)
        {
            if (SearchTargetClicked != null)
                SearchTargetClicked(this, new RoutedEventArgs());
        }

        private void ButtonSearchTarget2_Click(object sender, RoutedEventArgs e)
        {
            if (SearchTarget2Clicked != null)
                SearchTarget2Clicked(this, new RoutedEventArgs());
        }

        private void ButtonSearchTarget3_Click(object sender, RoutedEventArgs e)
        {
            if (SearchTarget3Clicked != null)
                SearchTarget3Clicked(this, new RoutedEventArgs());
        }

        /// <summary>
        /// PreviewKeyDown tunnels, so this runs before the inner box handles the key. Down, Up and
        /// Return are taken only while the suggestion list is closed and the matching event has a
        /// subscriber. Otherwise the key stays unhandled and goes on to the box.
        /// </summary>
        private void TextBoxSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                if (TextBoxSearch.IsSuggestionsVisible == false && DownArrowPressed != null)
                {
                    DownArrowPressed(this, new RoutedEventArgs());
                    // Marking the key handled keeps the inner box from also acting on it.
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Up)
            {
                if (TextBoxSearch.IsSuggestionsVisible == false && UpArrowPressed != null)
                {
                    UpArrowPressed(this, new RoutedEventArgs());
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Return || e.Key == Key.Return)
            {
                if (TextBoxSearch.IsSuggestionsVisible == false && EnterPressed != null)
                {
                    EnterPressed(this, new RoutedEventArgs());
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Escape)
            {
                // Escape works in two stages. With suggestions open it only closes them, and a
                // press with them closed raises EscapePressed.
                if (TextBoxSearch.IsSuggestionsVisible == true)
                {
                    TextBoxSearch.IsSuggestionsVisible = false;
                    e.Handled = true;
                }
                else if (EscapePressed != null)
                {
                    EscapePressed(this, new RoutedEventArgs());
                    e.Handled = true;
                }
                
            }
        }

        private void ButtonClearSearch_Click(object sender, RoutedEventArgs e)
        {
            if (ClearSearchClicked != null)
                ClearSearchClicked(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Runs on every layout pass, but the flag makes it do nothing except on the first pass
        /// after a deferred FocusOnSearch. The flag is cleared before the call, and because the
        /// height is now positive that call does not set it again.
        /// </summary>
        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            if (ActualHeight > 0 && FocusOnDisplay)
            {
                FocusOnDisplay = false;
                FocusOnSearch();
            }
        }

        private static void MRUListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SearchListControl ucSearchListControl = d as SearchListControl;
            if (ucSearchListControl != null)
                ucSearchListControl.MRUListChanged();
        }

        /// <summary>
        /// Also runs when AddToMRU assigns MRUList, so recorded searches reach the box's completion
        /// items at once.
        /// </summary>
        private void MRUListChanged()
        {
            TextBoxSearch.AutoCompleteItemsDelimited = MRUList;
        }

        /// <summary>
        /// Records a search unless it is blank, has two characters or fewer, or is already covered
        /// by an entry. Matching ignores case, and an existing entry that starts with the value
        /// counts as covering it. With MRUList "ABC;XY": "abc" changes nothing, "ab" is too short,
        /// and "xyz" is inserted ahead of both entries before the list is joined again with ';'.
        /// </summary>
        public void AddToMRU(string sValue)
        {
            if (string.IsNullOrWhiteSpace(sValue))
                return; // You pressed enter without actually typing
            if (sValue.Length <= 2)
                return; // You pressed enter without actually typing anything meaningful

            bool bChanged = false;
            bool bFound = false;
            // When the parse gives null, the else branch below starts a new one-item list instead.
            List<string> listMRU_Items = Utility.StringToList(MRUList, ";");
            if (listMRU_Items != null)
            {
                // Search to see if sValue is in the MRU list already
                foreach (string sMatch in listMRU_Items)
                {
                    if (sMatch == null)
                        continue;

                    if (sMatch.Equals(sValue, StringComparison.InvariantCultureIgnoreCase))
                    {
                        bFound = true;
                        break; // We got a matching value
                    }
                    else if (sMatch.StartsWith(sValue, StringComparison.InvariantCultureIgnoreCase))
                    {
                        bFound = true;
                        break; // Found 'A' but the MRU list also has 'AB', don't save, because it's helpful to pickup 'A' when typing for the first part of 'ABC'
                    }
                }

                // New values go in at index 0, ahead of older entries.
                if (!bFound)
                {
                    listMRU_Items.Insert(0, sValue);
                    bChanged = true;
                }
            }
            else
            {
                listMRU_Items = new List<string>();
                listMRU_Items.Add(sValue);
                bChanged = true;
            }

            // MRUList is written back only on a real change, and that write runs MRUListChanged.
            if (bChanged)
            {
                MRUList = Utility.ListToString(listMRU_Items, ";");
            }
        }

        /// <summary>
        /// Raised only for computed properties that are not dependency properties:
        /// SearchTarget2Visibility, SearchTarget3Visibility and HintTextActual.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The static callbacks for the second and third target labels forward to instance methods,
        /// and each announces its matching computed visibility.
        /// </summary>
        private static void TextSearchTarget2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SearchListControl ucSearchListControl = d as SearchListControl;
            if (ucSearchListControl != null)
                ucSearchListControl.TextSearchTarget2Changed();
        }

        private void TextSearchTarget2Changed()
        {
            OnPropertyChanged("SearchTarget2Visibility");
        }

        private static void TextSearchTarget3Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SearchListControl ucSearchListControl = d as SearchListControl;
            if (ucSearchListControl != null)
                ucSearchListControl.TextSearchTarget3Changed();
        }

        private void TextSearchTarget3Changed()
        {
            OnPropertyChanged("SearchTarget3Visibility");
        }

        private void OnPropertyChanged(string sPropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
        }

        /// <summary>
        /// HintTextActual is derived from HintText, so every change to HintText announces it.
        /// </summary>
        private static void OnHintTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SearchListControl search = d as SearchListControl;
            if (search != null)
                search.OnPropertyChanged("HintTextActual");
        }

        /// <summary>
        /// Passes focus that lands on the user control itself on to the inner search box.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            TextBoxSearch.Focus();
        }
    }
}
