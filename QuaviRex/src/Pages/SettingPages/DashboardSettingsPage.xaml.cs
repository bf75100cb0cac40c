/*
 * Settings page for dashboard preferences that binds its XAML to itself. While loaded it handles
 * every Prefs.Dashboard change in two steps. First it enforces a limit of four shown panels,
 * switching off the panel just turned on and then others in a fixed order if still over. Then,
 * when the dashboard is turned on without support or a trial, it asks whether to start a trial and
 * switches the dashboard back off if the answer is no.
 */
using QuaviRex.Controls;
using QuaviRex.Dialogs;
using QuaviRex.Prefs;
using System;
using System.Windows;

namespace QuaviRex.Pages.SettingPages
{
  public partial class DashboardSettingsPage : BaseSettingsPage
  {
    private const string TAG = "DashboardSettingsPage";

    #region Constructor
    public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/DashboardSettingsPage.xaml", UriKind.Relative);

    protected override Uri SelfUri
    {
      get { return NAVIGATE_URI; }
    }

    /// <summary>
    /// Returns the top bar title for this control
    /// </summary>
    protected override Controls.TopBarControl TopBarControl
    {
      get { return null; }
    }

    protected override string PageDisplayName
    {
      get { return App.GetString("SettingsDashboard"); }
    }

    public bool IsUserInfoAvailable
    {
      // Passes the static UserInfoData flag through so the XAML can bind to it.
      get { return Pages.DashboardPages.UserInfoData.IsUserInfoAvailable; }
    }

    public DashboardSettingsPage()
    {
      InitializeComponent();

      // Binding to itself lets the XAML reach IsUserInfoAvailable and the Prefs objects through
      // this page.
      this.DataContext = this;
    }
    #endregion

    #region Page Overrides
    protected override void OnLoaded()
    {
      base.OnLoaded();

      // Subscribed only while loaded and removed in OnUnloaded, so a page that is no longer shown
      // gets no more preference callbacks.
      Prefs.Dashboard.OnPreferenceChanged += Dashboard_OnPreferenceChanged;
    }

    protected override void OnUnloaded()
    {
      base.OnUnloaded();

      Prefs.Dashboard.OnPreferenceChanged -= Dashboard_OnPreferenceChanged;
    }
    #endregion

    #region Selection Switching
    /// <summary>
    /// True only while CheckMaxPanels is changing panel prefs. Nested change events still reach the
    /// handler, but the panel check returns at once.
    /// </summary>
    private bool IsAlteringPanelsInCheckMax = false;
    private void Dashboard_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
    {
      // Only allow so many panels to show
      CheckMaxPanels(e.Name);
      // This runs after the panel check for every change, including the nested ones raised by
      // CheckMaxPanels. "useDashboard" is matched case-sensitively, whereas panel names are
      // compared ignoring case.
      if (e.Name.Equals("useDashboard"))
      {
        OnUseDashboardChanged();
      }
    }

    /// <summary>
    /// Fixed limit of four panels shown at once.
    /// </summary>
    private int MaxPanelCount
    {
      get { return 4; }
    }

    /// <summary>
    /// Counts how many of the eight include flags are set.
    /// </summary>
    private int CurrentPanelCount
    {
      get
      {
        int iCount = 0;
        if (Prefs.Dashboard.IncludeDays3)
          iCount++;
        if (Prefs.Dashboard.IncludeWeek)
          iCount++;
        if (Prefs.Dashboard.IncludeMemos)
          iCount++;
        if (Prefs.Dashboard.IncludeTasks)
          iCount++;
        if (Prefs.Dashboard.IncludeDeals)
          iCount++;
        if (Prefs.Dashboard.IncludeMonth)
          iCount++;
        if (Prefs.Dashboard.IncludeTracking)
          iCount++;
        if (Prefs.Dashboard.IncludeUserInfo)
          iCount++;
        return iCount;
      }
    }

