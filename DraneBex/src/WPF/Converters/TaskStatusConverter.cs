/*
 * Passes a task status string through StatusOption.GetStatus. By default the result becomes
 * display text from App.GetString; with PARAMETER_CONVERT_TO_LONG it becomes the status as a long.
 * Non-string values pass through unchanged. ConvertBack turns a string into the long status, keeps
 * a long as it is, and returns an empty string for anything else.
 */
using System;
using System.Text;
using System.Windows.Data;

using DraneBex.Helpers;


using AlraViaPC;

namespace DraneBex.WPF.Converters
{
    public class TaskStatusConverter : IValueConverter
    {
        public const int PARAMETER_CONVERT_TO_STRING = 0;
        public const int PARAMETER_CONVERT_TO_LONG = 1;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object o = "";
            bool bCheck = false;

            // The parameter must be null or a boxed int; other objects make the cast throw.
            if (parameter != null && ((int)parameter == PARAMETER_CONVERT_TO_LONG))
            {
                bCheck = true;
            }


            if (value is string)
            {
                if (!bCheck)
                {
                    string status = "";
                    switch ((Tasks.Status)StatusOption.GetStatus((string)value))
                    {
                        case Tasks.Status.NotStarted:
                            status = App.GetString("TaskStatusNotStarted");
                            break;
                        case Tasks.Status.InProgress:
                            status = App.GetString("TaskStatusInProgress");
                            break;
                        case Tasks.Status.Completed:
                            status = App.GetString("TaskStatusCompleted");
                            break;
                        case Tasks.Status.Waiting:
                            status = App.GetString("TaskStatusWaiting");
                            break;
                        case Tasks.Status.Deferred:
                            status = App.GetString("TaskStatusDeferred");
                            break;
                        default:
                            // A status that matches no known case shows its own stored text.
                            status = (string)value;
                            break;
                    }
                    // An empty result, such as a blank stored string that falls to the default
                    // case, shows the not-started text.
                    if (string.IsNullOrEmpty(status))
                    {
                        o = App.GetString("TaskStatusNotStarted");
                    }
                    else
                    {
                        o = status;
                    }
                }
                else
                {
                    // For numeric bindings, the same GetStatus result is returned boxed as a long
                    // instead of as text.
                    o = (long)StatusOption.GetStatus((string)value);
                }
            }
            else
            {
                o = value;
            }

            return o;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object o = "";

            if (value is string)
            {
                // A string goes through the same GetStatus as in Convert and comes back as a long.
                o = (long)StatusOption.GetStatus((string)value);
            }
            else if (value is long)
            {
                o = (long)value;
            }

            return o;
        }
    }
}
