/*
 * Turns a phone label into localized text through App.GetString, choosing a short or a full form.
 * The label may arrive as the enum itself, a long or an int. The form is chosen by the binding
 * parameter. LabelToString is public and static, so it can be called without a converter instance.
 */
using System;
using System.Text;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    class PhoneLabelConverter : IValueConverter
    {
        #region Properties and variables

        /// <summary>
        /// A parameter equal to this value, boxed as long or int, selects the short form. A bool
        /// parameter selects it when true.
        /// </summary>
        public const long PARAMETER_SHORTFORM = 1;

        #endregion

        #region Methods

        public object Convert(
            object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            Database.Contacts.PhoneLabel label = Database.Contacts.PhoneLabel.None;
            bool bShortForm = false;
            // Any other value type, including null, leaves the label as None, which renders as the
            // "None" string.
            if (value is Database.Contacts.PhoneLabel)
            {
                label = (Database.Contacts.PhoneLabel)value;
            }
            else if (value is long)
            {
                // Longs and ints are cast straight to the enum, so a number with no matching
                // member reaches LabelToString unchanged and falls to its default case.
                label = (Database.Contacts.PhoneLabel)((long)value);
            }
            else if (value is int)
            {
                label = (Database.Contacts.PhoneLabel)((int)value);
            }

            if(parameter != null)
            {
                if(parameter is long)
                {
                    // Any other long, for example 0, selects the full form.
                    bShortForm = ((long)parameter) == PARAMETER_SHORTFORM;
                }
                else if (parameter is int)
                {
                    // The int is widened to long for the comparison with PARAMETER_SHORTFORM.
                    bShortForm = ((int)parameter) == PARAMETER_SHORTFORM;
                }
                else if (parameter is bool)
                {
                    // A parameter of any other type, such as the string "1" that markup often
                    // supplies, leaves the full form selected.
                    bShortForm = (bool)parameter;
                }
            }

            return LabelToString(label, bShortForm);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public static string LabelToString(Database.Contacts.PhoneLabel label, bool bShortForm)
        {
            string sResult = null;

            // The two switches cover the same labels, and their resource keys differ only by the
            // "Short" suffix. A label added to the enum needs a case in both, or it shows as
            // Other.
            if (bShortForm)
            {
                switch (label)
                {
                    case Database.Contacts.PhoneLabel.Assistant:
                        sResult = App.GetString("PhoneAssistantShort");
                        break;
                    case Database.Contacts.PhoneLabel.CompanyMain:
                        sResult = App.GetString("PhoneCompanyShort");
                        break;
                    case Database.Contacts.PhoneLabel.FaxWork:
                        sResult = App.GetString("PhoneWorkFaxShort");
                        break;
                    case Database.Contacts.PhoneLabel.Home:
                        sResult = App.GetString("PhoneHomeShort");
                        break;
                    case Database.Contacts.PhoneLabel.Mobile:
                        sResult = App.GetString("PhoneMobileShort");
                        break;
                    // None maps to the same "None" key in both forms, with no short variant.
                    case Database.Contacts.PhoneLabel.None:
                        sResult = App.GetString("None");
                        break;
                    case Database.Contacts.PhoneLabel.Work:
                        sResult = App.GetString("PhoneWorkShort");
                        break;
                    case Database.Contacts.PhoneLabel.Other:
                        sResult = App.GetString("PhoneOtherShort");
                        break;
                    case Database.Contacts.PhoneLabel.Car:
                        sResult = App.GetString("PhoneCarShort");
                        break;
                    case Database.Contacts.PhoneLabel.Radio:
                        sResult = App.GetString("PhoneRadioShort");
                        break;
                    case Database.Contacts.PhoneLabel.Pager:
                        sResult = App.GetString("PhonePagerShort");
                        break;
                    case Database.Contacts.PhoneLabel.FaxHome:
                        sResult = App.GetString("PhoneHomeFaxShort");
                        break;
                    case Database.Contacts.PhoneLabel.Main:
                        sResult = App.GetString("PhoneMainShort");
                        break;
                    // Unlisted labels show the short Other text.
                    default:
                        sResult = App.GetString("PhoneOtherShort");
                        break;
                }
            }
            else
            {
                // Full-form keys mirror the short ones without the "Short" suffix.
                switch (label)
                {
                    case Database.Contacts.PhoneLabel.Assistant:
                        sResult = App.GetString("PhoneAssistant");
                        break;
                    case Database.Contacts.PhoneLabel.CompanyMain:
                        sResult = App.GetString("PhoneCompany");
                        break;
                    case Database.Contacts.PhoneLabel.FaxWork:
                        sResult = App.GetString("PhoneWorkFax");
                        break;
                    case Database.Contacts.PhoneLabel.Home:
                        sResult = App.GetString("PhoneHome");
                        break;
                    case Database.Contacts.PhoneLabel.Mobile:
                        sResult = App.GetString("PhoneMobile");
                        break;
                    // As in the short form, None uses the plain "None" key.
                    case Database.Contacts.PhoneLabel.None:
                        sResult = App.GetString("None");
                        break;
                    case Database.Contacts.PhoneLabel.Work:
                        sResult = App.GetString("PhoneWork");
                        break;
                    case Database.Contacts.PhoneLabel.Other:
                        sResult = App.GetString("PhoneOther");
                        break;
                    case Database.Contacts.PhoneLabel.Car:
                        sResult = App.GetString("PhoneCar");
                        break;
                    case Database.Contacts.PhoneLabel.Radio:
                        sResult = App.GetString("PhoneRadio");
                        break;
                    case Database.Contacts.PhoneLabel.Pager:
                        sResult = App.GetString("PhonePager");
                        break;
                    case Database.Contacts.PhoneLabel.FaxHome:
                        sResult = App.GetString("PhoneHomeFax");
                        break;
                    case Database.Contacts.PhoneLabel.Main:
                        sResult = App.GetString("PhoneMain");
                        break;
                    // Unlisted labels show the full Other text, just as the short switch falls
                    // back to its short Other text.
                    default:
                        sResult = App.GetString("PhoneOther");
                        break;
                }
            }
            // The result is whatever App.GetString returns for the chosen key.
            return sResult;
        }
        
        #endregion
    }
}
