/*
 * Builds a dashboard that shows a today list in a main frame and fills up to four quadrant frames
 * (top-left, top-right, bottom-left, bottom-right) from the user's dashboard preferences. OnLoaded
 * collects the enabled options in a fixed order. It assigns each option to a quadrant through
 * GetFrame, picks the page through GetUri, widens frames when fewer than four options fill the
 * grid, and hides the quadrants left over. Frame_LoadCompleted then gives each loaded page the URI
 * and PageParameters it was navigated with. MouseOverChildPage reports which hosted page is under
 * the pointer.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Navigation;
using QuaviRex.Controls;
using QuaviRex.Pages.DealPages;
using QuaviRex.Pages.EventPages;
using QuaviRex.Pages.TaskPages;
using QuaviRex.Pages.MemoPages;
using QuaviRex.Prefs;

namespace QuaviRex.Pages.DashboardPages
{
    public partial class DashboardPage : BasePage
    {
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/DashboardPages/DashboardPage.xaml", UriKind.Relative);
        private const string TAG = "DashboardPage";

        protected override Uri SelfUri { get { return NAVIGATE_URI; } }
        protected override string PageDisplayName { get { return App.GetString("Today"); } }
        protected override TopBarControl TopBarControl { get { return null; } }

        protected override bool IsMouseOverPerChildPage { get { return true; } }
        protected override BasePage MouseOverChildPage { get
            {
                if (!IsMouseOverPerChildPage)
                    return null;

                Frame frame = null;
                BasePage bpReturn = null;

                // The quadrants are checked before MainFrame, so a quadrant under the pointer wins
                // over the main frame.
                if (FrameTopLeft.IsMouseOver)
                    frame = FrameTopLeft;
                else if (FrameTopRight.IsMouseOver)
                    frame = FrameTopRight;
                else if (FrameBottomLeft.IsMouseOver)
                    frame = FrameBottomLeft;
                else if (FrameBottomRight.IsMouseOver)
                    frame = FrameBottomRight;
                else if (MainFrame.IsMouseOver)
                    frame = MainFrame;

                if (frame != null)
                    bpReturn = frame.Content as BasePage;

                // For the main frame this page itself is reported, not the today list hosted
                // inside it. With no frame under the pointer, or content that is not a BasePage,
                // the result is null.
                if (frame == MainFrame)
                    bpReturn = this;

                return bpReturn;
            }
        }

        private int FrameCount { get { return 4; } }

        public DashboardPage() : base()
        {
            InitializeComponent();
        }

        protected override void OnLoaded()
        {
            // Read before base.OnLoaded runs, so child pages receive the value this page had on
            // entry, whatever the base call does.
            bool bLoadingFromCache = LoadingFromCache;

            base.OnLoaded();

            PageParameters ppNewPage = null;
            ppNewPage = new PageParameters();
            ppNewPage[PARAMETER_SHOW_SIDE_PANE] = false;
            ppNewPage[PARAMETER_NO_VIEW_RECORD] = true;
            ppNewPage[PARAMETER_DASHBOARD] = true;

            // Unlike the quadrant pages below, the main frame's page is not put in mini mode.
            MainFrame.Navigate(TodayListPage.NAVIGATE_URI, ppNewPage);

            // The order of these checks fixes the quadrant order. With more than four options,
            // GetFrame returns null from index 4 on, so the extra options are skipped.
            List<DashboardPrefs.DashboardOption> options = new List<DashboardPrefs.DashboardOption>();

            if (Prefs.Dashboard.IncludeDays3)
                options.Add(DashboardPrefs.DashboardOption.Days3);
            if (Prefs.Dashboard.IncludeWeek)
                options.Add(DashboardPrefs.DashboardOption.Week);
            if (Prefs.Dashboard.IncludeMonth)
                options.Add(DashboardPrefs.DashboardOption.Month);
            if (Prefs.Dashboard.IncludeTasks)
                options.Add(DashboardPrefs.DashboardOption.Tasks);
            if (Prefs.Dashboard.IncludeMemos)
                options.Add(DashboardPrefs.DashboardOption.Memos);
            if (Prefs.Dashboard.IncludeDeals)
                options.Add(DashboardPrefs.DashboardOption.Deals);
            if (Prefs.Dashboard.IncludeTracking)
                options.Add(DashboardPrefs.DashboardOption.Tracking);
            // UserInfo is added only when it is enabled and the data is also available.
            if (Prefs.Dashboard.IncludeUserInfo && UserInfoData.IsUserInfoAvailable)
                options.Add(DashboardPrefs.DashboardOption.UserInfo);

            if ((MainFrame.Content != null) && (MainFrame.Content is BasePage))
            {
                ((BasePage)MainFrame.Content).LoadingFromCache = bLoadingFromCache;
            }

            int i = 0;
            foreach (DashboardPrefs.DashboardOption option in options)
            {
                Frame frame = GetFrame(i++);
                if (frame != null)
                {
                    bool bSpanTwo = false;
                    // i has already been advanced past the current frame. For example, with two
                    // options the first takes index 0 (i=1), index 1 is hidden and i becomes 2.
                    // The second takes index 2 (i=3), index 3 is hidden and i becomes 4. Each
                    // option then fills a whole row. With three options only the top-left spans;
                    // the other two share the bottom row.
                    if (((options.Count < FrameCount) && (i == 1)) ||
                        ((options.Count < FrameCount-1) && (i == 3)))
                    {
                        // Hides the neighbouring quadrant and skips its index, so the next option
                        // moves to the next row.
                        GetFrame(i++).Visibility = Visibility.Hidden;
                        bSpanTwo = true;
                    }
                    // This sets the page the frame holds at this point, before the Navigate call
                    // below.
                    if ((frame.Content != null) && (frame.Content is BasePage))
                    {
                        ((BasePage)frame.Content).LoadingFromCache = bLoadingFromCache;
                    }

                    ppNewPage = new PageParameters();
                    ppNewPage[PARAMETER_SHOW_SIDE_PANE] = false;
                    ppNewPage[PARAMETER_MINI_MODE] = true;
                    ppNewPage[PARAMETER_NO_VIEW_RECORD] = true;
                    ppNewPage[PARAMETER_DASHBOARD] = true;

                    // Days3 and Week both open the day/week event page; only Days3 also sets the
                    // number of days shown.
                    if (option == DashboardPrefs.DashboardOption.Days3)
                        ppNewPage[PARAMETER_DAYS_SHOWN] = 3;

                    if (option == DashboardPrefs.DashboardOption.Month)
                        ppNewPage["wingMode"] = 0;

                    frame.Navigate(GetUri(option), ppNewPage);
                    frame.Visibility = Visibility.Visible;

                    if (bSpanTwo)
                        Grid.SetColumnSpan(frame, 3);
                    else
                        Grid.SetColumnSpan(frame, 1);
                    // A single option takes index 0, spans all three rows and three columns, and
                    // the trailing loop hides indices 2 and 3.
                    if (options.Count == 1)
                        Grid.SetRowSpan(frame, 3);
                    else
                        Grid.SetRowSpan(frame, 1);
                }
            }

            // Hides every quadrant after the last one used; with no options enabled, all four are
            // hidden.
            for (; i < FrameCount; i++)
            {
                Frame frame = GetFrame(i);
                if (frame != null)
                {
                    frame.Visibility = Visibility.Hidden;
                }
            }
        }

        private void Frame_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // The ExtraData checked here is the PageParameters object passed to Navigate, so each
            // page gets the parameters built for its own frame.
            BasePage page = (sender as Frame).Content as BasePage;
            if ((page != null) &&
                (e.ExtraData != null) && (e.ExtraData is PageParameters))
            {
                page.LoadedUri = e.Uri;
                page.Parameters = e.ExtraData as PageParameters;
            }
        }

        private Frame GetFrame(int iIndex)
        {
            Frame frame = null;
            // Indices 0 to 3 map row by row across the two-by-two grid; any other index returns
            // null, which callers skip.
            switch (iIndex)
            {
                case 0:
                    frame = FrameTopLeft;
                    break;
                case 1:
                    frame = FrameTopRight;
                    break;
                case 2:
                    frame = FrameBottomLeft;
                    break;
                case 3:
                    frame = FrameBottomRight;
                    break;
            }
            return frame;
        }

        private Uri GetUri(DashboardPrefs.DashboardOption option)
        {
            Uri uri = null;
            // An option not listed here returns null.
            switch (option)
            {
                case DashboardPrefs.DashboardOption.Days3:
                    uri = EventDayWeekPage.NAVIGATE_URI_DAY;
                    break;
                case DashboardPrefs.DashboardOption.Week:
                    uri = EventDayWeekPage.NAVIGATE_URI_WEEK;
                    break;
                case DashboardPrefs.DashboardOption.Tasks:
                    uri = TaskListPage.NAVIGATE_URI;
                    break;
                case DashboardPrefs.DashboardOption.Memos:
                    uri = MemoListPage.NAVIGATE_URI;
                    break;
                case DashboardPrefs.DashboardOption.Deals:
                    uri = DealListPage.NAVIGATE_URI;
                    break;
                case DashboardPrefs.DashboardOption.Month:
                    uri = EventMonthPage.NAVIGATE_URI;
                    break;
                case DashboardPrefs.DashboardOption.Tracking:
                    uri = TodayListPage.NAVIGATE_URI_TRACKING;
                    break;
                case DashboardPrefs.DashboardOption.UserInfo:
                    uri = UserInfoListPage.NAVIGATE_URI;
                    break;
            }
            return uri;
        }
    }
}
