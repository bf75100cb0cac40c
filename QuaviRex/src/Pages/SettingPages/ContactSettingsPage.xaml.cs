/*
 * Settings page for contact preferences that binds its XAML to itself and supplies the option
 * lists for its pickers. Each list is built on first read and cached for the page's lifetime.
 * While the page is loaded it listens to Prefs.Contacts changes. Hyperlink flags refresh a summary
 * string. Turning the contact-notes table on asks for confirmation and then rebuilds the table on
 * a background task behind a modal progress dialog. Turning it off clears the table and resets
 * lastNoteTableBuild on every contact update.
 */
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace QuaviRex.Pages.SettingPages
{
  public partial class ContactSettingsPage : BaseSettingsPage
  {
    /// <summary>
    /// Log tag passed to every Log.d call on this page.
    /// </summary>
    private const string TAG = "ContactSettingsPage";

    #region Constructor
    /// <summary>
    /// Relative page address; SelfUri returns it.
    /// </summary>
    public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/ContactSettingsPage.xaml", UriKind.Relative);
    /// <summary>
    /// Backing fields for the option lists below; each stays null until its property is first read.
    /// </summary>
    private List<BaseOption<string>> _TimeZoneOptions;
    private List<BaseOption<long>> _FollowupCountOptions;
    private List<BaseOption<long>> _PastActionCountOptions;
    private List<BaseOption<PhoneFormat.PhoneFormatType>> _PhoneFormatStyleOptions;
    private List<BaseOption<ContactsPrefs.TimeZoneDisplayOption>> _TimeZoneDisplayOptions;
    private List<BaseOption<ContactsPrefs.NoteTimestampLocation>> _TimestampLocationOptions;
    private List<BaseOption<long>> _NoteLineMaxOptions;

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
      get { return App.GetString("SettingsContact"); }
    }

    public List<BaseOption<string>> TimeZoneOptions
    {
      get
      {
        // Built once per page instance, so the display strings are localized at first access and
        // later reads return the same list object.
        if (_TimeZoneOptions == null)
        {
          string tzMapping = null;

          _TimeZoneOptions = new List<BaseOption<string>>();

          // The first entry has an empty value, so an empty stored time zone still matches an
          // item, shown as Unknown.
          _TimeZoneOptions.Add(new BaseOption<string>(App.GetString("Unknown"), ""));

          foreach (TimeZoneInfo tz in TimeZoneInfo.GetSystemTimeZones())
          {
            // Item values are the mapped IDs from TimeZoneHelper, not the Windows IDs. System
            // zones with a null or empty mapping are skipped, so the list can be shorter than the
            // system zone list.
            tzMapping = TimeZoneHelper.WindowsIDToStandardID(tz.Id);
            if (!string.IsNullOrEmpty(tzMapping))
            {
              _TimeZoneOptions.Add(new BaseOption<string>(tz.DisplayName, tzMapping));
            }
          }
        }
        return _TimeZoneOptions;
      }
    }

    public List<BaseOption<long>> FollowupCountOptions
    {
      get
      {
        if (_FollowupCountOptions == null)
        {
          _FollowupCountOptions = new List<BaseOption<long>>();

          // Values are record counts, with 0 meaning none. Counts 1 to 3 have their own strings;
          // from 4 up, RecordsX takes the number as its argument, e.g. RecordsX with "10" labels
          // the value 10.
          _FollowupCountOptions.Add(new BaseOption<long>(App.GetString("None"), 0));
          _FollowupCountOptions.Add(new BaseOption<long>(App.GetString("Records1"), 1));
          _FollowupCountOptions.Add(new BaseOption<long>(App.GetString("Records2"), 2));
          _FollowupCountOptions.Add(new BaseOption<long>(App.GetString("Records3"), 3));
          _FollowupCountOptions.Add(new BaseOption<long>(App.GetString("RecordsX","4"), 4));
          _FollowupCountOptions.Add(new BaseOption<long>(App.GetString("RecordsX", "5"), 5));
          _FollowupCountOptions.Add(new BaseOption<long>(App.GetString("RecordsX", "10"), 10));
          _FollowupCountOptions.Add(new BaseOption<long>(App.GetString("RecordsX", "20"), 20));
          _FollowupCountOptions.Add(new BaseOption<long>(App.GetString("RecordsX", "50"), 50));
          _FollowupCountOptions.Add(new BaseOption<long>(App.GetString("RecordsX", "100"), 100));
          _FollowupCountOptions.Add(new BaseOption<long>(App.GetString("RecordsX", "500"), 500));
        }
        return _FollowupCountOptions;
      }
    }

    public List<BaseOption<long>> PastActionCountOptions
    {
      get
      {
        if (_PastActionCountOptions == null)
        {
          _PastActionCountOptions = new List<BaseOption<long>>();

          // Same labels and values as FollowupCountOptions, but held in a separate list instance.
          _PastActionCountOptions.Add(new BaseOption<long>(App.GetString("None"), 0));
          _PastActionCountOptions.Add(new BaseOption<long>(App.GetString("Records1"), 1));
          _PastActionCountOptions.Add(new BaseOption<long>(App.GetString("Records2"), 2));
          _PastActionCountOptions.Add(new BaseOption<long>(App.GetString("Records3"), 3));
          _PastActionCountOptions.Add(new BaseOption<long>(App.GetString("RecordsX", "4"), 4));
          _PastActionCountOptions.Add(new BaseOption<long>(App.GetString("RecordsX", "5"), 5));
          _PastActionCountOptions.Add(new BaseOption<long>(App.GetString("RecordsX", "10"), 10));
          _PastActionCountOptions.Add(new BaseOption<long>(App.GetString("RecordsX", "20"), 20));
          _PastActionCountOptions.Add(new BaseOption<long>(App.GetString("RecordsX", "50"), 50));
          _PastActionCountOptions.Add(new BaseOption<long>(App.GetString("RecordsX", "100"), 100));
          _PastActionCountOptions.Add(new BaseOption<long>(App.GetString("RecordsX", "500"), 500));
        }
        return _PastActionCountOptions;
      }
    }

    public List<BaseOption<PhoneFormat.PhoneFormatType>> PhoneFormatStyleOptions
    {
      get
      {
        if (_PhoneFormatStyleOptions == null)
        {
          _PhoneFormatStyleOptions = new List<BaseOption<PhoneFormat.PhoneFormatType>>();

          // The third argument is a sample for each style. None uses the localized NoFormatting
          // text, while the other styles show their digit pattern literally.
          _PhoneFormatStyleOptions.Add(new BaseOption<PhoneFormat.PhoneFormatType>(App.GetString("None"), PhoneFormat.PhoneFormatType.None, App.GetString("NoFormatting")));
          _PhoneFormatStyleOptions.Add(new BaseOption<PhoneFormat.PhoneFormatType>(App.GetString("FormatWithStandard"), PhoneFormat.PhoneFormatType.Standard, "(xxx) xxx-xxxx"));
          _PhoneFormatStyleOptions.Add(new BaseOption<PhoneFormat.PhoneFormatType>(App.GetString("FormatWithParenthesis"), PhoneFormat.PhoneFormatType.Parenthesis, "(xxx)xxx-xxxx"));
          _PhoneFormatStyleOptions.Add(new BaseOption<PhoneFormat.PhoneFormatType>(App.GetString("FormatWithDashes"), PhoneFormat.PhoneFormatType.Dashes, "xxx-xxx-xxxx"));
          _PhoneFormatStyleOptions.Add(new BaseOption<PhoneFormat.PhoneFormatType>(App.GetString("FormatWithDots"), PhoneFormat.PhoneFormatType.Dots, "xxx.xxx.xxxx"));
        }
        return _PhoneFormatStyleOptions;
      }
    }

    public List<BaseOption<ContactsPrefs.TimeZoneDisplayOption>> TimeZoneDisplayOptions
    {
      get
      {
        if (_TimeZoneDisplayOptions == null)
        {
          _TimeZoneDisplayOptions = new List<BaseOption<ContactsPrefs.TimeZoneDisplayOption>>();

          _TimeZoneDisplayOptions.Add(new BaseOption<ContactsPrefs.TimeZoneDisplayOption>(App.GetString("Never"), ContactsPrefs.TimeZoneDisplayOption.Never));
          _TimeZoneDisplayOptions.Add(new BaseOption<ContactsPrefs.TimeZoneDisplayOption>(App.GetString("AlwaysShow"), ContactsPrefs.TimeZoneDisplayOption.Always));
          _TimeZoneDisplayOptions.Add(new BaseOption<ContactsPrefs.TimeZoneDisplayOption>(App.GetString("WhenDifferent"), ContactsPrefs.TimeZoneDisplayOption.Different));
        }
        return _TimeZoneDisplayOptions;
      }
    }

    public List<BaseOption<ContactsPrefs.NoteTimestampLocation>> TimestampLocationOptions
    {
      get
      {
        if (_TimestampLocationOptions == null)
        {
          _TimestampLocationOptions = new List<BaseOption<ContactsPrefs.NoteTimestampLocation>>();

          _TimestampLocationOptions.Add(new BaseOption<ContactsPrefs.NoteTimestampLocation>(App.GetString("EditPanel"), ContactsPrefs.NoteTimestampLocation.EditPanel));
          _TimestampLocationOptions.Add(new BaseOption<ContactsPrefs.NoteTimestampLocation>(App.GetString("DetailPanel"), ContactsPrefs.NoteTimestampLocation.DetailPanel));
        }
        return _TimestampLocationOptions;
      }
    }

    public List<BaseOption<long>> NoteLineMaxOptions
    {
      get
      {
        if (_NoteLineMaxOptions == null)
        {
          _NoteLineMaxOptions = new List<BaseOption<long>>();

          // Values are line counts. 0 is stored for None and -1 for All, so All is not a count.
          _NoteLineMaxOptions.Add(new BaseOption<long>(App.GetString("None"), 0));
          _NoteLineMaxOptions.Add(new BaseOption<long>(App.GetString("Lines1"), 1));
          _NoteLineMaxOptions.Add(new BaseOption<long>(App.GetString("Lines2"), 2));
          _NoteLineMaxOptions.Add(new BaseOption<long>(App.GetString("Lines3"), 3));
          _NoteLineMaxOptions.Add(new BaseOption<long>(App.GetString("Lines4"), 4));
          _NoteLineMaxOptions.Add(new BaseOption<long>(App.GetString("Lines5"), 5));
          _NoteLineMaxOptions.Add(new BaseOption<long>(App.GetString("Lines10"), 10));
          _NoteLineMaxOptions.Add(new BaseOption<long>(App.GetString("All"), -1));
        }
        return _NoteLineMaxOptions;
      }
    }

    public string CustomHyperlinkDisplay
    {
      get
      {
        // Recomputed from the prefs on every read, in a fixed order of Web, Email, Phone. For
        // example, with Web and Phone on the result is "Web, Phone" (localized), and with all
        // three off it is the localized None.
        string retVal = "";
        List<string> types = new List<string>();

        if (Prefs.Contacts.UseHyperlinkInCustomFieldsWeb)
          types.Add(App.GetString("Web"));
        if (Prefs.Contacts.UseHyperlinkInCustomFieldsEmail)
          types.Add(App.GetString("Email"));
        if (Prefs.Contacts.UseHyperlinkInCustomFieldsPhone)
          types.Add(App.GetString("Phone"));

        foreach (string typeValue in types)
        {
          // A separator goes before every item except the first, so the text has no leading or
          // trailing comma.
          if (retVal.Length > 0)
            retVal += ", ";
          retVal += typeValue;
        }

        // Empty only when none of the three hyperlink flags is set.
        if (string.IsNullOrWhiteSpace(retVal))
          retVal = App.GetString("None");

        return retVal;
      }
    }

    public ContactSettingsPage()
    {
      InitializeComponent();

      // Binding to itself lets the XAML reach the option lists, CustomHyperlinkDisplay and the
      // Prefs objects through this page.
      this.DataContext = this;
    }
    #endregion

    #region UI Events
    private void ButtonCustomFields_Click(object sender, RoutedEventArgs e)
    {
      // Opens the custom-fields dialog owned by this page's window.
      UserFieldsPage.ShowDialog(ParentWindow);
    }

    private void ButtonHyperlinksInCustom_Click(object sender, RoutedEventArgs e)
    {
      // Only opens the popup. CustomHyperlinkDisplay is refreshed through the preference-change
      // handler, not here.
      PopupHyperlinksInCustom.IsOpen = true;
    }
    #endregion

    #region Page Overrides
    protected override void OnLoaded()
    {
      base.OnLoaded();

      // Subscribed only while the page is loaded and removed again in OnUnloaded, so the
      // Prefs.Contacts event does not keep calling, or holding, a page that is no longer shown.
      Prefs.Contacts.OnPreferenceChanged += Contacts_OnPreferenceChanged;
    }

    protected override void OnUnloaded()
    {
      base.OnUnloaded();

      Prefs.Contacts.OnPreferenceChanged -= Contacts_OnPreferenceChanged;
    }

    #endregion

    #region Property Changed
    private void Contacts_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
    {
      // Names are matched exactly and case-sensitively. Any other preference name is ignored.
      if(e.Name.Equals("contactUseHyperlinkInCustomFieldsWeb") 
        || e.Name.Equals("contactUseHyperlinkInCustomFieldsEmail")
        || e.Name.Equals("contactUseHyperlinkInCustomFieldsPhone"))
      {
        OnHyperlinkChanged();
      }
      else if(e.Name.Equals("contactUseContactNotesTable"))
      {
        OnUseContactNotesTableChanged();
      }
    }

    private void OnHyperlinkChanged()
    {
      // Raising the change makes the binding read the getter again, which rebuilds the text from
      // the current prefs.
      OnPropertyChanged("CustomHyperlinkDisplay");
    }
    #endregion

    #region AWeber
    private void ButtonAWeberSettings_Click(object sender, RoutedEventArgs e)
    {
      AWeberSettingsPage.ShowDialog(ParentWindow);
    }
    #endregion

    private void OnUseContactNotesTableChanged()
    {
      Log.d(TAG, "OnUseContactNotesTableChanged() " + Prefs.Contacts.UseContactNotesTable.ToString());

      // Both conditions must hold for a rebuild. If the pref is off, or on but the product does
      // not support the table, the else branch clears the table instead.
      if (Prefs.Contacts.UseContactNotesTable == true && Product.IsContactNotesTableSupported == true)
      {
        // Cancel puts the pref back to false, so it does not stay on without a built table.
        if(DialogPrompt.Show(App.GetString("UseContactNotesConfirm"), DialogPrompt.PromptType.OKCancel) == DialogPrompt.PromptResult.OK)
          BuildContactNotesTable();
        else
          this.Prefs.Contacts.UseContactNotesTable = false;
      }
      else
      {
        // Clearing deletes every contact-note record and writes lastNoteTableBuild = 0 through
        // UpdateRecords, with both leading arguments null.
        App.DB.ContactNotes.DeleteAllRecords();
        Dictionary<string, object> updates = new Dictionary<string, object>();
        updates["lastNoteTableBuild"] = 0L;
        App.DB.Contacts.UpdateRecords(null, null, updates);
      }
    }

    /// <summary>
    /// Shows a modal progress box while a background task clears and rebuilds the contact-notes
    /// table. Progress reports from the database update that box, and a continuation closes it
    /// whether the build succeeds or fails.
    /// </summary>
    private void BuildContactNotesTable()
    {
      Log.d(TAG, "BuildContactNotesTable() START");

      // The message starts as 0 of 0 until the first progress report arrives.
      DialogDelayBox dlg = new DialogDelayBox(App.GetString("ConvertingToContactNotes", "0", "0"), ParentWindow);

      Database.Database.DatabaseProgressHandler progressCallback = delegate(object o, Database.Database.DatabaseProgressArgs progress)
      {
        // The callback is raised from the Task.Run work, so the message update is posted to the
        // page's Dispatcher. For example, Current 120 and Max 500 gives the message with "120" and
        // "500".
        Dispatcher.BeginInvoke((Action)(() =>
        {
          if (dlg != null)
          {
            dlg.Message = App.GetString("ConvertingToContactNotes", progress.Current.ToString(), progress.Max.ToString());
          }
        }));
      };

      Task.Run(() =>
      {
        // The same clearing as the off branch runs first, so the rebuild starts from an empty
        // table with lastNoteTableBuild at 0 on the contacts.
        App.DB.ContactNotes.DeleteAllRecords();
        Dictionary<string, object> updates = new Dictionary<string, object>();
        updates["lastNoteTableBuild"] = 0L;
        App.DB.Contacts.UpdateRecords(null, null, updates);

        // The progress reports during the rebuild come through progressCallback.
        App.DB.UpdateContactNoteTable(progressCallback);

        Log.d(TAG, "BuildContactNotesTable() END");
      }).ContinueWith((T) =>
      {
        // This continuation runs after success or failure alike, so the dialog is closed in both
        // cases. It is scheduled on TaskSchedulerUI, where the dialog and prefs are touched.
        dlg.Close();
        if (T.IsFaulted)
        {
          // On failure the base exception is logged and the pref is switched off, so a failed
          // build does not leave the setting on.
          Log.d(TAG, "BuildContactNotesTable() FAILED " + T.Exception.GetBaseException().ToString());
          this.Prefs.Contacts.UseContactNotesTable = false;
        }
      }, TaskSchedulerUI);

      // ShowDialog blocks here but pumps messages, so the posted progress updates and the closing
      // continuation run while it waits.
      dlg.ShowDialog();
    }
  }
}
