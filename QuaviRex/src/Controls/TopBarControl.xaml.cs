/*
 * A toolbar control with a title, a row of option buttons or combo boxes, an overflow popup menu,
 * a yes/no prompt strip, a text input and a search field; it raises events when the user acts on
 * any of them. The two template selectors choose how each option and each combo entry is drawn,
 * and TopBarPrompt carries a question and its answer. Option clicks go from Button_Click or the
 * popup lists to TopBarOptionClicked. Combo options whose ShowSelection is false open a second
 * popup, and picks there raise TopBarComboOptionChanged or TopBarContextMenuOptionSelected. Each
 * popup is opened between two AdjustDropAlignment calls, which change and then restore the
 * process-wide menu drop alignment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Picks the item template for each toolbar entry by its runtime type. A combo option with
    /// ShowSelection false gets the button template, so clicking it goes through Button_Click and
    /// opens the options popup instead of showing a drop-down. Any other type keeps the base
    /// selector's result.
    /// </summary>
    public class TopBarDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TopBarButtonTemplate { get; set; }
        public DataTemplate TopBarComboTemplate { get; set; }
        public DataTemplate TopBarSeparatorTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Fallback for a null item or a type not matched below.
            DataTemplate ret = base.SelectTemplate(item, container);

            if (item != null)
            {
                if (item is TopBarButtonOption)
                    ret = this.TopBarButtonTemplate;
                else if (item is TopBarComboOption)
                {
                    TopBarComboOption combo = item as TopBarComboOption;
                    if (!combo.ShowSelection)
                        ret = this.TopBarButtonTemplate;
                    else
                        ret = this.TopBarComboTemplate;
                }
                else if (item is TopBarSeparatorOption)
                    ret = this.TopBarSeparatorTemplate;
            }

            return ret;
        }
    }

    /// <summary>
    /// Returns SelectedTemplate when the container's templated parent is the ComboBox itself, which
    /// is the selection box inside the ComboBox's own template. Containers templated by anything
    /// else, such as the drop-down's ComboBoxItem entries, get ListTemplate. It returns null, so
    /// WPF uses its default, when the container is not a FrameworkElement or has no templated
    /// parent.
    /// </summary>
    public class TopBarComboBoxItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SelectedTemplate { get; set; }
        public DataTemplate ListTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate ret = null;

            FrameworkElement elemnt = container as FrameworkElement;

            if (elemnt != null)
            {
                DependencyObject parent = elemnt.TemplatedParent;

                if (parent != null)
                {
                    if (parent is ComboBox)
                    {
                        ret = this.SelectedTemplate;
                    }
                    else
                    {
                        ret = this.ListTemplate;
                    }
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// Data for the yes/no prompt strip. Message is shown through PromptText, ID and Tag let a
    /// PromptResponse handler tell prompts apart, and the Yes or No button sets Result before the
    /// event is raised.
    /// </summary>
    public class TopBarPrompt
    {
        public string Message { get; set; }
        public long ID { get; set; }
        public Object Tag { get; set; }
        public bool Result { get; set; }

        public TopBarPrompt()
        {

        }

        /// <summary>
        /// When omitted, ID defaults to 0 and Tag to null.
        /// </summary>
        public TopBarPrompt(string sMessage, long lID = 0, object oTag = null)
        {
            this.Message = sMessage;
            this.ID = lID;
            this.Tag = oTag;
        }
    }
    /// <summary>
    /// Interaction logic for TopBarControl.xaml
    /// </summary>
    public partial class TopBarControl : UserControl, INotifyPropertyChanged
    {
        const string TAG = "TopBarControl";
        public enum MenuAligmnentOption
        {
            Default,
            Left,
            Right
        }

        /// <summary>
        /// Backing field for Prompt. Null means no prompt, which makes VisibilityPrompt Collapsed
        /// and PromptText empty.
        /// </summary>
        private TopBarPrompt _Prompt = null;

        public event TopBarOptionClickedHandler TopBarOptionClicked;
        public event TopBarComboOptionChangedHandler TopBarComboOptionChanged;
        public event TopBarContextMenuOptionHandler TopBarContextMenuOptionSelected;

        /// <summary>
        /// Options shown on the bar. Replacing the collection raises a change for CombinedCount
        /// through OnItemsSourceChanged. SetVisibilityByID, RecalculateWidth and GetOptionByID cast
        /// each entry to TopBarOption, so every item must be one.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource",
            typeof(IEnumerable),
            typeof(TopBarControl),
            new PropertyMetadata(null, new PropertyChangedCallback(OnItemsSourceChanged)));
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set
            {
                // The Refresh below runs only through this CLR setter; bindings and styles call
                // SetValue directly and skip it.
                SetValue(ItemsSourceProperty, value);
                TopBarItemsControl.Items.Refresh();
            }
        }

        /// <summary>
        /// Options for the overflow menu. They are counted in CombinedCount, and GetOptionByID
        /// searches them after ItemsSource.
        /// </summary>
        public static readonly DependencyProperty MenuItemsSourceProperty =
            DependencyProperty.Register("MenuItemsSource",
            typeof(IEnumerable),
            typeof(TopBarControl),
            new PropertyMetadata(null, new PropertyChangedCallback(OnMenuItemsSourceChanged)));
        public IEnumerable MenuItemsSource
        {
            get { return (IEnumerable)GetValue(MenuItemsSourceProperty); }
            set { SetValue(MenuItemsSourceProperty, value); }
        }
        #region MenuVisibility
        /// <summary>
        /// Collapsed by default, so the menu stays hidden unless the host sets it.
        /// </summary>
        public static readonly DependencyProperty MenuVisibilityProperty =
            DependencyProperty.Register("MenuVisibility",
            typeof(Visibility),
            typeof(TopBarControl),
            new PropertyMetadata(Visibility.Collapsed));
        public Visibility MenuVisibility
        {
            get { return (Visibility)GetValue(MenuVisibilityProperty); }
            set { SetValue(MenuVisibilityProperty, value); }
        }
        #endregion
        #region OpacityBackground
        /// <summary>
        /// Defaults to fully opaque (1.0).
        /// </summary>
        public static readonly DependencyProperty OpacityBackgroundProperty =
            DependencyProperty.Register("OpacityBackground",
            typeof(double),
            typeof(TopBarControl),
            new PropertyMetadata((double)1.0f));
        public double OpacityBackground
        {
            get { return (double)GetValue(OpacityBackgroundProperty); }
            set { SetValue(OpacityBackgroundProperty, value); }
        }
        #endregion
        #region Title
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title",
            typeof(string),
            typeof(TopBarControl),
            new PropertyMetadata((string)null));
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        #endregion
        #region ShowMoreButton
        public static readonly DependencyProperty ShowMoreButtonProperty =
            DependencyProperty.Register("ShowMoreButton",
            typeof(bool),
            typeof(TopBarControl),
            new PropertyMetadata(true));
        public bool ShowMoreButton
        {
            get { return (bool)GetValue(ShowMoreButtonProperty); }
            set { SetValue(ShowMoreButtonProperty, value); }
        }
        #endregion
        #region ShowOptions
        public static readonly DependencyProperty ShowOptionsProperty =
            DependencyProperty.Register("ShowOptions",
            typeof(bool),
            typeof(TopBarControl),
            new PropertyMetadata(true));
        public bool ShowOptions
        {
            get { return (bool)GetValue(ShowOptionsProperty); }
            set { SetValue(ShowOptionsProperty, value); }
        }
        #endregion
        #region ShowTextInput
        /// <summary>
        /// The text input row is hidden by default; when shown, pressing Enter in it raises
        /// OnTextInputChanged.
        /// </summary>
        public static readonly DependencyProperty ShowTextInputProperty =
            DependencyProperty.Register("ShowTextInput",
            typeof(bool),
            typeof(TopBarControl),
            new PropertyMetadata(false));
        public bool ShowTextInput
        {
            get { return (bool)GetValue(ShowTextInputProperty); }
            set { SetValue(ShowTextInputProperty, value); }
        }

        public static readonly DependencyProperty TextInputHintTextProperty =
            DependencyProperty.Register("TextInputHintText",
            typeof(string),
            typeof(TopBarControl),
            new PropertyMetadata(null));
        public string TextInputHintText
        {
            get { return (string)GetValue(TextInputHintTextProperty); }
            set { SetValue(TextInputHintTextProperty, value); }
        }

        /// <summary>
        /// Carries the text box contents at the moment Enter was pressed.
        /// </summary>
        public class TextInputChangedArgs
        {
            public string Text;

            public TextInputChangedArgs(string sText)
            {
                Text = sText;
            }

        }

        public delegate void TextInputEventHandler(object source, TextInputChangedArgs e);
        public event TextInputEventHandler OnTextInputChanged;
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;
        public event RoutedEventHandler ClearSearchClicked;

        /// <summary>
        /// Walks both sources on every read; a null source counts as zero. For example, 3 bar
        /// options and 2 menu options give 5. A change notice is raised only when either source
        /// property is replaced, not when items are added to or removed from the same collection.
        /// </summary>
        public int CombinedCount
        {
            get
            {
                int ret = 0;

                if (this.ItemsSource != null)
                    foreach (object item in this.ItemsSource)
                        ret++;
                if (this.MenuItemsSource != null)
                    foreach (object item in this.MenuItemsSource)
                        ret++;

                return ret;
            }
        }

        public Visibility VisibilityPrompt
        {
            get
            {
                // The strip is visible exactly while a prompt is set.
                if (_Prompt == null)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public string PromptText
        {
            get
            {
                if (_Prompt == null)
                    return "";

                return _Prompt.Message;
            }
        }

        public TopBarPrompt Prompt
        {
            get { return _Prompt; }
            // Raises change notices for both derived properties so the strip's bindings refresh.
            // Setting null hides the strip.
            set
            {
                _Prompt = value;
                this.OnPropertyChanged("VisibilityPrompt");
                this.OnPropertyChanged("PromptText");
            }
        }

        public delegate void TopBarPromptHandler(object source, TopBarPrompt prompt);
        public event TopBarPromptHandler PromptResponse;

        #region ShowSearch
        public static readonly DependencyProperty ShowSearchProperty =
            DependencyProperty.Register("ShowSearch",
            typeof(bool),
            typeof(TopBarControl),
            new PropertyMetadata(false));
        public bool ShowSearch 
        {
            get { return (bool)GetValue(ShowSearchProperty); }
            set { SetValue(ShowSearchProperty, value); }
        }

        /// <summary>
        /// The search list and ID properties below have no change callbacks, so the control's code
        /// does not react when they change.
        /// </summary>
        public static readonly DependencyProperty SearchFieldsProperty =
            DependencyProperty.Register("SearchFields",
            typeof(List<SearchMenuOption>),
            typeof(TopBarControl),
            new PropertyMetadata((PropertyChangedCallback)null));
        public List<SearchMenuOption> SearchFields
        {
            get { return (List<SearchMenuOption>)GetValue(SearchFieldsProperty); }
            set { SetValue(SearchFieldsProperty, value); }
        }

        public static readonly DependencyProperty SearchFilterProperty =
            DependencyProperty.Register("SearchFilter",
            typeof(List<SearchMenuOption>),
            typeof(TopBarControl),
            new PropertyMetadata((PropertyChangedCallback)null));
        
        public List<SearchMenuOption> SearchFilter
        {
            get { return (List<SearchMenuOption>)GetValue(SearchFilterProperty); }
            set { SetValue(SearchFilterProperty, value); }
        }

        public static readonly DependencyProperty SearchByProperty =
            DependencyProperty.Register("SearchBy",
            typeof(List<SearchMenuOption>),
            typeof(TopBarControl),
            new PropertyMetadata((PropertyChangedCallback)null));
        
        public List<SearchMenuOption> SearchBy
        {
            get { return (List<SearchMenuOption>)GetValue(SearchByProperty); }
            set { SetValue(SearchByProperty, value); }
        }

        /// <summary>
        /// Defaults to 0, the same for the other selected search IDs.
        /// </summary>
        public static readonly DependencyProperty SelectedSearchFieldsIDProperty =
            DependencyProperty.Register("SelectedSearchFieldsID",
            typeof(long),
            typeof(TopBarControl),
            new PropertyMetadata((long)0));
        
        public long SelectedSearchFieldsID
        {
            get { return (long)GetValue(SelectedSearchFieldsIDProperty); }
            set { SetValue(SelectedSearchFieldsIDProperty, value); }
        }

        public static readonly DependencyProperty SelectedSearchFilterIDProperty =
            DependencyProperty.Register("SelectedSearchFilterID",
            typeof(long),
            typeof(TopBarControl),
            new PropertyMetadata((long)0));
        
        public long SelectedSearchFilterID
        {
            get { return (long)GetValue(SelectedSearchFilterIDProperty); }
            set { SetValue(SelectedSearchFilterIDProperty, value); }
        }

        public static readonly DependencyProperty SelectedSearchByIDProperty =
            DependencyProperty.Register("SelectedSearchByID",
            typeof(long),
            typeof(TopBarControl),
            new PropertyMetadata((long)0));
        
        public long SelectedSearchByID
        {
            get { return (long)GetValue(SelectedSearchByIDProperty); }
            set { SetValue(SelectedSearchByIDProperty, value); }
        }

        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register("SearchText",
            typeof(string),
            typeof(TopBarControl),
            new PropertyMetadata((PropertyChangedCallback)null));
        
        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }
        #endregion
        #region HintSearch
        /// <summary>
        /// HintSearchText is a plain CLR property, so this callback raises its change notice
        /// whenever HintSearch changes.
        /// </summary>
        public static readonly DependencyProperty HintSearchProperty =
            DependencyProperty.Register("HintSearch",
            typeof(string),
            typeof(TopBarControl),
            new PropertyMetadata(null, new PropertyChangedCallback(HintSearchChanged)));
        public string HintSearch
        {
            get { return (string)GetValue(HintSearchProperty); }
            set { SetValue(HintSearchProperty, value); }
        }

        private static void HintSearchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TopBarControl control = d as TopBarControl;

            if (control != null)
                control.OnPropertyChanged("HintSearchText");
        }

        /// <summary>
        /// Falls back to the localized "Search" string when HintSearch is null, empty or
        /// whitespace. For example, a hint of "   " shows the fallback.
        /// </summary>
        public string HintSearchText
        {
            get
            {
                if(!string.IsNullOrWhiteSpace(this.HintSearch))
                    return this.HintSearch;
                
                return App.GetString("Search");
            }
        }

        #endregion
        #region MenuAlignment
        public static readonly DependencyProperty MenuAlignmentProperty =
            DependencyProperty.Register("MenuAlignment",
            typeof(MenuAligmnentOption),
            typeof(TopBarControl),
            new PropertyMetadata(MenuAligmnentOption.Default));
        
        public MenuAligmnentOption MenuAlignment
        {
            get { return (MenuAligmnentOption)GetValue(MenuAlignmentProperty); }
            set { SetValue(MenuAlignmentProperty, value); }
        }
        #endregion

        /// <summary>
        /// InitializeComponent must run first, because it creates TextBlockTitle. In library mode
        /// the title is then shrunk to font size 20.
        /// </summary>
        public TopBarControl()
        {
            InitializeComponent();

            if( App.IsLibrary )
                this.TextBlockTitle.FontSize = 20;
        }

        /// <summary>
        /// The sender's DataContext is the TopBarOption bound by the item template. A combo option
        /// drawn as a button (ShowSelection false) opens its options popup and returns without
        /// raising TopBarOptionClicked. Every other option raises it.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {

            TopBarOption option = (TopBarOption)((Button)sender).DataContext;

            if (option is TopBarComboOption combo)
            {
                if (!combo.ShowSelection)
                {
                    this.ShowContextMenuOption(option);

                    return;
                }
            }

            // If the subscriber is registered...
            if (this.TopBarOptionClicked != null)
                // Call the subscriber to action
                this.TopBarOptionClicked(option);
        }

        /// <summary>
        /// Passes the option bound to the combo box. Because this handles SelectionChanged, it runs
        /// for selection changes made from code as well as by the user.
        /// </summary>
        private void TopBarComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If the subscriber is registered...
            if (this.TopBarComboOptionChanged != null)
                // Call the subscriber to action
                this.TopBarComboOptionChanged((TopBarComboOption)((ComboBox)sender).DataContext);
        }

        /// <summary>
        /// Changes only the first option with a matching ID. Nothing happens when no option
        /// matches.
        /// </summary>
        public void SetVisibilityByID(int id, Visibility visibility)
        {
            foreach (TopBarOption option in this.ItemsSource as IEnumerable)
            {
                if (option.ID == id)
                {
                    option.Visibility = visibility;
                    break;
                }
            }
        }

        /// <summary>
        /// Sizes the combo box to its widest entry. Each entry's Name is measured with a detached
        /// TextBlock at the bottom font size, and MinWidth is set to the widest plus 30. For
        /// example, a widest entry of 84 gives a MinWidth of 114. An empty combo keeps its
        /// MinWidth. Every item must be a TopBarComboOption.Option.
        /// </summary>
        private void TopBarComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;

            double dMaxWidth = 0.0f;
            TextBlock text = new TextBlock();
            double size1 = (double)this.FindResource("TopBarComboItemFontSizeTop");
            double size2 = (double)this.FindResource("TopBarComboItemFontSizeBottom");
            // With infinite available space, Measure reports the text's natural width on one line.
            Size maxSzie = new Size(Double.PositiveInfinity, Double.PositiveInfinity);

            if (combo != null)
            {
                foreach (TopBarComboOption.Option option in combo.Items)
                {
                    text.Text = option.Name;
                    text.FontSize = size2;
                    text.Measure(maxSzie);

                    if (text.DesiredSize.Width > dMaxWidth)
                        dMaxWidth = text.DesiredSize.Width;
                }

                if (dMaxWidth > 0)
                {
                    combo.MinWidth = dMaxWidth + 30;
                }
            }
        }

        public delegate void TopBarOptionClickedHandler(TopBarOption item);
        public delegate void TopBarComboOptionChangedHandler(TopBarComboOption item);
        public delegate void TopBarContextMenuOptionHandler(TopBarOption item, TopBarComboOption.Option option);


        private void TopBarControlRef_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Log.d(TAG, "Size: " + e.NewSize.ToString());
        }

        /// <summary>
        /// Meant to be called repeatedly, for example as the host resizes. Each call hides at most
        /// one option or shows at most one option again, then invalidates measure so the next pass
        /// sees the change. The sum of the items' desired width and the right panel's width is
        /// compared with dWidth. For example, with dWidth 500, items 450 and panel 80, the total of
        /// 530 is too wide, so the last visible option is hidden.
        /// </summary>
        public void RecalculateWidth(double dWidth)
        {
            if (this.ItemsSource == null)
                return;

            List<TopBarOption> list = new List<TopBarOption>();
            List<TopBarOption> hidden = new List<TopBarOption>();

            // Collapsed options without HiddenDueToSize are left alone, and options with Hidden
            // visibility go into neither list.
            foreach (TopBarOption option in this.ItemsSource as IEnumerable)
            {
                if (option.Visibility == Visibility.Visible)
                    list.Add(option);
                else if (option.Visibility == Visibility.Collapsed && option.HiddenDueToSize)
                    hidden.Add(option);
            }

            // DesiredSize comes from the last measure pass, so it reflects the layout before this
            // call's changes.
            double actualItemsWidth = this.TopBarItemsControl.DesiredSize.Width;
            double rightButtonWidth = this.RightButtonPanel.ActualWidth;

            TopBarOption toHide = null;

            if (actualItemsWidth + rightButtonWidth > dWidth && list.Count > 0)
            {
                toHide = list[list.Count - 1];
                list.RemoveAt(list.Count - 1);

                toHide.HiddenDueToSize = true;
                // The rendered width is stored before collapsing, because a collapsed container no
                // longer has a usable width. The restore branch needs this stored width to test
                // whether the option fits again.
                toHide.ActualWidth = ((FrameworkElement)this.TopBarItemsControl.ItemContainerGenerator.ContainerFromItem(toHide)).ActualWidth;
                toHide.Visibility = Visibility.Collapsed;
            }
            else if (actualItemsWidth + rightButtonWidth < dWidth && hidden.Count > 0 && hidden[0].ActualWidth + actualItemsWidth + rightButtonWidth < dWidth)
            {
                // The fist item is the one with probable higher priority.
                hidden[0].Visibility = Visibility.Visible;
                hidden.RemoveAt(0);
            }

            this.InvalidateMeasure();
        }

        /// <summary>
        /// The static callback forwards to the instance so it can raise its own property change
        /// notice.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TopBarControl control = d as TopBarControl;

            if (control != null)
                control.OnItemsSourceChanged();
        }

        private void OnItemsSourceChanged()
        {
            this.OnPropertyChanged("CombinedCount");
        }

        /// <summary>
        /// The static callback forwards to the instance so it can raise its own property change
        /// notice.
        /// </summary>
        private static void OnMenuItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TopBarControl control = d as TopBarControl;

            if (control != null)
                control.OnMenuItemsSourceChanged();
        }

        private void OnMenuItemsSourceChanged()
        {
            this.OnPropertyChanged("CombinedCount");
        }

        /// <summary>
        /// Works as a toggle: if either popup is open, it closes both and returns. Otherwise the
        /// main menu opens only when ContextMenuList has at least one item. A single MoveNext
        /// checks this without counting the whole list.
        /// </summary>
        private void ButtonContextMenu_Click(object sender, RoutedEventArgs e)
        {
            if (this.PopupContextMenu.IsOpen || this.PopupContextMenuComboOptions.IsOpen)
            {
                this.CloseContextMenu();
                return;
            }

            if (this.ContextMenuList.ItemsSource == null)
                return;

            IEnumerator enumerator = this.ContextMenuList.ItemsSource.GetEnumerator();
            enumerator.Reset();
            bool hasOptions = enumerator.MoveNext();

            // Dont display meny if no opitons
            if (!hasOptions)
                return;

            // Adjust the alignment to match the control
            bool prevAlignment = this.AdjustDropAlignment(false);

            this.ContextMenuList.ClearSelection();
            // The popup is placed when IsOpen is set, so the changed drop alignment only needs to
            // hold across this assignment.
            this.PopupContextMenu.IsOpen = true;
            this.PopupContextMenuComboOptions.IsOpen = false;

            // Put it back
            this.AdjustDropAlignment(prevAlignment);
        }

        /// <summary>
        /// Options that are not TopBarComboOption are ignored. Tag remembers the combo, so
        /// ContextMenuComboOptionsList_ItemSelected knows which option's selection to update. The
        /// popup is anchored at ContextMenuPopupPoint and replaces the main menu.
        /// </summary>
        private void ShowContextMenuOption(TopBarOption option)
        {
            if (option == null)
                return;

            if (option is TopBarComboOption combo)
            {
                this.PopupContextMenuComboOptions.PlacementTarget = ContextMenuPopupPoint as UIElement;
                this.ContextMenuComboOptionsList.ItemsSource = combo.Options;
                this.ContextMenuComboOptionsList.Tag = combo;
                this.ContextMenuComboOptionsList.ClearSelection();

                // Adjust the alignment to match the control
                bool prevAlignment = this.AdjustDropAlignment(false);

                this.PopupContextMenuComboOptions.IsOpen = true;
                this.PopupContextMenu.IsOpen = false;

                // Put it back
                this.AdjustDropAlignment(prevAlignment);
            }
        }

        /// <summary>
        /// A null selection does nothing. A combo entry opens its options popup, and
        /// ShowContextMenuOption closes the main menu. Any other entry closes the menu and raises
        /// TopBarOptionClicked.
        /// </summary>
        private void ContextMenuList_ItemSelected(object source, ContextMenuList.ItemSelectedArgs e)
        {
            TopBarOption option = (TopBarOption)e.Selected;
            PopupContextMenuComboOptions.PlacementTarget = ContextMenuPopupPoint as UIElement;

            if (option != null)
            {
                if (option is TopBarComboOption)
                {

                    this.ShowContextMenuOption(option);
                }
                else
                {
                    this.PopupContextMenu.IsOpen = false;

                    // If the subscriber is registered...
                    if (this.TopBarOptionClicked != null)
                        // Call the subscriber to action
                        this.TopBarOptionClicked(option);
                }
            }
        }

        /// <summary>
        /// The list's Tag decides the mode. A TopBarComboOption in Tag means the pick updates that
        /// combo's SelectedOption and raises TopBarComboOptionChanged. Any other Tag, set by
        /// Button_ContextMenuOpening, means the pick raises TopBarContextMenuOptionSelected with
        /// the owning option and the chosen entry.
        /// </summary>
        private void ContextMenuComboOptionsList_ItemSelected(object source, ContextMenuList.ItemSelectedArgs e)
        {
            TopBarComboOption combo = this.ContextMenuComboOptionsList.Tag as TopBarComboOption;

            if (combo != null)
            {
                TopBarComboOption.Option prevSelected = combo.SelectedOption;

                combo.SelectedOption = e.Selected as TopBarComboOption.Option;
                this.PopupContextMenuComboOptions.IsOpen = false;
                this.ContextMenuList.ClearSelection();

                // If the subscriber is registered...
                if (this.TopBarComboOptionChanged != null)
                    // Call the subscriber to action
                    this.TopBarComboOptionChanged(combo);

                // A checkable entry is reported to handlers as the new selection, but afterwards
                // the combo's selected option goes back to the previous one.
                if (combo.SelectedOption.Checkable)
                    combo.SelectedOption = prevSelected;
            }
            else
            {
                this.PopupContextMenuComboOptions.IsOpen = false;
                this.ContextMenuList.ClearSelection();

                if (e.Selected != null)
                {
                    TopBarComboOption.Option option = e.Selected as TopBarComboOption.Option;

                    // If the subscriber is registered...
                    if (this.TopBarContextMenuOptionSelected != null)
                        // Call the subscriber to action
                        this.TopBarContextMenuOptionSelected(this.ContextMenuComboOptionsList.Tag as TopBarOption, option);

                }
            }
        }

        /// <summary>
        /// Searches ItemsSource first and then MenuItemsSource; the first match wins. An ID present
        /// in both sources returns the bar option, and null is returned when neither source
        /// matches.
        /// </summary>
        public TopBarOption GetOptionByID(long lID)
        {
            TopBarOption ret = null;

            if (ret == null && this.ItemsSource != null)
            {
                foreach (TopBarOption option in this.ItemsSource as IEnumerable)
                {
                    if (option.ID == lID)
                    {
                        ret = option;
                        break;
                    }
                }
            }

            if (ret == null && this.MenuItemsSource != null)
            {
                foreach (TopBarOption option in this.MenuItemsSource as IEnumerable)
                {
                    if (option.ID == lID)
                    {
                        ret = option;
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Setting IsOpen to false on an already closed popup has no effect, so this can be called
        /// at any time.
        /// </summary>
        public void CloseContextMenu()
        {
            this.PopupContextMenu.IsOpen = false;
            this.PopupContextMenuComboOptions.IsOpen = false;
        }

        /// <summary>
        /// SystemParameters.MenuDropAlignment has no public setter, so this writes its private
        /// static backing field by reflection. It returns the value before the change so the caller
        /// can restore it. The setting is process-wide and applies to any menu or popup placed
        /// while it holds; false means drop-downs are left-aligned with their target.
        /// </summary>
        private bool AdjustDropAlignment(bool bValue)
        {
            FieldInfo field = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);
            bool prevAlignment = SystemParameters.MenuDropAlignment;

            // Set the alighment untill the popup is opened
            field.SetValue(null, bValue);
            return prevAlignment;
        }

        /// <summary>
        /// Raises OnTextInputChanged only for Enter or Return with non-blank text. The text box is
        /// not cleared here; ClearTextBoxInput does that.
        /// </summary>
        private void TextBoxInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                if (!string.IsNullOrWhiteSpace(this.TextBoxInput.Text))
                {
                    if (this.OnTextInputChanged != null)
                        this.OnTextInputChanged(this, new TextInputChangedArgs(this.TextBoxInput.Text));
                }
            }
        }

        public void ClearTextBoxInput()
        {
            this.TextBoxInput.Text = null;
        }

        protected void OnPropertyChanged(string sProperty)
        {
            // If the subscriber is registered...
            if (PropertyChanged != null)
                // Call the subscriber to action
                PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
        }

        /// <summary>
        /// Sets Result to true, passes the prompt to PromptResponse handlers, then clears Prompt,
        /// which hides the strip. Handlers receive null if no prompt was set.
        /// </summary>
        private void ButtonPromptYes_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonPromptYes_Click()");

            if (this.Prompt != null)
                this.Prompt.Result = true;

            if (this.PromptResponse != null)
                this.PromptResponse(this, this.Prompt);

            this.Prompt = null;
        }

        /// <summary>
        /// Sets Result to false, passes the prompt to PromptResponse handlers, then clears Prompt,
        /// which hides the strip. Handlers receive null if no prompt was set.
        /// </summary>
        private void ButtonPromptNo_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonPromptNo_Click()");

            if (this.Prompt != null)
                this.Prompt.Result = false;

            if (this.PromptResponse != null)
                this.PromptResponse(this, this.Prompt);

            this.Prompt = null;
        }

        /// <summary>
        /// Replaces the button's context menu with the options popup, anchored at the button. The
        /// entries come from FillContextMenuOptions; each BaseOption's Value, Name and Tag are
        /// copied into a TopBarComboOption.Option. If the right-clicked option is itself a
        /// TopBarComboOption, a pick from this list is handled as a combo selection, because Tag
        /// then holds a combo.
        /// </summary>
        private void Button_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                TopBarOption option = (TopBarOption)((Button)sender).DataContext;
                List<Options.BaseOption<long>> baseOptions = new List<Options.BaseOption<long>>();

                option.FillContextMenuOptions(baseOptions);

                if (baseOptions.Count > 0)
                {
                    List<TopBarComboOption.Option> options = new List<TopBarComboOption.Option>();
                    foreach (Options.BaseOption<long> baseOption in baseOptions)
                    {
                        TopBarComboOption.Option topOption = new TopBarComboOption.Option(baseOption.Value, baseOption.Name);
                        topOption.Tag = baseOption.Tag;
                        options.Add(topOption);
                    }

                    this.PopupContextMenuComboOptions.PlacementTarget = (UIElement)button;
                    this.ContextMenuComboOptionsList.ItemsSource = options;
                    this.ContextMenuComboOptionsList.Tag = option;
                    this.ContextMenuComboOptionsList.ClearSelection();

                    // Adjust the alignment to match the control
                    bool prevAlignment = this.AdjustDropAlignment(false);

                    this.PopupContextMenuComboOptions.IsOpen = true;

                    // Put it back
                    this.AdjustDropAlignment(prevAlignment);
                }
                // Marking the event handled stops the button's own context menu from opening, even
                // when the option offered no entries.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Does nothing while the search field is hidden.
        /// </summary>
        public void FocusOnSearch()
        {
            if (!this.ShowSearch)
                return;
            
            Log.d(TAG, "FocusOnSearch()");
            this.SearchControl.Focus();
        }

        private void SearchControl_ClearSearchClicked(object sender, RoutedEventArgs e)
        {
            // SetCurrentValue clears the text without removing a binding set on SearchText. The
            // event is then forwarded with a new RoutedEventArgs.
            this.SetCurrentValue(SearchTextProperty, null);

            if (this.ClearSearchClicked != null)
                this.ClearSearchClicked(this, new RoutedEventArgs());
        }
    }
}
