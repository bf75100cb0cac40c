/*
 * Hosts a side bar of selectable options, split into a top and a bottom list, beside a content
 * frame that shows the page for the chosen option. Choosing an option, in the list or through
 * SelectedViewID or ChangeCurrentPage, saves the page being left in a cache keyed by option ID. It
 * then either restores the cached page for the new option or navigates the frame to a URI, which
 * comes from OptionSelected handlers or the option itself. Parameters move between pages through
 * NextParameters and OutgoingParameters, which NavigationService_LoadCompleted merges into the
 * loaded page and then clears. The panel's open state is kept in step with window width and with
 * the visibility properties that the XAML binds to.
 */
#pragma warning disable 1591

namespace QuaviRex.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using System.Windows.Media;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Input;
    using System.Windows.Interop;
    using QuaviRex.Extensions;
    using QuaviRex.Pages;
    using QuaviRex.Helpers;
    using QuaviRex.Objects;

    /// <summary>
    /// Interaction logic for NavigationBar.xaml
    /// </summary>
    public partial class NavigationBar : UserControl, INotifyPropertyChanged
    {
        #region private fields

        private const string TAG = "NavigationBar";

        private Uri _SettingsUri = null;
        /// <summary>
        /// Setting a URI also shows the settings option, and setting null collapses it, so the two
        /// values never disagree when changed through this property.
        /// </summary>
        public Uri SettingsUri 
        {
            get
            {
                return _SettingsUri;
            }
            set
            {
                _SettingsUri = value;

                SettingsOptionVisibility = (value != null) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Parameters queued for the next page to load. ChangeCurrentPage sets them before changing
        /// a list selection, and they are consumed once, either by the navigation in
        /// OptionList_SelectionChanged or by NavigationService_LoadCompleted, which resets them to
        /// null.
        /// </summary>
        public PageParameters NextParameters;
        /// <summary>
        /// Parameters taken from the page being left when an option is selected; they are merged
        /// into the parameters of the page that loads next.
        /// </summary>
        public PageParameters OutgoingParameters;

        /// <summary>
        /// One page instance per option ID, so returning to an option shows the same page object
        /// instead of creating a new one; a later store under the same ID replaces the earlier
        /// page.
        /// </summary>
        private Dictionary<long, BasePage> DictionaryTopBarIDToContentCache = new Dictionary<long, BasePage>();

        /// <summary>
        /// State passed to Refresh; when set, NavigationService_LoadCompleted hands it to the
        /// loaded page through LoadFrameState.
        /// </summary>
        private object SaveState = null;

        /// <summary>
        /// UriCurrent and ParametersCurrent describe the page last navigated to; the Previous pair
        /// keeps the one before it, which GoBack uses when the frame journal is empty.
        /// </summary>
        private Uri UriCurrent = null;
        private Uri UriPrevious = null;
        private PageParameters ParametersCurrent = null;
        private PageParameters ParametersPrevious = null;

        /// <summary>
        /// Public delegate raised from ContentFrame_Navigated with the frame's own event arguments;
        /// null means no listener.
        /// </summary>
        public NavigatedEventHandler FrameNavigated = null;

        #endregion private fields

        #region dependency properties

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(NavigationBar), new PropertyMetadata(null));
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty BottomItemsSourceProperty = DependencyProperty.Register("BottomItemsSource", typeof(IEnumerable), typeof(NavigationBar), new PropertyMetadata(null));
        public IEnumerable BottomItemsSource
        {
            get { return (IEnumerable)GetValue(BottomItemsSourceProperty); }
            set { SetValue(BottomItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty SelectedBackgroundColorProperty = DependencyProperty.Register("SelectedBackgroundColor", typeof(Brush), typeof(NavigationBar), new PropertyMetadata(null));
        public Brush SelectedBackgroundColor
        {
            get { return (Brush)GetValue(SelectedBackgroundColorProperty); }
            set { SetValue(SelectedBackgroundColorProperty, value); }
        }

        public static readonly DependencyProperty SelectedForegroundColorProperty = DependencyProperty.Register("SelectedForegroundColor", typeof(Brush), typeof(NavigationBar), new PropertyMetadata(null));
        public Brush SelectedForegroundColor
        {
            get { return (Brush)GetValue(SelectedForegroundColorProperty); }
            set { SetValue(SelectedForegroundColorProperty, value); }
        }

        public static readonly DependencyProperty MouseOverBackgroundColorProperty = DependencyProperty.Register("MouseOverBackgroundColor", typeof(Brush), typeof(NavigationBar), new PropertyMetadata(null));
        public Brush MouseOverBackgroundColor
        {
            get { return (Brush)GetValue(MouseOverBackgroundColorProperty); }
            set { SetValue(MouseOverBackgroundColorProperty, value); }
        }

        public static readonly DependencyProperty MouseOverForegroundColorProperty = DependencyProperty.Register("MouseOverForegroundColor", typeof(Brush), typeof(NavigationBar), new PropertyMetadata(null));
        public Brush MouseOverForegroundColor
        {
            get { return (Brush)GetValue(MouseOverForegroundColorProperty); }
            set { SetValue(MouseOverForegroundColorProperty, value); }
        }

        public static readonly DependencyProperty SideBarBackgroundProperty = DependencyProperty.Register("SideBarBackground", typeof(Color), typeof(NavigationBar), new PropertyMetadata(default(Color)));
        public Color SideBarBackground
        {
            get { return (Color)GetValue(SideBarBackgroundProperty); }
            set { SetValue(SideBarBackgroundProperty, value); }
        }

        public static readonly DependencyProperty SideBarForegroundProperty = DependencyProperty.Register("SideBarForeground", typeof(Brush), typeof(NavigationBar), new PropertyMetadata(null));
        public Brush SideBarForeground
        {
            get { return (Brush)GetValue(SideBarForegroundProperty); }
            set { SetValue(SideBarForegroundProperty, value); }
        }

        /// <summary>
        /// The change callback raises IsPanelOpenChanged on every value change, including changes
        /// made through a binding that bypasses the CLR setter below.
        /// </summary>
        public static readonly DependencyProperty IsPanelOpenProperty = DependencyProperty.Register("IsPanelOpen", typeof(bool), typeof(NavigationBar), new PropertyMetadata(false, new PropertyChangedCallback(OnIsPanelOpenChanged)));
        public bool IsPanelOpen
        {
            get { return (bool)GetValue(IsPanelOpenProperty); }
            set
            {
                // The setter and the PanelOpenVisibility setter update each other; each one writes
                // the other only when the values differ, which stops the two setters from calling
                // each other forever. WPF bindings call SetValue directly, so this syncing and
                // these notifications run only when the property is set from code.
                SetValue(IsPanelOpenProperty, value);

                if (PanelOpenVisibility != ((value) ? Visibility.Visible : Visibility.Collapsed))
                {
                    PanelOpenVisibility = (value) ? Visibility.Visible : Visibility.Collapsed;
                }

                // These visibility properties are computed from IsPanelOpen, so bindings to them
                // must be told to re-read after every change.
                OnPropertyChanged("UpdateMessageVisibility");
                OnPropertyChanged("EvalMessageVisibility");
                OnPropertyChanged("LoggedInUserVisibility");
            }
        }

        public delegate void IsPanelOpenChangedHandler(object source, IsPanelOpenChangedArgs e);
        public event IsPanelOpenChangedHandler IsPanelOpenChanged = null;

        public class IsPanelOpenChangedArgs
        {
            public IsPanelOpenChangedArgs()
            {
            }
        }

        private static void OnIsPanelOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NavigationBar)d).OnIsPanelOpenChanged();
        }

        /// <summary>
        /// The event arguments carry no data; listeners read IsPanelOpen from the source control.
        /// </summary>
        private void OnIsPanelOpenChanged()
        {
            if (IsPanelOpenChanged != null)
            {
                IsPanelOpenChangedArgs args = new IsPanelOpenChangedArgs()
                {
                };
                IsPanelOpenChanged(this, args);
            }
        }

        public static readonly DependencyProperty PanelOpenVisibilityProperty = DependencyProperty.Register("PanelOpenVisibility", typeof(Visibility), typeof(NavigationBar), new PropertyMetadata(Visibility.Collapsed)); 
        public Visibility PanelOpenVisibility
        {
            get { return (Visibility)GetValue(PanelOpenVisibilityProperty); }
            set
            {
                SetValue(PanelOpenVisibilityProperty, value);

                // Mirrors the panel state back into IsPanelOpen: Visible maps to true, and
                // Collapsed or Hidden map to false.
                if (IsPanelOpen != (value == Visibility.Visible))
                {
                    IsPanelOpen = (value == Visibility.Visible);
                }

                OnPropertyChanged("UpdateMessageVisibility");
                OnPropertyChanged("EvalMessageVisibility");
                OnPropertyChanged("TooltipVisibility");
                OnPropertyChanged("LoggedInUserVisibility");
            }
        }

        public delegate void OptionSelectedHandler(object source, OptionSelectedArgs e);
        public event OptionSelectedHandler OptionSelected = null;

        /// <summary>
        /// Sent to OptionSelected handlers, which may fill NavigationUri or NavigationData to
        /// replace the option's own values when a new page is created; when the page comes from
        /// cache, these values are not used.
        /// </summary>
        public class OptionSelectedArgs
        {
            public NavigationBarOption Option = null;
            public Uri NavigationUri = null;
            public object NavigationData = null;

            public OptionSelectedArgs(NavigationBarOption option)
            {
                Option = option;
            }
        }

        /// <summary>
        /// Computed from PanelOpenVisibility and the control's own Visibility; it is refreshed only
        /// through the PanelOpenVisibility setter.
        /// </summary>
        public Visibility TooltipVisibility
        {
            get
            {
                if (PanelOpenVisibility != Visibility)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A width threshold for the host window: above it the panel opens, below it the panel
        /// closes, and 0, the default, turns automatic opening off.
        /// </summary>
        public static new readonly DependencyProperty WindowWidthPanelOpenProperty = DependencyProperty.Register("WindowWidthPanelOpen", typeof(double), typeof(NavigationBar), new PropertyMetadata(0.0));
        public double WindowWidthPanelOpen
        {
            get { return (double)GetValue(WindowWidthPanelOpenProperty); }
            set { SetValue(WindowWidthPanelOpenProperty, value); }
        }

        public static readonly DependencyProperty SettingsOptionVisibilityProperty = DependencyProperty.Register("SettingsOptionVisibility", typeof(Visibility), typeof(NavigationBar), new PropertyMetadata(Visibility.Collapsed));
        public Visibility SettingsOptionVisibility
        {
            get { return (Visibility)GetValue(SettingsOptionVisibilityProperty); }
            set { SetValue(SettingsOptionVisibilityProperty, value); }
        }

        /// <summary>
        /// The change callback re-notifies UpdateMessageVisibility so that the hyperlink appears or
        /// hides as soon as a message is set or cleared.
        /// </summary>
        public static readonly DependencyProperty UpdateMessageProperty = DependencyProperty.Register("UpdateMessage", typeof(string), typeof(NavigationBar), new PropertyMetadata(null, new PropertyChangedCallback(UpdateMessageChanged)));
        public string UpdateMessage
        {
            get { return (string)GetValue(UpdateMessageProperty); }
            set { SetValue(UpdateMessageProperty, value); }
        }

        /// <summary>
        /// No change callback is registered here, so EvalMessageVisibility is re-read only when the
        /// panel state changes or when the control loads.
        /// </summary>
        public static readonly DependencyProperty EvalMessageProperty = DependencyProperty.Register("EvalMessage", typeof(string), typeof(NavigationBar), new PropertyMetadata(null));
        public string EvalMessage
        {
            get { return (string)GetValue(EvalMessageProperty); }
            set { SetValue(EvalMessageProperty, value); }
        }

        public static readonly DependencyProperty LoggedInUserProperty = DependencyProperty.Register("LoggedInUser", typeof(string), typeof(NavigationBar), new PropertyMetadata(null, new PropertyChangedCallback(LoggedInUserChanged)));
        public string LoggedInUser
        {
            get { return (string)GetValue(LoggedInUserProperty); }
            set { SetValue(LoggedInUserProperty, value); }
        }

        /// <summary>
        /// Shown only when a user name has visible characters and the panel is open; a name of only
        /// spaces counts as empty.
        /// </summary>
        public Visibility LoggedInUserVisibility
        {
            get
            {
                if (string.IsNullOrWhiteSpace(LoggedInUser) || !IsPanelOpen)
                {
                    return System.Windows.Visibility.Collapsed;
                }
                return System.Windows.Visibility.Visible;
            }
        }

        public event RoutedEventHandler UpdateMessageClicked;

        public event RoutedEventHandler EvalMessageClicked;

        #endregion dependency properties

        #region properties

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When both lists have a selection, the top list wins; null means nothing is selected.
        /// </summary>
        public NavigationBarOption SelectedOption
        {
            get
            {
                NavigationBarOption option = null;

                if (OptionList.SelectedItem != null)
                {
                    option = (NavigationBarOption)OptionList.SelectedItem;
                }
                else if (BottomOptionList.SelectedItem != null)
                {
                    option = (NavigationBarOption)BottomOptionList.SelectedItem;
                }

                return option;
            }

        }

        /// <summary>
        /// Returns the selected option's ID, or 0 when neither list has a selection.
        /// </summary>
        public long SelectedViewID
        {
            get
            {
                if (OptionList.SelectedItem != null)
                {
                    return ((NavigationBarOption)OptionList.SelectedItem).ID;
                }
                else if (BottomOptionList.SelectedItem != null)
                {
                    return ((NavigationBarOption)BottomOptionList.SelectedItem).ID;
                }

                return 0;
            }
            set
            {
                // A different ID selects the matching option, searching the top list first and
                // then the bottom list, and clears the other list. That selection change runs
                // OptionList_SelectionChanged, which does the navigation. An ID found in neither
                // list changes nothing.
                if (SelectedViewID != value)
                {
                    // Logs the ID being replaced, not the new value.
                    Log.d(TAG, "SelectedViewID=" + SelectedViewID.ToString());
                    bool fFound = false;
                    foreach (NavigationBarOption opt in ItemsSource)
                    {
                        if (opt.ID == value)
                        {
                            fFound = true;
                            OptionList.SelectedItem = opt;
                            BottomOptionList.SelectedItem = null;
                            break;
                        }
                    }

                    if (!fFound)
                    {
                        foreach (NavigationBarOption opt in BottomItemsSource)
                        {
                            if (opt.ID == value)
                            {
                                fFound = true;
                                BottomOptionList.SelectedItem = opt;
                                OptionList.SelectedItem = null;
                                break;
                            }
                        }
                    }
                }
                else // The view is currently displayed, reload
                {
                    // Setting the ID that is already selected does not navigate. Pending
                    // NextParameters are merged with OutgoingParameters and assigned to the
                    // current page so that it can reload with them. Without pending parameters,
                    // nothing happens.
                    if (ContentFrame != null)
                    {
                        if (ContentFrame.Content is BasePage page)
                        {
                            if (NextParameters != null)
                            {
                                Log.d(TAG, "SelectedViewID same, reloading parameters");
                                UpdateCurrentInfo(UriCurrent, NextParameters);

                                PageParameters parmReload = new PageParameters(NextParameters);
                                parmReload.Add(OutgoingParameters);

                                page.Parameters = parmReload;

                                NextParameters = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Caches the current page first so that a later selection of the same option restores it.
        /// Clearing both lists raises SelectionChanged with no added items, which does nothing, and
        /// navigating to null empties the frame.
        /// </summary>
        public void ClearSelection()
        {
            Log.d(TAG, "ClearSelection()");

            StoreFrameInCache();

            OptionList.SelectedItem = null;
            BottomOptionList.SelectedItem = null;

            ContentFrame.Navigate(null);
        }

        /// <summary>
        /// A null frame content gives null; content of any other type than BasePage throws on the
        /// cast.
        /// </summary>
        public BasePage ContentPage
        {
            get
            {
                return (BasePage)ContentFrame.Content;
            }
        }

        /// <summary>
        /// Defaults to true; the control's code only stores this value and leaves its use to
        /// bindings.
        /// </summary>
        public static readonly DependencyProperty ShowSideBarProperty = DependencyProperty.Register("ShowSideBar", typeof(bool), typeof(NavigationBar), new PropertyMetadata(true));
        public bool ShowSideBar
        {
            get { return (bool)GetValue(ShowSideBarProperty); }

            set
            {
                SetValue(ShowSideBarProperty, value);
            }
        }

        /// <summary>
        /// The same dictionary whose merged dictionaries UpdateIconStyle changes.
        /// </summary>
        public ResourceDictionary SideBarResources
        {
            get
            {
                return GridSideBar.Resources;
            }
        }

        #endregion properties

        #region constructor

        public NavigationBar()
        {
            // The frame's handlers are attached after InitializeComponent because ContentFrame
            // exists only after the XAML is loaded.
            InitializeComponent();

            this.ContentFrame.NavigationService.LoadCompleted += NavigationService_LoadCompleted;
            this.ContentFrame.Navigating += ContentFrame_Navigating;
            this.ContentFrame.Navigated += ContentFrame_Navigated;
        }

        #endregion constructor

        #region events

        private void MenuOpenClose_Click(object sender, RoutedEventArgs e)
        {
            IsPanelOpen = !IsPanelOpen;
        }

        private void OptionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While the database is missing or closed, no option can be chosen: both selections
            // are reset at once. The resulting SelectionChanged events come back here and stop at
            // this check.
            if (App.DB == null || !App.DB.IsOpen)
            {
                OptionList.SelectedIndex = -1;
                BottomOptionList.SelectedIndex = -1;
                return;
            }

            // A change that only removes items, such as clearing a list, has no added item and is
            // ignored.
            if (e != null && e.AddedItems != null && e.AddedItems.Count > 0)
            {
                NavigationBarOption option = (NavigationBarOption)e.AddedItems[0];

                Uri uri = null;
                object navigationData = null;

                Log.d(TAG, "OptionList_SelectionChanged() START " + option.Name);

                // Turn off selection for lists when selection is made on the other
                if (option.IsSyncOption)
                {
                    BottomOptionList.SelectedItem = null;
                }
                else if (sender == OptionList)
                {
                    BottomOptionList.SelectedItem = null;
                }
                else if (sender == BottomOptionList)
                {
                    OptionList.SelectedItem = null;
                }

                // Reset first so that parameters from an earlier page never carry over when the
                // current content is not a BasePage.
                OutgoingParameters = null;

                if (ContentFrame.Content != null
                    && (ContentFrame.Content is BasePage))
                {
                    BasePage basePage = ContentFrame.Content as BasePage;
                    if (basePage != null)
                    {
                        OutgoingParameters = basePage.OutgoingParameters;
                    }
                }

                // Stores the page being left under the option in ContentFrame.Tag, which still
                // names the previous option because the list selection has already changed and Tag
                // is updated only in NavigationService_LoadCompleted.
                StoreFrameInCache();

                // If the option was already cached, restore it, otherwise navigate to the new page and cache it
                if (!RestoreFrameFromCache(option.ID))
                {
                    Log.d(TAG, "OptionList_SelectionChanged() Creating new page");

                    // Handlers may replace the option's URI and data; values they leave null fall
                    // back to the option's own NavigationUri and NavigationData below.
                    if (OptionSelected != null)
                    {
                        NavigationBar.OptionSelectedArgs args = new NavigationBar.OptionSelectedArgs(option);
                        OptionSelected(this, args);

                        if (args.NavigationUri != null)
                        {
                            uri = args.NavigationUri;
                        }

                        if (args.NavigationData != null)
                        {
                            navigationData = args.NavigationData;
                        }
                    }

                    if (uri == null)
                    {
                        uri = option.NavigationUri;
                    }

                    if (navigationData == null)
                    {
                        navigationData = option.NavigationData;
                    }

                    // Queued NextParameters take priority over the option's navigation data; the
                    // data is recorded as current parameters only if it is a PageParameters. An
                    // option with no URI leaves the frame unchanged.
                    if (uri != null)
                    {
                        if (NextParameters != null)
                        {
                            UpdateCurrentInfo(uri, NextParameters);

                            ContentFrame.Navigate(uri, NextParameters);

                            NextParameters = null;
                        }
                        else if (navigationData != null)
                        {
                            UpdateCurrentInfo(uri, navigationData as PageParameters);

                            ContentFrame.Navigate(uri, navigationData);
                        }
                        else
                        {
                            UpdateCurrentInfo(uri, null);

                            ContentFrame.Navigate(uri);
                        }
                    }
                }
                else // Restore from cache..and update the status bar
                {
                    Log.d(TAG, "OptionList_SelectionChanged() Restored cached page");

                    // Handlers still receive OptionSelected for a restored page, but any URI or
                    // data they set is ignored.
                    if (OptionSelected != null)
                    {
                        NavigationBar.OptionSelectedArgs args = new NavigationBar.OptionSelectedArgs(option);
                        OptionSelected(this, args);
                    }
                }

                // Done on every option change, but only when the database reports its WAL file as
                // large.
                if (App.DB.IsWALFileLarge)
                {
                    App.DB.WALCheckpoint(false);
                }

                Log.d(TAG, "OptionList_SelectionChanged() END " + option.Name);

            }
        }

        private void NavigationBarControl_Loaded(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "NavigationBarControl_Loaded()");

            // The window exists only once the control is in the visual tree, which is why the
            // hookup happens on Loaded. The panel's initial state follows the same width rule that
            // Window_SizeChanged applies later.
            Window window = Window.GetWindow(this);

            if (window != null)
            {
                window.SizeChanged += Window_SizeChanged;

                if (WindowWidthPanelOpen > 0)
                {
                    IsPanelOpen = (window.RenderSize.Width > WindowWidthPanelOpen) ? true : false;
                }
            }

            // Re-notified because these values may have been set before any binding listened.
            OnPropertyChanged("UpdateMessageVisibility");
            OnPropertyChanged("EvalMessageVisibility");
        }

        private void NavigationService_LoadCompleted(object sender, NavigationEventArgs e)
        {
            Log.d(TAG, "NavigationService_LoadCompleted() " + e.Uri?.ToString());

            // Records which option owns the page now in the frame; StoreFrameInCache reads this
            // Tag to decide the cache key when the page is left.
            ContentFrame.Tag = this.SelectedOption;
            if (e.Content is BasePage)
            {
                BasePage page = e.Content as BasePage;
                if (page != null)
                {
                    // Default to previous parameters
                    PageParameters parameters = new PageParameters(e.ExtraData as PageParameters);

                    // Otherwise use page parameters
                    if (parameters == null || parameters.Parameters.Count == 0)
                    {
                        if (page.Parameters != null)
                        {
                            parameters = page.Parameters;
                        }
                    }

                    // Outgoing parameters from the previous page are merged first, then any queued
                    // NextParameters; NextParameters is cleared so that it applies to this load
                    // only.
                    parameters.Add(OutgoingParameters, false);
                    parameters.Add(NextParameters, true);
                    NextParameters = null;

                    if (e.Uri != null)
                    {
                        page.LoadedUri = e.Uri;
                    }

                    page.Parameters = parameters;

                    if (SaveState != null)
                    {
                        page.LoadFrameState(SaveState);
                    }

                    // Empties the whole back journal after each load, so CanGoBack is usually
                    // false afterwards and GoBack falls back to UriPrevious.
                    JournalEntry entry = ContentFrame.CanGoBack ? ContentFrame.RemoveBackEntry() : null;
                    while (entry != null)
                    {
                        entry = ContentFrame.CanGoBack ? ContentFrame.RemoveBackEntry() : null;
                    }
                }
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Log.d(TAG, "Window_SizeChanged()");

            // Only width changes matter, and only when a threshold is set. Example with a
            // threshold of 1000: a width of 1200 opens the panel, 800 closes it, and exactly 1000
            // leaves it as it is.
            if (e.WidthChanged && WindowWidthPanelOpen > 0)
            {
                if (e.NewSize.Width > WindowWidthPanelOpen && !IsPanelOpen)
                {
                    IsPanelOpen = true;
                }
                else if (e.NewSize.Width < WindowWidthPanelOpen && IsPanelOpen)
                {
                    IsPanelOpen = false;
                }
            }
        }

        #endregion events

        #region public methods

        /// <summary>
        /// Same as the three-argument overload with no alternate URI to match.
        /// </summary>
        public void ChangeCurrentPage(Uri uri, PageParameters parameters)
        {
            ChangeCurrentPage(uri, null, parameters);
        }

        /// <summary>
        /// Finds the option whose URI matches and selects it, or reloads the page, or navigates to
        /// the URI directly when no option matches.
        /// </summary>
        public void ChangeCurrentPage(Uri uri, Uri uriMatchAlternate, PageParameters parameters)
        {
            NavigationBarOption foundOptionOption = null;
            NavigationBarOption matchedOptionList = null;
            NavigationBarOption matchedOptionBottom = null;

            bool fOptionList = false;
            bool fBottomOptionList = false;

            // Recorded before any selection changes, so the navigation that a selection triggers
            // sees the same URI and does not move it into UriPrevious a second time.
            UpdateCurrentInfo(uri, parameters);

            if (ItemsSource != null)
            {
                foreach (NavigationBarOption option in ItemsSource)
                {
                    // An exact URI match ends the search. Until one is found, an option whose URI
                    // string contains the requested URI string, or is contained by it, is
                    // remembered; the last such option wins. Example: the option URI
                    // "Pages/Report.xaml" partly matches "Pages/Report.xaml?id=5".
                    if (option != null
                        && option.NavigationUri != null
                        && option.NavigationUri.Equals(uri))
                    {
                        foundOptionOption = option;
                        fOptionList = true;
                        break;
                    }
                    else if (option != null
                            && option.NavigationUri != null)
                    {
                        if (option.NavigationUri.ToString().Contains(uri.ToString()) ||
                            uri.ToString().Contains(option.NavigationUri.ToString()))
                        {
                            matchedOptionList = option;
                        }
                    }

                    // Remembers the last top-list option that partly matches the alternate URI;
                    // despite the variable's name, only the top list is searched here.
                    if (option != null
                        && option.NavigationUri != null
                        && uriMatchAlternate != null)
                    {
                        if (option.NavigationUri.ToString().Contains(uriMatchAlternate.ToString()) ||
                            uriMatchAlternate.ToString().Contains(option.NavigationUri.ToString()))
                        {
                            matchedOptionBottom = option;
                        }
                    }
                }
            }

            if (BottomItemsSource != null)
            {
                // The bottom list is searched for exact URI matches only.
                foreach (NavigationBarOption option in BottomItemsSource)
                {
                    if (option != null
                        && option.NavigationUri != null
                        && option.NavigationUri.Equals(uri))
                    {
                        foundOptionOption = option;
                        fBottomOptionList = true;
                        break;
                    }
                }
            }

            // When no exact match exists, falls back to the partial match from the top list, which
            // may also be null.
            if (foundOptionOption == null)
            {
                foundOptionOption = matchedOptionList;
                fOptionList = true;
            }

            if (foundOptionOption != null)
            {
                // When the option is not selected yet, the parameters are queued in NextParameters
                // and the selection is changed; OptionList_SelectionChanged then does the
                // navigation and uses them.
                if (fOptionList && OptionList.SelectedItem != foundOptionOption)
                {
                    NextParameters = parameters;

                    OptionList.SelectedItem = foundOptionOption;
                }
                else if (fBottomOptionList && BottomOptionList.SelectedItem != foundOptionOption)
                {
                    NextParameters = parameters;

                    BottomOptionList.SelectedItem = foundOptionOption;
                }
                else
                {
                    // The option is already selected, so no SelectionChanged will follow. The page
                    // is cached, and then either reloaded in place when the frame already shows
                    // the option's page, or navigated to.
                    StoreFrameInCache();

                    bool fNavigate = false;
                    if (ContentFrame.Source != null
                        && ContentFrame.Source.IsPageEqual(foundOptionOption.NavigationUri, true))
                    {
                        fNavigate = true;
                    }

                    if (fNavigate && ContentFrame.Content is BasePage basePage)
                    {
                        basePage.Parameters = parameters;
                        basePage.Reload();
                    }

                    else
                    {
                        if (parameters != null)
                        {
                            ContentFrame.Navigate(foundOptionOption.NavigationUri, parameters);
                        }
                        else
                        {
                            ContentFrame.Navigate(foundOptionOption.NavigationUri);
                        }
                    }

                    if (fOptionList == true)
                    {
                        BottomOptionList.SelectedItem = null;
                    }
                    if (fBottomOptionList == true)
                    {
                        OptionList.SelectedItem = null;
                    }
                }
            }
            else
            {
                // No option matches the URI. A top-list option that partly matches the alternate
                // URI is selected so that the side bar shows a related entry, and the frame then
                // navigates to the requested URI itself.
                StoreFrameInCache();

                // Select an item if the options weren't found
                if (matchedOptionBottom != null)
                {
                    OptionList.SelectedItem = matchedOptionBottom;
                }

                if (parameters != null)
                {
                    ContentFrame.Navigate(uri, parameters);
                }
                else
                {
                    ContentFrame.Navigate(uri);
                }
            }
        }

        /// <summary>
        /// Uses the frame journal when it has entries; otherwise it goes back through the recorded
        /// previous URI and parameters.
        /// </summary>
        public void GoBack()
        {
            if (ContentFrame.CanGoBack)
            {
                ContentFrame.GoBack();
            }
            else if (UriPrevious != null)
            {
                // Apparently sometimes Forward/Back deletes this
                ChangeCurrentPage(UriPrevious, ParametersPrevious);
            }
        }

        /// <summary>
        /// The frame's Refresh is intercepted in ContentFrame_Navigating and becomes a new
        /// navigation; the saved state reaches the page in NavigationService_LoadCompleted.
        /// </summary>
        public void Refresh(object saveState = null)
        {
            SaveState = saveState;

            ContentFrame.Refresh();
        }

        #endregion public methods

        #region private methods

        private void ContentFrame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            Log.d(TAG, "ContentFrame_Navigating() " + ((e.Uri != null)?e.Uri.ToString():e.Content?.ToString()));

            // A refresh is cancelled and replaced by a navigation to the selected option's URI.
            // The navigation data is a copy of the option's PageParameters with "refresh" set to
            // 1, or new parameters with only that entry. Data of any other type passes through
            // unchanged.
            if (e.NavigationMode == NavigationMode.Refresh)
            {
                Log.d(TAG, "Navigating.Refresh()");

                // Don't actually try to refresh on software refresh, just reload page from the NavigationBarOption
                NavigationBarOption option = SelectedOption;
                Uri uri = null;
                object navigationData = null;

                if (option != null)
                {
                    if (uri == null)
                    {
                        uri = option.NavigationUri;
                    }

                    if (navigationData == null)
                    {
                        navigationData = option.NavigationData;
                    }
                }

                if (navigationData is PageParameters)
                {
                    PageParameters newParameters = new PageParameters(navigationData as PageParameters);
                    newParameters.Add("refresh", 1);
                    navigationData = newParameters;
                }
                else if (navigationData == null)
                {
                    navigationData = new PageParameters("refresh", 1);
                }

                ContentFrame.Navigate(uri, navigationData);
                e.Cancel = true;

                // Caches the page still shown, under the current Tag option, before the new page
                // loads.
                StoreFrameInCache();
            }

            // Open email address in frame launch email process outside of frame
            else if (e.NavigationMode == NavigationMode.New && e.Uri != null)
            {
                // Takes the text after the last slash and launches email instead of navigating
                // when that text is an email address. Example: a URI string ending in "/x" is
                // tested as "x". A slash only at index 0 leaves the whole string.
                string strAddress = e.Uri.ToString();
                int lastSlash = strAddress.LastIndexOf("/");
                if (lastSlash > 0)
                {
                    strAddress = strAddress.Substring(lastSlash + 1);
                }

                if (QuaviRex.Utility.IsEmail(strAddress))
                {
                    QuaviRex.Helpers.Email.LaunchEmail(strAddress, null, null);
                    e.Cancel = true;
                }
            }
        }

        private void ContentFrame_Navigated(object sender, NavigationEventArgs e)
        {
            Log.d(TAG, "ContentFrame_Navigated() " + ((e.Uri != null) ? e.Uri.ToString() : e.Content?.ToString()));

            if (FrameNavigated != null)
            {
                FrameNavigated(this, e);
            }
        }

        /// <summary>
        /// Raises PropertyChanged for computed properties such as the visibility getters, which
        /// have no dependency property to notify bindings.
        /// </summary>
        protected void OnPropertyChanged(string sProperty)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
            }
        }

        /// <summary>
        /// Visible only while the panel is open and a non-empty update message is set.
        /// </summary>
        public Visibility UpdateMessageVisibility
        {
            get
            {
                if (!IsPanelOpen || string.IsNullOrEmpty(UpdateMessage))
                {
                    return System.Windows.Visibility.Collapsed;
                }
                return System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Visible only while the panel is open and a non-empty evaluation message is set.
        /// </summary>
        public Visibility EvalMessageVisibility
        {
            get
            {
                if (!IsPanelOpen || string.IsNullOrEmpty(EvalMessage))
                {
                    return System.Windows.Visibility.Collapsed;
                }
                return System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// The hyperlink's own navigation is not carried out here; listeners of
        /// UpdateMessageClicked decide what happens.
        /// </summary>
        private void HyperlinkUpdateMessage_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (UpdateMessageClicked != null)
            {
                UpdateMessageClicked(this, new RoutedEventArgs());
            }
        }

        private void HyperlinkEvalMessage_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (EvalMessageClicked != null)
            {
                EvalMessageClicked(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// The cache key comes from ContentFrame.Tag; when no option has been loaded yet, Tag is
        /// not a NavigationBarOption and nothing is stored.
        /// </summary>
        private void StoreFrameInCache()
        {
            NavigationBarOption option = ContentFrame.Tag as NavigationBarOption;
            if (option != null)
            {
                StoreFrameInCache(option.ID);
            }
        }
        
        /// <summary>
        /// Only BasePage content is cached; an existing entry for the same ID is replaced.
        /// </summary>
        private void StoreFrameInCache(long lSelectedOptionID)
        {
            if (ContentFrame.Content != null
                && (ContentFrame.Content is BasePage))
            {
                DictionaryTopBarIDToContentCache[lSelectedOptionID] = ContentFrame.Content as BasePage;

                Log.d(TAG,"StoreFrameInCache(" + lSelectedOptionID.ToString() + ")");
            }
        }

        /// <summary>
        /// Restore a frame from cache. If ret = true, than the page is restored from cache, otherwise create a new page
        /// </summary>
        private bool RestoreFrameFromCache(long lSelectedOptionID)
        {
            // Sets LoadingFromCache on the page before assigning it to the frame, so that the page
            // can tell a restore from a fresh load. A missing ID or a null entry returns false,
            // and the caller then creates a new page.
            bool fRet = false;

            if (DictionaryTopBarIDToContentCache.ContainsKey(lSelectedOptionID))
            {
                BasePage page = DictionaryTopBarIDToContentCache[lSelectedOptionID];
                if (page != null)
                {
                    Log.d(TAG, "RestoreFrameFromCache(" + lSelectedOptionID.ToString() + ")");

                    page.LoadingFromCache = true;
                    ContentFrame.Content = page;

                    fRet = true;
                }
            }

            return fRet;
        }

        /// <summary>
        /// Drops every cached page, so each option builds a new page the next time it is selected.
        /// </summary>
        public void ClearCache()
        {
            Log.d(TAG,"ClearCache()");

            DictionaryTopBarIDToContentCache.Clear();
        }

        private void UpdateCurrentInfo(Uri uriCurrent, PageParameters parametersCurrent)
        {
            // Moving here to new page..back will return to previous page
            if (uriCurrent.Equals(UriCurrent))
            {
                return;
            }

            // Navigating to the URI already recorded as current returns early, which keeps the
            // previous entry pointing at a different page. Parameters are copied, so later changes
            // to the caller's object do not change the saved history.
            UriPrevious = UriCurrent;
            ParametersPrevious = ParametersCurrent;

            UriCurrent = (uriCurrent != null) ? uriCurrent : null;
            ParametersCurrent = (parametersCurrent != null) ? new PageParameters (parametersCurrent) : null;
        }

        /// <summary>
        /// Static callback for UpdateMessage; it forwards to the instance so that the computed
        /// visibility is re-read.
        /// </summary>
        private static void UpdateMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavigationBar control = d as NavigationBar;

            if (control != null)
            {
                control.OnPropertyChanged("UpdateMessageVisibility");
            }
        }

        /// <summary>
        /// When the option under the pointer has a menu with items, the right press is marked
        /// handled, so the ListBox item's own handling of it, such as selecting the option, does
        /// not run. Presses over empty space or over options without menu items pass through.
        /// </summary>
        private void BottomOptionList_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBox list = sender as ListBox;
            if (list != null)
            {
                ListBoxItem item = list.GetItemAtPosition(e.GetPosition(list));
                if (item != null)
                {
                    NavigationBarOption option = item.Content as NavigationBarOption;
                    if (option != null && option.Menu != null && option.Menu.Items.Count > 0)
                    {
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Both lists share the same right-click rule.
        /// </summary>
        private void OptionList_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            BottomOptionList_PreviewMouseRightButtonDown(sender, e);
        }

        /// <summary>
        /// Static callback for LoggedInUser; it re-notifies LoggedInUserVisibility so that the name
        /// shows or hides as soon as it changes.
        /// </summary>
        private static void LoggedInUserChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavigationBar control = d as NavigationBar;

            if (control != null)
            {
                control.OnPropertyChanged("LoggedInUserVisibility");
            }
        }

        /// <summary>
        /// Removes the given dictionaries from the side bar's merged resources before adding the
        /// new one, so that a style swap leaves only the new dictionary's keys in effect; removing
        /// a dictionary that is not merged does nothing.
        /// </summary>
        public void UpdateIconStyle(List<ResourceDictionary> listRemove, ResourceDictionary resourceAdd)
        {
            if (listRemove != null && listRemove.Count > 0)
            {
                foreach (ResourceDictionary remove in listRemove)
                {
                    GridSideBar.Resources.MergedDictionaries.Remove(remove);
                }
            }

            if (resourceAdd != null)
            {
                GridSideBar.Resources.MergedDictionaries.Add(resourceAdd);
            }
        }

        #endregion private methods

    }
}