    private void CheckMaxPanels(string sLastPref)
    {
      if (IsAlteringPanelsInCheckMax)
        return; // prevents reentrant calls caused by the values changed below
      IsAlteringPanelsInCheckMax = true;

      // Example: four panels are on and the user turns on Deals. The count of 5 exceeds 4, so the
      // prompt is shown and Deals is switched off because sLastPref is "dashboardIncludeDeals",
      // leaving 4.
      if (CurrentPanelCount > MaxPanelCount)
      {
        // The prompt is shown before anything is undone, and the dialog waits for OK.
        QuaviRex.Dialogs.DialogPrompt.Show(App.GetString("DashboardTooManyPanels"),
          QuaviRex.Dialogs.DialogPrompt.PromptType.OK);

        // see which one was set
        if (string.Equals(sLastPref, "dashboardIncludeDays3", StringComparison.InvariantCultureIgnoreCase))
          Prefs.Dashboard.IncludeDays3 = false;

        if (string.Equals(sLastPref, "dashboardIncludeWeek", StringComparison.InvariantCultureIgnoreCase))
          Prefs.Dashboard.IncludeWeek = false;

        if (string.Equals(sLastPref, "dashboardIncludeMemos", StringComparison.InvariantCultureIgnoreCase))
          Prefs.Dashboard.IncludeMemos = false;

        if (string.Equals(sLastPref, "dashboardIncludeTasks", StringComparison.InvariantCultureIgnoreCase))
          Prefs.Dashboard.IncludeTasks = false;
        
        if (string.Equals(sLastPref, "dashboardIncludeDeals", StringComparison.InvariantCultureIgnoreCase))
          Prefs.Dashboard.IncludeDeals = false;

        if (string.Equals(sLastPref, "dashboardIncludeMonth", StringComparison.InvariantCultureIgnoreCase))
          Prefs.Dashboard.IncludeMonth = false;

        if (string.Equals(sLastPref, "dashboardIncludeTracking", StringComparison.InvariantCultureIgnoreCase))
          Prefs.Dashboard.IncludeTracking = false;

        if (string.Equals(sLastPref, "dashboardIncludeUserInfo", StringComparison.InvariantCultureIgnoreCase))
          Prefs.Dashboard.IncludeUserInfo = false;

        // Still too many panels - switch off panels until within the limit
        if (CurrentPanelCount > MaxPanelCount)
        {
          // This second pass handles the case where the count is still over the limit, for example
          // when the change was not a panel flag. Each step rechecks the count, so switching stops
          // as soon as the limit is met. For example, with six panels on including Days3 and Week,
          // turning those two off reaches four and the rest stay on.
          if (CurrentPanelCount > MaxPanelCount && Prefs.Dashboard.IncludeDays3)
            Prefs.Dashboard.IncludeDays3 = false;
          
          if (CurrentPanelCount > MaxPanelCount && Prefs.Dashboard.IncludeWeek)
            Prefs.Dashboard.IncludeWeek = false;
          
          if (CurrentPanelCount > MaxPanelCount && Prefs.Dashboard.IncludeMemos)
            Prefs.Dashboard.IncludeMemos = false;
          
          if (CurrentPanelCount > MaxPanelCount && Prefs.Dashboard.IncludeTasks)
            Prefs.Dashboard.IncludeTasks = false;
          
          if (CurrentPanelCount > MaxPanelCount && Prefs.Dashboard.IncludeDeals)
            Prefs.Dashboard.IncludeDeals = false;

          if (CurrentPanelCount > MaxPanelCount && Prefs.Dashboard.IncludeMonth)
            Prefs.Dashboard.IncludeMonth = false;

          if (CurrentPanelCount > MaxPanelCount && Prefs.Dashboard.IncludeTracking)
            Prefs.Dashboard.IncludeTracking = false;

          if (CurrentPanelCount > MaxPanelCount && Prefs.Dashboard.IncludeUserInfo)
            Prefs.Dashboard.IncludeUserInfo = false;
        }
      }
      // Cleared once all changes are made, so the next change by the user is checked again.
      IsAlteringPanelsInCheckMax = false;
    }
    #endregion

    private void OnUseDashboardChanged()
    {
      // Acts only when the dashboard has just been turned on and
      // Product.IsDashboardSupportedOrTrial is false. Turning it off never prompts.
      if (Prefs.Dashboard.UseDashboard && !Product.IsDashboardSupportedOrTrial)
      {
        // Posted to the Dispatcher, so the prompt runs after the current preference-change
        // notification rather than inside it.
        Dispatcher.BeginInvoke((Action)(() =>
        {
          if (QuaviRex.Dialogs.DialogPrompt.Show(App.GetString("DashboardTrial")+"\r\n\r\n" + App.GetString("DashboardTrial2"),
            QuaviRex.Dialogs.DialogPrompt.PromptType.YesNo) == QuaviRex.Dialogs.DialogPrompt.PromptResult.Yes)
          {
            // Yes keeps the dashboard on and records the trial start as the current local time.
            Prefs.Dashboard.DashboardTrialStart = DateTime.Now;
          }
          else
            Prefs.Dashboard.UseDashboard = false; // NO means don't use the trial
        }));
      }
    }
  }
}
