/*
 * Backs a WPF top bar that shows a title, a row of TopBarOption items from ItemsSource, and
 * further options in MenuItemsSource. Clicks and combo-box selection changes are passed on as
 * TopBarOptionClicked and TopBarComboOptionChanged. Each event carries the TopBarOption or
 * TopBarComboOption taken from the sender's DataContext. RecalculateWidth hides or restores one
 * option per call so the row and the right-hand buttons fit a given width, using the
 * HiddenDueToSize and ActualWidth values it stores on each option. Theme colours are read from
 * Globals.ThisAddIn.Theme each time a property is read.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using DraneBex.Helpers;


using AlraViaPC;

namespace DraneBex.WPF
{
    /// <summary>
    /// Interaction logic for TopBarControl.xaml
    /// </summary>
    public partial class TopBarControl : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private const string TAG = "TopBarControl";
        public delegate void TopBarOptionClickedHandler(TopBarOption item);
        /// <summary>
        /// Raised only when a handler is attached; with none, clicks are ignored.
        /// </summary>
        public event TopBarOptionClickedHandler TopBarOptionClicked;

        public delegate void TopBarComboOptionChangedHandler(TopBarComboOption item);
        public event TopBarComboOptionChangedHandler TopBarComboOptionChanged;



        #region DependencyProperties 
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(TopBarControl), new PropertyMetadata(null));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            // The CLR setter runs only when code assigns the property. A XAML binding calls
            // SetValue directly, so the items refresh happens only for assignments made in code.
            set
            {
                this.SetValue(ItemsSourceProperty, value);
                TopBarItemsControl.Items.Refresh();
            }
        }

        /// <summary>
        /// Changes to this property reach the instance through the static OnMenuItemsSourceChanged
        /// callback.
        /// </summary>
        public static readonly DependencyProperty MenuItemsSourceProperty =
            DependencyProperty.Register("MenuItemsSource", typeof(IEnumerable), typeof(TopBarControl), new PropertyMetadata(null, OnMenuItemsSourceChanged));

        public IEnumerable MenuItemsSource
        {
            get { return (IEnumerable)GetValue(MenuItemsSourceProperty); }
            set
            {
                this.SetValue(MenuItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// MenuVisibility starts Collapsed, OpacityBackground starts at 1.0, and ShowMoreButton
        /// starts at true.
        /// </summary>
        public static readonly DependencyProperty MenuVisibilityProperty =
            DependencyProperty.Register("MenuVisibility", typeof(Visibility), typeof(TopBarControl), new PropertyMetadata(Visibility.Collapsed));

        public Visibility MenuVisibility
        {
            get { return (Visibility)GetValue(MenuVisibilityProperty); }
            set { this.SetValue(MenuVisibilityProperty, value); }
        }

        public static readonly DependencyProperty OpacityBackgroundProperty =
            DependencyProperty.Register("OpacityBackground", typeof(double), typeof(TopBarControl), new PropertyMetadata(1.0));

        public double OpacityBackground
        {
            get { return (double)GetValue(OpacityBackgroundProperty); }
            set { this.SetValue(OpacityBackgroundProperty, value); }
        }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(TopBarControl), new PropertyMetadata(null));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty ShowMoreButtonProperty =
            DependencyProperty.Register("ShowMoreButton", typeof(bool), typeof(TopBarControl), new PropertyMetadata(true));

        public bool ShowMoreButton
        {
            get { return (bool)GetValue(ShowMoreButtonProperty); }
            set { this.SetValue(ShowMoreButtonProperty, value); }
        }

        #endregion
        #region constructor 
        public TopBarControl()
        {
            InitializeComponent();
        }

        #endregion
        #region Events 
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (TopBarOptionClicked != null)
            {
                // The clicked button's DataContext must be a TopBarOption, or the cast throws.
                TopBarOption option = (TopBarOption)((Button)sender).DataContext;
                TopBarOptionClicked.Invoke(option);
            }
        }

        private void TopBarComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (TopBarComboOptionChanged != null)
            {
                // The event carries the TopBarComboOption from the combo box's DataContext, not
                // the newly selected item.
                TopBarComboOption option = (TopBarComboOption)((ComboBox)sender).DataContext;
                TopBarComboOptionChanged.Invoke(option);
            }
        }

        #endregion
        #region Public Methods
        /// <summary>
        /// Sets the visibility of the first option in ItemsSource with this ID, then stops; an
        /// unknown ID changes nothing. ItemsSource must hold only TopBarOption objects.
        /// </summary>
        public void SetVisibilityByID(int id, Visibility visibility)
        {
            foreach (TopBarOption option in ItemsSource)
            {
                if (option.ID == id)
                {
                    option.Visibility = visibility;
                    return;
                }
            }
        }
        private void TopBarComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;

            double dMaxWidth = 0;

            TextBlock tb = new TextBlock();

            // FindResource throws when the resource key is missing.
            double dFontSizeTop = (double)FindResource("TopBarComboItemFontSizeTop");
            double dFontSizeBottom = (double)FindResource("TopBarComboItemFontSizeBottom");

            // Infinite space lets Measure report each name's natural, unwrapped width.
            Size size = new Size(double.PositiveInfinity, double.PositiveInfinity);

            if (cb != null)
            {
                // Each item must be a TopBarComboOption.Option. Names are measured at the bottom
                // font size.
                foreach (TopBarComboOption.Option option in cb.Items)
                {
                    tb.Text = option.Name;
                    tb.FontSize = dFontSizeBottom;
                    tb.Measure(size);
                    if (tb.DesiredSize.Width > dMaxWidth)
                    {
                        dMaxWidth = tb.DesiredSize.Width;
                    }

                }

                if (dMaxWidth > 0)
                {
                    // Example: a widest name of 70 gives a MinWidth of 100.
                    cb.MinWidth = dMaxWidth + 30;
                }
            }
        }

        #endregion

        private void TopBarControlRef_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }
        /// <summary>
        /// Makes at most one change per call. It hides the last visible option when the row plus
        /// RightButtonPanel is wider than dWidth. Otherwise it shows the first size-hidden option
        /// again when that option's stored width still fits. Options hidden for other reasons,
        /// without HiddenDueToSize, are never brought back here. InvalidateMeasure then asks for a
        /// new layout pass.
        /// </summary>
        public void RecalculateWidth(double dWidth)
        {
            if (ItemsSource == null)
            {
                return;
            }

            List<TopBarOption> lItemsSource = new List<TopBarOption>();
            List<TopBarOption> lItemsSourceCollapsed = new List<TopBarOption>();


            foreach (TopBarOption option in ItemsSource)
            {
                // Only visible options can be hidden, and only collapsed options flagged
                // HiddenDueToSize can be restored. Options set to Hidden are ignored.
                if (option.Visibility == Visibility.Visible)
                {
                    lItemsSource.Add(option);
                }
                else if (option.Visibility == Visibility.Collapsed && option.HiddenDueToSize)
                {
                    lItemsSourceCollapsed.Add(option);
                }
            }

            // The items width is the control's last desired size, while the buttons use
            // ActualWidth.
            double dActualItemsControlWidth = TopBarItemsControl.DesiredSize.Width;

            double dActualRightButtonsWidth = RightButtonPanel.ActualWidth;


            TopBarOption toCollapse = null;
            if (dActualItemsControlWidth + dActualRightButtonsWidth > dWidth && lItemsSource.Count > 0)
            {
                // The last visible option in ItemsSource order is hidden first.
                toCollapse = lItemsSource[lItemsSource.Count - 1];
                lItemsSource.RemoveAt(lItemsSource.Count - 1);
                toCollapse.HiddenDueToSize = true;

                ContentPresenter cp = TopBarItemsControl.ItemContainerGenerator.ContainerFromItem(toCollapse) as ContentPresenter;
                // The width is recorded before collapsing, because a collapsed container has no
                // width. The restore branch compares this stored width against the space left.
                toCollapse.ActualWidth = cp.ActualWidth;
                toCollapse.Visibility = Visibility.Collapsed;

            }
            else if (dActualItemsControlWidth + dActualRightButtonsWidth < dWidth && lItemsSourceCollapsed.Count > 0 && lItemsSourceCollapsed[0].ActualWidth + dActualItemsControlWidth + dActualRightButtonsWidth < dWidth)
            {
                // Example: with dWidth 500, items 300 and buttons 120, a hidden option recorded at
                // 60 returns, since 480 is less than 500. One recorded at 90 stays hidden, since
                // 510 is not.
                lItemsSourceCollapsed[0].Visibility = Visibility.Visible;
                lItemsSourceCollapsed.RemoveAt(0);
            }

            // Requests a new measure so DesiredSize reflects the change before the next call.
            InvalidateMeasure();
        }

        /// <summary>
        /// Static callback registered in the metadata of MenuItemsSourceProperty; it forwards to
        /// the instance method when d is a TopBarControl.
        /// </summary>
        private static void OnMenuItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TopBarControl control = d as TopBarControl;

            if (control != null)
            {
                control.OnMenuItemsSourceChanged();
            }
        }

        private void OnMenuItemsSourceChanged()
        {
        }

        /// <summary>
        /// Searches ItemsSource first, then MenuItemsSource, and the first match wins. Returns null
        /// when neither holds the ID.
        /// </summary>
        public TopBarOption GetOptionByID(long lID)
        {
            TopBarOption option = null;

            if (option == null)
                foreach (TopBarOption o in this.ItemsSource)
                {
                    if (o.ID == lID)
                    {
                        option = o;
                        break;
                    }
                }

            if (option == null)
            {
                foreach (TopBarOption o in this.MenuItemsSource)
                {
                    if (o.ID == lID)
                    {
                        option = o;
                        break;
                    }
                }
            }
            return option;
        }

        #region theme 

        /// <summary>
        /// Each theme getter reads the current theme again, and the brush getters build a new
        /// SolidColorBrush on every read.
        /// </summary>
        public System.Windows.Media.Color TopBarBackgroundColor
        {
            get
            {
                return Globals.ThisAddIn.Theme.ColorTopBarBackground.ConvertColor();
            }
        }

        public SolidColorBrush TopBarSeparatorColorBrush
        {
            get
            {
                return new SolidColorBrush(Globals.ThisAddIn.Theme.ColorTopBarSeparator.ConvertColor());
            }
        }

        public Color TopBarPressedColor
        {
            get
            {
                return Globals.ThisAddIn.Theme.ColorTopBarPressed.ConvertColor();
            }
        }

        public SolidColorBrush TopBarPressedColorBrush
        {
            get
            {
                return new SolidColorBrush(TopBarPressedColor);
            }
        }

        public Color FollowupTextColor
        {
            get
            {
                return Globals.ThisAddIn.Theme.ColorTextForeground.ConvertColor();
            }
        }

        public SolidColorBrush FollowupTextColorBrush
        {
            get
            {
                return new SolidColorBrush(FollowupTextColor);
            }
        }

        #endregion

        /// <summary>
        /// Raises PropertyChanged for the named property when a handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string sProperty)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(sProperty));
            }
        }


        #region INotifyPropertyChanged 
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
