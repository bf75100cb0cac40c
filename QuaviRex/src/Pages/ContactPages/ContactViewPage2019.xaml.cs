/*
 * Supplies a contact view page layout and two helpers that WPF bindings in the contact list use.
 * The page overrides properties of ContactViewPage so the base class works with this page's XAML
 * elements. It hides the notes field when there are no notes, and it flags presses on an address
 * box so the edit view opens on the addresses. ContactNameConverter turns the contact's name,
 * company and city fields into up to three display strings chosen by the sort order.
 * ContactDataTemplateSelector picks a list template for each group, account, project or plain
 * contact row.
 */
using QuaviRex.Database;
using QuaviRex.Extensions;
using QuaviRex.Prefs;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Pages.ContactPages
{
    public partial class ContactViewPage2019 : ContactViewPage
    {
        /// <summary>
        /// Relative URI of this page's XAML; SelfUri returns it so the base class can refer to this
        /// page when it navigates.
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/ContactPages/ContactViewPage2019.xaml", UriKind.Relative);
        private const string TAG = "ContactViewPage";

        protected override Uri SelfUri { get { return NAVIGATE_URI; } }


        // Here I am doing an override of the base class property.
        protected override Controls.EditableTextBlock NoteFieldControl2 { get { return EditableTextBlockNote; } }

        /// <summary>
        /// Each override hands the base class an element named in this page's XAML, so shared base
        /// logic drives this layout's controls.
        /// </summary>
        protected override Controls.FollowupControl FollowupPanel { get { return FollowupPanelControl; } }
        protected override Frame ViewFrameControlList { get { return RecordContentFrameList; } }
        protected override Frame NoteTableFrameControl { get { return NoteTableFrame; } }
        protected override Controls.HtmlEditControls RichNoteFieldEditControl { get { return RichTextBoxEditControls; } }


        // This is the main override to show the Notes field.
        public override bool ShowNotesField
        {
            get
            {
                // The base decision is the starting point and can only be turned off here: null,
                // empty or whitespace Notes hide the field even if the base would show it, and
                // non-empty notes keep the base answer.
                bool show = base.ShowNotesField;
                if (string.IsNullOrWhiteSpace(Notes))
                    show = false;
                return show;
            }
        }

        public ContactViewPage2019()
        {
            // InitializeComponent assigns the named XAML elements, so the control overrides above
            // return null until it has run.
            InitializeComponent();
        }//end constructor

        protected override bool UpdatePageParametersForMouseDown(PageParameters parameters, FrameworkElement view)
        {
            // The base handling runs first and its result is returned unchanged; this override
            // only adds a parameter to what the base filled in.
            bool handled = base.UpdatePageParametersForMouseDown(parameters, view);
            if (parameters != null)
            {
                //The user pressed on one of the Address Text boxes just go to edit view.
                if (BorderAddressWork.IsViewWithinView(view, true) || BorderAddressHome.IsViewWithinView(view, true) || BorderAddressOther.IsViewWithinView(view, true))
                {
                    parameters["contactEditShowAddress"] = 1L;
                }
            }

            return handled;
        }

    }

    /// <summary>
    /// Converts a Data Row entity into the correct text needed to show the recipient of an email or text message.
    /// </summary>
    public class ContactNameConverter : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// This is the sort order of the text we will pick for the name.
        /// </summary>
        public ContactsPrefs.SortByOption SortOrder = ContactsPrefs.SortByOption.LastName;

        /// <summary>
        /// The parameterless constructor lets XAML create the converter, and SortOrder then stays
        /// LastName unless it is set.
        /// </summary>
        public ContactNameConverter() { }
        public ContactNameConverter(ContactsPrefs.SortByOption sortOrder)
        {
            SortOrder = sortOrder;
        }

        /// <summary>
        /// Convert the contact fields into the name text to show
        /// </summary>
        /// <param name="values">The contact fields to convert.</param>
        /// <param name="targetType">The type to return</param>
        /// <param name="parameter">0 for first output, 1 for second, any other value for the sub output</param>
        /// <param name="culture">We don't care about the culture</param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values must hold at least nine entries in this fixed order, or indexing throws; any
            // entry that is not a string, such as DBNull, becomes null through the as cast.
            string contactFirstName = values[0] as string;
            string contactLastName = values[1] as string;
            string contactCompany = values[2] as string;
            string contactFileAs = values[3] as string;
            string contactCity = values[4] as string;
            string contactNickName = values[5] as string;
            string contactCustom1 = values[6] as string;
            string contactAddressWorkCity = values[7] as string;
            string contactAddressHomeCity = values[8] as string;

            string output1 = null;
            string output2 = null;
            string subOutput1 = null;
            string preFullName = null;
            // parameter must be a boxed int; a string such as "0" passed straight from XAML would
            // make this unboxing cast throw.
            int selection = (int)parameter;
            bool separatorComma = false;

            // Each case sets output1 as the main text and output2 as the second part, and may set
            // subOutput1, falling back to other fields when the main text is empty. A sort order
            // not listed leaves all three null.
            switch (SortOrder)
            {
                case ContactsPrefs.SortByOption.LastName:
                case ContactsPrefs.SortByOption.MostRecent:
                case ContactsPrefs.SortByOption.CreateDate:
                    {
                        string firstName = contactFirstName;
                        string lastName = contactLastName;
                        output1 = lastName;
                        output2 = firstName;
                        // Example: last name "Smith" and first name "Ann" give "Smith" and "Ann";
                        // an empty last name gives "Ann" alone; if both are empty, the company is
                        // used alone.
                        if (output1 == null || output1.Length == 0)
                        {
                            output1 = firstName;
                            output2 = null;
                            separatorComma = true;
                        }
                        if (output1 == null || output1.Length == 0)
                        {
                            output1 = contactCompany;
                            output2 = null;
                            separatorComma = false;
                        }
                        // The comma flag ends true here whatever fallback ran; it only matters
                        // when both parts are non-empty, which gives "Smith, Ann".
                        separatorComma = true;
                    }
                    break;
                case ContactsPrefs.SortByOption.FirstName:
                    {
                        string firstName = contactFirstName;
                        string lastName = contactLastName;
                        // This case never sets the comma flag, so both names are joined by a
                        // space, as in "Ann Smith".
                        output1 = firstName;
                        output2 = lastName;
                        if (output1 == null || output1.Length == 0)
                        {
                            output1 = lastName;
                            output2 = null;
                            separatorComma = false;
                        }
                        if (output1 == null || output1.Length == 0)
                        {
                            output1 = contactCompany;
                            output2 = null;
                            separatorComma = false;
                        }
                    }
                    break;
                case ContactsPrefs.SortByOption.Company: // Use the Company as sort order.
                    {
                        output1 = contactCompany;
                        output2 = null;
                        if (!string.IsNullOrEmpty(output1))
                        {
                            // The city becomes the sub text only when a company is the main text.
                            subOutput1 = contactCity;
                        }
                        if (output1 == null || output1.Length == 0)
                        {
                            string firstName = contactFirstName;
                            string lastName = contactLastName;
                            output1 = lastName;
                            output2 = firstName;
                            separatorComma = true;
                        }
                        if (output1 == null || output1.Length == 0)
                        {
                            output1 = contactFirstName;
                            output2 = null;
                            separatorComma = false;
                        }
                        // As in the LastName case, the comma is forced on, so a contact with no
                        // company shows "Smith, Ann".
                        separatorComma = true;
                    }
                    break;
                case ContactsPrefs.SortByOption.FileAs: // Use the File as sort order.
                    {
                        // FileAs is shown alone; without it the chain falls to last plus first
                        // with a comma, then first alone, then company.
                        output1 = contactFileAs;
                        output2 = null;
                        if (output1 == null || output1.Length == 0)
                        {
                            string firstName = contactFirstName;
                            string lastName = contactLastName;
                            output1 = lastName;
                            output2 = firstName;
                            separatorComma = true;
                        }
                        if (output1 == null || output1.Length == 0)
                        {
                            output1 = contactFirstName;
                            output2 = null;
                            separatorComma = false;
                        }
                        if (output1 == null || output1.Length == 0)
                        {
                            output1 = contactCompany;
                            output2 = null;
                            separatorComma = false;
                        }
                    }
                    break;
                case ContactsPrefs.SortByOption.Nickname: // Use the Nickname as sort order.
                    {
                        // Example: nickname "Bud" gives "Bud, Smith"; with no nickname this gives
                        // "Smith Ann" with a space; with no last name either, first name alone.
                        output1 = contactNickName;
                        output2 = contactLastName;
                        separatorComma = true;
                        if (output1 == null || output1.Length == 0)
                        {
                            output1 = contactLastName;
                            output2 = contactFirstName;
                            separatorComma = false;
                        }
                        if (output1 == null || output1.Length == 0)
                        {
                            output1 = contactFirstName;
                            output2 = null;
                            separatorComma = false;
                        }
                    }
                    break;
                case ContactsPrefs.SortByOption.Custom1: // Use custom field #1 as sort order.
                    {
                        // A non-empty Custom1 is shown alone with no second part; otherwise first
                        // and last names are joined by a space, as in the FirstName case.
                        output1 = contactCustom1;
                        if (string.IsNullOrEmpty(output1))
                        {
                            string firstName = contactFirstName;
                            string lastName = contactLastName;
                            output1 = firstName;
                            output2 = lastName;
                            if (output1 == null || output1.Length == 0)
                            {
                                output1 = lastName;
                                output2 = null;
                                separatorComma = false;
                            }
                            if (output1 == null || output1.Length == 0)
                            {
                                output1 = contactCompany;
                                output2 = null;
                                separatorComma = false;
                            }
                        }
                    }
                    break;
                case ContactsPrefs.SortByOption.City:
                    // Example: work city "Boston" and home city "Cambridge" give "Boston,
                    // Cambridge"; an empty or whitespace work city leaves the home city alone.
                    output1 = contactAddressWorkCity;
                    if (string.IsNullOrWhiteSpace(output1))
                        output1 = contactAddressHomeCity;
                    else if (!string.IsNullOrWhiteSpace(contactAddressHomeCity))
                    {
                        output2 = contactAddressHomeCity;
                        separatorComma = true;
                    }

                    if (string.IsNullOrEmpty(output1))
                    {
                        // With both address cities empty, the general city becomes the main text,
                        // and the company is the second part only if none was set.
                        output1 = contactCity;
                        if (string.IsNullOrEmpty(output2))
                            output2 = contactCompany;
                    }

                    // In this case the sub text is always the general city, replacing anything set
                    // above.
                    subOutput1 = contactCity;
                    break;
            }

            // preFullName keeps the main text before a separator is added, for the duplicate check
            // below.
            preFullName = output1;
            // The separator goes on the end of output1 only when both parts are non-empty, so
            // "Smith" becomes "Smith, " and the binding for output 0 carries its own trailing
            // separator.
            if (output1 != null && output1.Length > 0 && output2 != null && output2.Length > 0)
            {
                if (separatorComma)
                    output1 += ", ";
                else
                    output1 += " ";
            }

            // When no sub text was chosen, the company is the default sub line.
            if (string.IsNullOrEmpty(subOutput1))
                subOutput1 = contactCompany;

            if (!string.IsNullOrEmpty(subOutput1))
            {
                string fullName = "";
                if (!string.IsNullOrEmpty(output1))
                    fullName = output1;
                if (!string.IsNullOrEmpty(output2))
                    fullName += output2;
                // The sub line is dropped when it matches, ignoring case, either the joined name
                // or the bare main text. Example: company "Acme" with no city gives the sub text
                // "Acme", which equals preFullName, so it becomes null.
                if (string.Equals(subOutput1, fullName, StringComparison.InvariantCultureIgnoreCase) || string.Equals(subOutput1, preFullName, StringComparison.InvariantCultureIgnoreCase))
                    subOutput1 = null;
            }

            // Parameter 0 returns the main text with any separator, 1 returns the second part, and
            // any other int returns the sub line.
            switch (selection)
            {
                case 1:
                    return output2;
                case 0: 
                    return output1;
                default: 
                    return subOutput1;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter only works one way; a two-way binding that writes back will throw
            // here.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// This class will be used for cases where we need to show something different in the list if it is an account or a group.
    /// </summary>
    public class ContactDataTemplateSelector: DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate ContactGroupTemplate { get; set; }
        public DataTemplate AccountTemplate { get; set; }
        public DataTemplate ProjectTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Only DataRowView items are checked; any other item gets DefaultTemplate.
            if (item is DataRowView)
            {
                DataRow row = ((DataRowView)item).Row;
                // Group is tested first, then account, then project, so a row that matches more
                // than one gets the earliest template, and a row matching none falls through to
                // DefaultTemplate.
                if (Contacts.IsGroup(row))
                    return ContactGroupTemplate;
                else if (Contacts.IsAccount(row))
                    return AccountTemplate;
                else if (Contacts.IsProject(row))
                    return ProjectTemplate;
            }

            return DefaultTemplate;
        }

    }
}
