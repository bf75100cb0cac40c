/*
 * Shows one contact record in WPF: it supplies its own XAML controls to the base ContactViewPage
 * through the overridden control properties, and remembers two splitter positions as percentages
 * in Prefs.Contacts. OnLoaded hooks the splitter handlers and then applies the saved percentages,
 * and OnUnloaded unhooks them, so the two calls stay paired. The drag handlers turn a new row
 * height or column width into a percentage of the parent grid and save it. The size-change
 * handlers turn the saved percentage back into pixels. The page also picks which user-field block
 * shows the create date, passes edit hints on mouse-down, and stops note truncation once the
 * details are scrolled.
 */
using QuaviRex.Converters;
using QuaviRex.Database;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace QuaviRex.Pages.ContactPages
{
    public partial class ContactViewPage2020 : ContactViewPage
    {
        private const string TAG = "ContactViewPage";

        /// <summary>
        /// The relative URI of this page's XAML, which SelfUri returns to the base page.
        /// </summary>
        public static readonly System.Uri NAVIGATE_URI = new Uri("/Pages/ContactPages/ContactViewPage2020.xaml", UriKind.Relative);

        protected override System.Uri SelfUri { get { return NAVIGATE_URI; } }
        protected override Controls.EditableTextBlock NoteFieldControl2 { get { return EditableTextBlockNote; } }
        /// <summary>
        /// When ShowEmptyNextActionAboveNote is set, the base page gets the variant shown above the
        /// note, not the side-pane panel.
        /// </summary>
        protected override Controls.FollowupControl FollowupPanel { get { return ShowEmptyNextActionAboveNote ? FollowupPanelControlEmpty : FollowupPanelControl; } }
        protected override System.Windows.Controls.Frame ViewFrameControlList { get { return RecordContentFrameList; } }
        protected override Controls.TopBarControl TopBarControl { get { return TopBarRecordControl; } }
        protected override Controls.SearchListControl SearchNoteControl { get { return SearchNoteControlXaml; } }
        protected override Controls.TopBarControl TopBarNoteControl { get { return TopBarNoteControlXaml; } }
        protected override System.Windows.Controls.Frame NoteTableFrameControl { get { return NoteTableFrame; } }
        protected override Controls.HtmlEditControls RichNoteFieldEditControl { get { return RichTextBoxEditControls; } }

        public override Visibility FollowupVisibility
        {
            get
            {
                // Visible only when the preference enables the panel, the side pane and follow-up
                // panel are shown, and the empty-above-note mode is off; any one failing collapses
                // it.
                return (!App.Prefs.Contacts.UseFollowupPanel || !ShowSidePane || !ShowFollowupPanel || ShowEmptyNextActionAboveNote) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Together with ShowCreateDateInUser11_20 this puts the date in at most one block: both
        /// are false when the preference is off, and this one is true only when the 11–20 block is
        /// not chosen.
        /// </summary>
        public bool ShowCreateDateInUser1_10
        {
            get
            {
                if (!Prefs.Contacts.ShowCreateAndModifiedDateInView)
                    return false;
                if (ShowCreateDateInUser11_20)
                    return false;
                return true;
            }
        }

        public bool ShowCreateDateInUser11_20
        {
            get
            {
                if (!Prefs.Contacts.ShowCreateAndModifiedDateInView)
                    return false;
                bool bHas11to20Text = false;
                // If the product lacks fields 11–20, the flag stays false and the date falls back
                // to the 1–10 block.
                if(Product.IsUser10_20Supported)
                    for (int i = 11; i <= 20; i++)
                    {
                        // Scans custom fields 11 through 20 inclusive and stops at the first one
                        // holding non-whitespace text.
                        string s = GetFieldString(Contacts.Fields.GetCustomValue(i));
                        if (!string.IsNullOrWhiteSpace(s))
                        {
                            bHas11to20Text = true;
                            break;
                        }
                    }
                return bHas11to20Text;
            }
        }

        protected override ContactNoteListPage NoteListPage
        {
            // Null when the frame is missing or is showing some other page type.
            get { return NoteTableFrame?.Content is ContactNoteListPage ? (ContactNoteListPage)NoteTableFrame.Content : null; }
        }

        public ContactViewPage2020()
        {
            InitializeComponent();
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // Handlers are attached before the saved sizes are applied, after the base load has
            // run.
            AddRemoveGridSplitterEvent(true);
            UpdateViewTopPercent();
            UpdateViewNoteHistoryPercent();
        }

        protected override void OnUnloaded()
        {
            base.OnUnloaded();
            AddRemoveGridSplitterEvent(false);
        }

        private void AddRemoveGridSplitterEvent(bool bAdd)
        {
            // The bottom-panels splitter passes only a row handler and the note/history splitter
            // only a column handler; the same bAdd flag adds or removes both.
            AddRemoveGridSplitterEvent(GridSplitterBottomPanels, bAdd, null, GridSplitterBottomPanels_RowHeightChanged);
            AddRemoveGridSplitterEvent(GridSplitterNoteHistory, bAdd, GridSplitterNoteHistory_ColumnWidthChanged, null);
        }

        private void GridSplitterBottomPanels_RowHeightChanged(object sender, EventArgs e)
        {
            RowDefinition rowDefinition = sender as RowDefinition;
            if(rowDefinition != null)
            {
                Grid grid = rowDefinition.Parent as Grid;
                // For example, a 300 px row in a 600 px grid saves 50; the cast drops the
                // fraction, so 333.3 of 1000 saves 33.
                long lPercent = (long)(rowDefinition.Height.Value * 100.0 / grid.ActualHeight);
                Log.d(TAG, "Top Row Percent: " + lPercent);
                Prefs.Contacts.ViewTopPercent = lPercent;
            }
        }

        private void UpdateViewTopPercent()
        {
            Grid grid = GridSplitterBottomPanels.Parent as Grid;
            // If grid height zero, may get an exception trying to set RowDefinition height
            if(grid != null && grid.ActualHeight > 0 && Prefs.Contacts.ViewTopPercent != 0)
            {
                // The row sized is the one directly above the splitter, so the splitter must not
                // sit in row 0.
                RowDefinition rowDefinition = grid.RowDefinitions[Grid.GetRow(GridSplitterBottomPanels) - 1];
                long lPercent = Prefs.Contacts.ViewTopPercent;
                // Clamps to 10–90 without writing the clamped value back to preferences; a saved 5
                // in an 800 px grid gives an 80 px row.
                if (lPercent < 10)  // Keep at least part of note section visible
                    lPercent = 10;
                if (lPercent > 90)
                    lPercent = 90;
                rowDefinition.Height = new GridLength(grid.ActualHeight * lPercent / 100.0, GridUnitType.Pixel);
            }
        }

        private void UpdateViewNoteHistoryPercent()
        {
            ColumnDefinition dNoteColumn = null;
            ColumnDefinition dHistoryColumn = null;
            Grid grid = GridSplitterNoteHistory.Parent as Grid;
            Log.d(TAG, "UpdateViewNoteHistoryPercent()");
            // Logs column widths before any change, for diagnostics.
            foreach(ColumnDefinition d in grid.ColumnDefinitions)
            {
                Log.d(TAG, "Col: " + d.Width);
            }
            if (grid != null && grid.ActualWidth > 0 && Prefs.Contacts.ViewNoteHistoryPercent != 0)
            {
                // The columns on each side of the splitter are sized, so the splitter must be
                // neither the first nor the last column.
                dNoteColumn = grid.ColumnDefinitions[Grid.GetColumn(GridSplitterNoteHistory) - 1];
                dHistoryColumn = grid.ColumnDefinitions[Grid.GetColumn(GridSplitterNoteHistory) + 1];

                // In two-column mode the note column gets a fixed pixel width and the history
                // column's local width is cleared; otherwise both are cleared back to their markup
                // or style values.
                if (IsTwoColumnMode)
                {
                    long lPercent = Prefs.Contacts.ViewNoteHistoryPercent;
                    if (lPercent < 10)
                    {
                        Log.d(TAG, "NoteHistory percent too low (" + lPercent + ") Using 10%");
                        lPercent = 10;
                        // Unlike the top-row percentage, an out-of-range value is corrected in
                        // preferences too.
                        Prefs.Contacts.ViewNoteHistoryPercent = 10;
                    }
                    if (lPercent > 90)
                    {
                        Log.d(TAG, "NoteHistory percent too high (" + lPercent + ") Using 90%");
                        lPercent = 90;
                        Prefs.Contacts.ViewNoteHistoryPercent = 90;
                    }
                    // For example, a 1000 px grid at 30 percent gives a 300 px note column.
                    dNoteColumn.Width = new GridLength(grid.ActualWidth * lPercent / 100.0, GridUnitType.Pixel);
                    dHistoryColumn.ClearValue(ColumnDefinition.WidthProperty);
                    Log.d(TAG, "UpdateViewNoteHistoryPercent() Width=" + dNoteColumn.Width + " (Percent=" + lPercent + ")");
                }
                else
                {
                    dNoteColumn.ClearValue(ColumnDefinition.WidthProperty);
                    dHistoryColumn.ClearValue(ColumnDefinition.WidthProperty);
                    Log.d(TAG, "UpdateViewNoteHistoryPercent() Width=*");
                }

                foreach (ColumnDefinition d in grid.ColumnDefinitions)
                {
                    Log.d(TAG, "Col: " + d.Width);
                }
            }
        }

        private void ContactViewPage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Reapplying the saved percentage on resize keeps the top area's share of the page,
            // not its pixel height.
            UpdateViewTopPercent();
        }

        protected override bool UpdatePageParametersForMouseDown(PageParameters parameters, FrameworkElement view)
        {
            // Starts from the base result, forces false for clicks outside GridTopArea, then
            // forces true for the note top bar whatever the area.
            bool bReturn = base.UpdatePageParametersForMouseDown(parameters, view);

            // User didn't click the Record Detail panel
            if(!GridTopArea.IsViewWithinView(view))
                bReturn = false;

            if (parameters != null)
            {
                // These edit hints are set even when the result ends up false.
                if (BorderAddressWork.IsViewWithinView(view) || BorderAddressHome.IsViewWithinView(view) || BorderAddressOther.IsViewWithinView(view))
                    parameters["contactEditShowAddress"] = 1L;
                if (BorderFieldsUser1_10.IsViewWithinView(view) || BorderFieldsUser11_20.IsViewWithinView(view))
                    parameters["contactEditShowUserfields"] = 1L;
                if (TopBarNoteControl.IsViewWithinView(view))
                {
                    parameters[PARAMETER_OPEN_TO_NOTE] = 1L;
                    bReturn = true;
                }
            }
            return bReturn;
        }

        private void RecordContentFrameList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        protected override void OnRecordLoaded()
        {
            base.OnRecordLoaded();
            // Both date properties read field values, so they are raised again once a new record
            // is in.
            OnPropertyChanged("ShowCreateDateInUser1_10");
            OnPropertyChanged("ShowCreateDateInUser11_20");
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only care about vertical
            if(e.VerticalOffset > 0)
            {
                // Nothing here re-enables the converter, so the rebinding below happens at most
                // once while it stays disabled.
                StringLimitConverter converter = FindResource("StringLimitConverter") as StringLimitConverter;
                if (converter != null && converter.IsEnabled)
                {
                    string s = GetFieldString("notes");
                    object o = FindResource("StringLimitLength");
                    // A missing StringLimitLength resource gives 0, which skips the refresh.
                    int length = o == null ? 0 : (int)o;
                    // Text is truncated and scrolled, need to force update of binding
                    if (length > 0 && s != null && s.Length > length)
                    {
                        converter.IsEnabled = false;
                        // The same Binding object is taken off and put back, which forces it to
                        // evaluate again with the converter now off.
                        Binding b = BindingOperations.GetBinding(EditableTextBlockNote, Controls.EditableTextBlock.TextViewProperty);
                        BindingOperations.ClearBinding(EditableTextBlockNote, Controls.EditableTextBlock.TextViewProperty);
                        // This update will refresh the view which will disable truncation (prevent this event firing again when vertical scroll offset)
                        BindingOperations.SetBinding(EditableTextBlockNote, Controls.EditableTextBlock.TextViewProperty, b);
                    }
                }
            }
        }

        public override bool UpdateTwoColumnModeConverter(string sResourceName)
        {
            bool bChanged = base.UpdateTwoColumnModeConverter(sResourceName);
            if(bChanged)
            {
                // Force fill in case rendering isn't updating right (Happens if NotesCanExpand == false)
                GridBottomPanels.MinWidth = GridBottomPanels.ActualWidth + 1.0;
                GridBottomPanels.UpdateLayout();
                GridBottomPanels.MinWidth = 0;
                GridBottomPanels.UpdateLayout();
            }
            return bChanged;
        }

        private void GridSplitterNoteHistory_ColumnWidthChanged(object sender, EventArgs e)
        {
            ColumnDefinition columnDefinition = sender as ColumnDefinition;
            if (columnDefinition != null)
            {
                Grid grid = columnDefinition.Parent as Grid;
                // For example, 250 px of 1000 saves 25; a result of 0 is ignored so a collapsed
                // column does not overwrite the saved value.
                long lPercent = (long)(columnDefinition.Width.Value * 100.0 / grid.ActualWidth);
                if(lPercent > 0)
                {
                    Log.d(TAG, "NoteHistory Percent: " + lPercent);
                    Prefs.Contacts.ViewNoteHistoryPercent = lPercent;
                }
            }
        }

        private bool IsTwoColumnMode
        {
            // The converter gets the bottom panel's width and the MinWidthForTwoColumns resource;
            // its result is negated, so two-column mode is when it returns false.
            get { return !(bool)((TwoColumnModeConverter)FindResource("TwoColumnModeConverter")).Convert(GridBottomPanels.ActualWidth, typeof(double), FindResource("MinWidthForTwoColumns"), CultureInfo.CurrentCulture); }
        }

        private void GridBottomPanels_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Each resize of the bottom grid checks two-column mode again and reapplies the
            // note/history split.
            UpdateViewNoteHistoryPercent();
        }

        protected override void AddNoteTopBarOptions(TopBarHelper topBarHelper)
        {
            base.AddNoteTopBarOptions(topBarHelper);
            // The timestamp option is added, at index 0, only when timestamps are set to the
            // detail panel.
            if(Prefs.Contacts.NoteTimeStampLocation == QuaviRex.Prefs.ContactsPrefs.NoteTimestampLocation.DetailPanel)
            {
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_TIMESTAMP, 0);
            }
        }

        protected override void OnSearchTextChanged()
        {
            base.OnSearchTextChanged();
        }
    }
}
