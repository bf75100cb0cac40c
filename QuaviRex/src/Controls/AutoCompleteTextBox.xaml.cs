/*
 * Pairs a text box (TextBoxItem) with a combo box (ComboBoxItems) whose dropdown lists
 * suggestions. Suggestions come either straight from AutoCompleteItems, or from
 * AutoCompleteItemsDelimited, a ';'-separated string that is prefix-filtered against the typed
 * text on every change and assigned to AutoCompleteItems as a new list. The change callback for
 * AutoCompleteItems binds the list to the combo box and opens the dropdown. Picking a suggestion
 * copies its Line1 into the text box and the Text property and raises AutoCompleteSelected. Typing
 * raises TextChanged, and the key and focus handlers move focus between the text box and the
 * suggestions. The dropdown is opened only when every ancestor is Visible.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuaviRex.Controls
{
    public partial class AutoCompleteTextBox : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private string TAG = "AutoCompleteTextBox";

        #region Custom Events
        public class TextChangedArgs
        {
            public string Text;
            public TextChangedArgs(string sText)
            {
                Text = sText;
            }
        }
        /// <summary>
        /// Raised from TextBox_TextChanged with the text box contents, except when the text equals
        /// the last suggestion picked.
        /// </summary>
        public delegate void TextChangedHandler(object source, TextChangedArgs e);
        public event TextChangedHandler TextChanged;

        public class AutoCompleteSelectedArgs
        {
            public AutoCompleteItem Item;
            public AutoCompleteSelectedArgs(AutoCompleteItem item)
            {
                Item = item;
            }
        }

        public delegate void AutoCompleteSelectedHandler(object source, AutoCompleteSelectedArgs e);
        /// <summary>
        /// Raised after a picked suggestion has been written to the text box and Text, with the
        /// picked item.
        /// </summary>
        public event AutoCompleteSelectedHandler AutoCompleteSelected;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Private Variables
        /// <summary>
        /// Line1 of the most recently picked suggestion. TextBox_TextChanged compares against it so
        /// that text written by a selection is not reported as typing. It is never cleared, so
        /// typing that exact text again later also raises no TextChanged.
        /// </summary>
        private string _selectedFromComboBox;
        #endregion

        #region Properties
        // property: TextBoxStyle (Style)
        public static readonly DependencyProperty TextBoxStyleProperty = DependencyProperty.Register
                                ("TextBoxStyle", typeof(Style), typeof(AutoCompleteTextBox), new PropertyMetadata(null));
        public Style TextBoxStyle
        {
            get { return (Style)GetValue(TextBoxStyleProperty); }
            set { SetValue(TextBoxStyleProperty, value); }
        }

        // property: Text (string)
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register
                ("Text", typeof(string), typeof(AutoCompleteTextBox),
                  new FrameworkPropertyMetadata((string)null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Binds two-way by default, so a binding on Text updates its source without an explicit
        /// Mode.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        // property: Lines (Int)
        public static readonly DependencyProperty LinesProperty = DependencyProperty.Register
                                ("Lines", typeof(int), typeof(AutoCompleteTextBox), new PropertyMetadata(0, OnLinesChanged));
        /// <summary>
        /// Each change is copied into the AutoCompleteSelector resource by OnLinesChanged; the
        /// default is 0.
        /// </summary>
        public int Lines
        {
            get { return (int)GetValue(LinesProperty); }
            set { SetValue(LinesProperty, value); }
        }

        // property: AutoCompleteItems (List<AutoCompleteItem>)
        public static readonly DependencyProperty AutoCompleteItemsProperty = DependencyProperty.Register
                                ("AutoCompleteItems", typeof(List<AutoCompleteItem>), typeof(AutoCompleteTextBox), new PropertyMetadata(null, OnAutoCompleteItemsChanged));
        /// <summary>
        /// Only assigning a different list fires OnAutoCompleteItemsChanged; adding to or removing
        /// from the current list in place does not refresh the dropdown.
        /// </summary>
        public List<AutoCompleteItem> AutoCompleteItems
        {
            get { return (List<AutoCompleteItem>)GetValue(AutoCompleteItemsProperty); }
            set 
            { 
                SetValue(AutoCompleteItemsProperty, value); 
            }
        }

        // property: AutoCompleteItemsDelimited (string)
        public static readonly DependencyProperty AutoCompleteItemsDelimitedProperty = DependencyProperty.Register
                        ("AutoCompleteItemsDelimited", typeof(string), typeof(AutoCompleteTextBox), new PropertyMetadata(null, OnAutoCompleteItemsDelimitedChanged));
        /// <summary>
        /// When not blank, every text change rebuilds AutoCompleteItems from the entries that start
        /// with the typed text.
        /// </summary>
        public string AutoCompleteItemsDelimited
        {
            get { return (string)GetValue(AutoCompleteItemsDelimitedProperty); }
            set 
            { 
                SetValue(AutoCompleteItemsDelimitedProperty, value); 
            }
        }

        public int AutoCompleteItemCount
        {
            get
            {
                if (AutoCompleteItems == null) return 0;
                return AutoCompleteItems.Count;
            }
        }

        // property: IsSuggestionsVisible (bool)
        public bool IsSuggestionsVisible
        {
            get
            {
                // True only while there are suggestions and the dropdown is open; the setter
                // writes IsDropDownOpen directly, skipping the item and visibility checks the
                // other paths make.
                return AutoCompleteItemCount > 0 && (ComboBoxItems.IsDropDownOpen);
            }
            set
            {
                ComboBoxItems.IsDropDownOpen = value;
            }
        }

        // property: HintText (string)
        public static readonly DependencyProperty HintTextProperty = DependencyProperty.Register
                (              "HintText", typeof(string), typeof(AutoCompleteTextBox),
                    new PropertyMetadata(null));
        public string HintText
        {
            get { return (string)GetValue(HintTextProperty); }
            set { SetValue(HintTextProperty, value); }
        }

        // property: TransparentEditBox (bool)
        public static readonly DependencyProperty TransparentEditBoxProperty = DependencyProperty.Register
                (              "TransparentEditBox", typeof(bool), typeof(AutoCompleteTextBox),
                    new PropertyMetadata(false, TransparentEditBoxChanged));
        public bool TransparentEditBox
        {
            get { return (bool)GetValue(TransparentEditBoxProperty); }
            set { SetValue(TransparentEditBoxProperty, value); }
        }
        /// <summary>
        /// Acts only on true; setting the property back to false leaves the current background as
        /// it is.
        /// </summary>
        private static void TransparentEditBoxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBox act = d as AutoCompleteTextBox;
            if (act != null)
            {
                if ((bool)e.NewValue)
                {
                    act.TextBoxItem.Background = System.Windows.Media.Brushes.Transparent;
                }
            }
        }
        #endregion

        #region Constructors
        public AutoCompleteTextBox()
        {
            InitializeComponent();
        }
        #endregion        
        #region TextChanged Event Handler
        // When the user selects an item from the AutoComplete DropDown
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Log.d(TAG, "SelectedChanged()");
            // AddedItems is empty when the selection is only cleared, and then nothing is copied
            // or raised.
            if (e.AddedItems.Count > 0)
            {
                AutoCompleteItem act = e.AddedItems[0] as AutoCompleteItem;
                // Stored before the text box is written, because setting TextBoxItem.Text raises
                // TextBox_TextChanged synchronously, which compares the text against this value.
                _selectedFromComboBox = act.Line1;

                TextBoxItem.Text = _selectedFromComboBox;     // otherwise the Text won't fire a change event and would not be refreshed in the Text Property

                TextBoxItem.Focus();
                // Closed after the text is written: when AutoCompleteItemsDelimited is set, the
                // text change rebuilds the list with the picked word, which matches itself, and
                // reopens the dropdown.
                ComboBoxItems.IsDropDownOpen = false;
                
                Text = TextBoxItem.Text;                // immediately set the property. it will be set again when the event finishes (triggered by the TextBox.TextChanged below)

                if (AutoCompleteSelected != null)
                {
                    AutoCompleteSelected(this, new AutoCompleteSelectedArgs(act));
                }
            }
        }

        // When the user types anything into the TextBox
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)      // for auto-text
        {
            if (TextChanged != null)            // If user control has registered for an event, let them know something new got typed
            {
                if (sender is TextBox)
                {
                    string s = ((TextBox)sender).Text;
                    // Example: after picking "Boston", the text "Boston" raises nothing, while
                    // typing on to "Bostonx" raises TextChanged.
                    if (s != null && !s.Equals(_selectedFromComboBox))
                        TextChanged(this, new TextChangedArgs(s));
                }
            }

            // Runs for every change, including the ones written by a selection.
            if (!string.IsNullOrWhiteSpace(AutoCompleteItemsDelimited))
                BuildAutoCompleteDelimited();
        }
        #endregion    

        #region AutoCompleteItems
        private static void OnAutoCompleteItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBox u = d as AutoCompleteTextBox;
            if (u != null)
                u.OnAutoCompleteItemsChanged();
        }

        public void OnAutoCompleteItemsChanged()
        {
            // With a null or empty list the dropdown is closed, and ItemsSource keeps whatever
            // list it held before.
            if (AutoCompleteItems == null || AutoCompleteItems.Count == 0)
            {
                ComboBoxItems.IsDropDownOpen = false;
                return;
            }

            ComboBoxItems.ItemsSource = AutoCompleteItems;

            if (IsParentTreeAllVisible)     // if any control *above* this control in the visual tree is not visible, do not open the dropdown (or it uses the wrong screen position)
            {
                ComboBoxItems.IsDropDownOpen = true;
                // Keyboard focus goes back to the text box after the dropdown opens, so typing
                // continues there.
                TextBoxItem.Focus();
            }
        }

        private void TextBoxItem_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Down arrow moves focus into the suggestions and is marked handled even when there
            // are none, so the text box never receives it.
            if (e.Key == System.Windows.Input.Key.Down)     
            {
                if (AutoCompleteItems != null && AutoCompleteItems.Count > 0)
                {
                    if (!ComboBoxItems.IsDropDownOpen && IsParentTreeAllVisible)
                    {
                        ComboBoxItems.IsDropDownOpen = true;
                    }
                    // ComboBox containers are ComboBoxItems, which derive from ListBoxItem. The
                    // container can be null while it has not been generated yet, for example right
                    // after opening, and focus then stays in the text box.
                    ListBoxItem item = (ListBoxItem)ComboBoxItems.ItemContainerGenerator.ContainerFromIndex(0);       // change focus to the first item
                    if (item != null)
                        item.Focus();
                }
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Down && ComboBoxItems.IsDropDownOpen)      // if user presses "down", even though the DropDown is open but no item selected
            {
                ComboBoxItems.IsDropDownOpen = false;           // close the auto-complete list
                e.Handled = true;
            }
        }

        private void ComboBoxItems_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Up on the first suggestion returns focus to the text box. Up on any other suggestion
            // is left to the combo box.
            if (e.Key == System.Windows.Input.Key.Up)
            {
                ListBoxItem item = (ListBoxItem)ComboBoxItems.ItemContainerGenerator.ContainerFromIndex(0);       // is this the first item?
                if (item != null && item.IsKeyboardFocused)
                {
                    TextBoxItem.Focus();
                    if (AutoCompleteItems != null && AutoCompleteItems.Count > 0 && !ComboBoxItems.IsDropDownOpen && IsParentTreeAllVisible)
                    {
                        ComboBoxItems.IsDropDownOpen = true;
                    }
                    e.Handled = true;
                }
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                ComboBoxItems.IsDropDownOpen = false;
                TextBoxItem.Focus();
                e.Handled = true;
            }
            else if (e.Key != System.Windows.Input.Key.Down)
            {
                TextBoxItem.Focus();
            }
        }
        #endregion

        #region Events Support
        protected void OnPropertyChanged(string sProperty)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(sProperty));
        }
        #endregion

        #region Lines
        // property: Lines
        private static void OnLinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBox u = d as AutoCompleteTextBox;
            if (u != null)
                u.OnLinesChanged();
        }

        private void OnLinesChanged()
        {
            // FindResource throws when no AutoCompleteSelector key can be found from this control.
            TemplateAutoCompleteItemSelector selector = (TemplateAutoCompleteItemSelector)this.FindResource("AutoCompleteSelector");
            selector.Lines = this.Lines;
        }
        #endregion


        #region AutoCompleteItemsDelimited
        // property: AutoCompleteItemsDelimited
        private static void OnAutoCompleteItemsDelimitedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBox u = d as AutoCompleteTextBox;
            if (u != null)
                u.OnAutoCompleteItemsDelimitedChanged();
        }

        private void OnAutoCompleteItemsDelimitedChanged()      // for CRM Company.City - which was a delimited string that needs to be converted to a LIST<AutoCompleteItem>
        {
            // Rebuilds at once against the current text box contents, so a new candidate string
            // takes effect without waiting for a keystroke.
            BuildAutoCompleteDelimited();
        }

        private void BuildAutoCompleteDelimited()
        {
            // With blank typed text the dropdown is closed and AutoCompleteItems is left
            // unchanged.
            string s = TextBoxItem.Text;          // do not convert if the typed text is empty
            if (string.IsNullOrWhiteSpace(s))
            {
                ComboBoxItems.IsDropDownOpen = false;
                return;
            }

            // A new list instance on every call guarantees that the assignment below fires the
            // change callback.
            List<AutoCompleteItem> list = new List<AutoCompleteItem>();
            if (!string.IsNullOrWhiteSpace(AutoCompleteItemsDelimited))
            {
                List<String> listWords = Utility.StringToList(AutoCompleteItemsDelimited, ";");
                if (listWords != null)
                {
                    foreach (string sWord in listWords)
                    {
                        // Case-insensitive prefix match. Example: with the candidates
                        // "Boston;berlin;Austin" and the typed text "b", both "Boston" and
                        // "berlin" match, and "Austin" does not.
                        if (sWord != null && sWord.StartsWith(s, StringComparison.InvariantCultureIgnoreCase))      // only match strings that start with what the user is typing
                        {
                            list.Add(new AutoCompleteItem(sWord, null, null));
                        }
                    }
                }
            }

            // Sorted with AutoCompleteItem's default comparison.
            list.Sort();
            // With no matches the callback closes the dropdown and returns before changing
            // ItemsSource.
            AutoCompleteItems = list;           // triggers OnAutoCompleteItemsChanged()

            if (IsParentTreeAllVisible)
            {
                // Keeps the open state in line with the match count: open only when something
                // matched.
                ComboBoxItems.IsDropDownOpen = list.Count > 0;
            }
        }
        #endregion

        #region OnFocus, OnLostFocus
        // set the focus in the textbox when the user tabs to the composit user control (focus goes automatically to the inner AutoComplete cmbItems combo box)
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus is moved into the text box only when FocusManager reports no focused element
            // for this control and the combo box holds no keyboard focus.
            IInputElement focusedControl = System.Windows.Input.FocusManager.GetFocusedElement(this) as IInputElement;
            bool isChildFocused = ComboBoxItems.IsFocused || ComboBoxItems.IsKeyboardFocused || ComboBoxItems.IsKeyboardFocusWithin;
            if (focusedControl == null && !isChildFocused)      // if neither the user control or it's children do NOT have focus
            {
                TextBoxItem.Focus();
            }
        }

        // when the control looses focus, in case the dropdown was left open
        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            IInputElement focusedControl = System.Windows.Input.FocusManager.GetFocusedElement(this) as IInputElement;
            bool isChildFocused = ComboBoxItems.IsFocused || ComboBoxItems.IsKeyboardFocused || ComboBoxItems.IsKeyboardFocusWithin;
            if (focusedControl == null && !isChildFocused)      // if neither the user control or it's children do NOT have focus
            {
                // Same check as in UserControl_GotFocus, so moving focus between the text box and
                // the dropdown does not close it.
                ComboBoxItems.IsDropDownOpen = false;
            }
        }
        #endregion

        #region Custom AutoCompleteItems Properties (Select())
        public void Select(int start, int length)
        {
            // Selects within the inner text box; TextBox.Select throws ArgumentOutOfRangeException
            // for a negative start or length.
            TextBoxItem.Select(start, length);
        }
        #endregion


        // If the mouse leaves the popup, and the popup doesn't get closed automatically
        // https://stackoverflow.com/questions/7508909/select-child-wpf-item-under-mouse
        private void ComboBoxItems_DropDownClosed(object sender, EventArgs e)
        {
            // Acts only while the left button is still held as the dropdown closes. It then
            // hit-tests the window at the mouse position so that FilterCallback can select and
            // focus a list item there.
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                Window window = Window.GetWindow(this);
                Point position = System.Windows.Input.Mouse.GetPosition(window);
                VisualTreeHelper.HitTest(window, new HitTestFilterCallback(FilterCallback), new HitTestResultCallback(ResultCallback), new PointHitTestParameters(position));
            }
        }

        private HitTestFilterBehavior FilterCallback(DependencyObject potentialHitTestTarget)
        {
            try
            {
                Log.d(TAG, "FilterCallback() " + potentialHitTestTarget);

                // At the first ListBoxItem handed to the filter, the selection of its enclosing
                // ListView, if there is one, is cleared, so only this item ends up selected and
                // focused. The walk then stops. Items inside a combo box have no ListView
                // ancestor, so they are just selected.
                if (potentialHitTestTarget is ListBoxItem)
                {
                    DependencyObject d = VisualTreeHelper.GetParent(potentialHitTestTarget);
                    while (d != null && !(d is ListView))
                    {
                        d = VisualTreeHelper.GetParent(d);
                    }
                    if (d != null) (d as ListView).SelectedItems.Clear();
                    (potentialHitTestTarget as ListBoxItem).IsSelected = true;
                    (potentialHitTestTarget as ListBoxItem).Focus();
                    return HitTestFilterBehavior.Stop;
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and the hit-test walk continues.
                Log.d(TAG, "FilterCallback()", e);
            }
            return HitTestFilterBehavior.Continue;
        }

        private HitTestResultBehavior ResultCallback(HitTestResult result)
        {
            // All work is done in FilterCallback; results are just passed over.
            return HitTestResultBehavior.Continue;
        }

        // Is the user control "Visible" to the ancestors in the visual tree? - needed when using Tabs to determine whether or not to open the dropdown
        private bool IsParentTreeAllVisible
        {
            get
            {
                // Walks logical parents and falls back to visual parents for elements that are not
                // FrameworkElements. It returns false at the first ancestor that is Hidden or
                // Collapsed. The control's own Visibility is not checked. The walk ends at the
                // first FrameworkElement whose logical Parent is null.
                DependencyObject parent = this.Parent;
                while (parent != null)
                {
                    if (parent is UIElement)
                    {
                        if (((UIElement)parent).Visibility != Visibility.Visible)
                            return false;        // we found it!
                    }

                    FrameworkElement parentFE = parent as FrameworkElement;
                    if (parentFE != null)
                        parent = parentFE.Parent;
                    else
                        parent = VisualTreeHelper.GetParent(parent);
                }
                return true;
            }
        }
    }
}
