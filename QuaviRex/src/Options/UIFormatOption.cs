/*
 * Defines the option lists for UI format mode, group-by choice and task status, and converts
 * between task status values and their text. StatusOption holds a status both as a number and as
 * that number's decimal string. GetString and GetStatus work in opposite directions: GetString
 * renders a status in fixed English or in the localized language. GetStatus accepts a number, an
 * English name or a localized name and returns the matching status. Group-by and status options
 * compare equal by ID or status number alone.
 */
using System;
using System.Collections.Generic;

namespace QuaviRex.Options
{
    public class UIFormatOption : BaseOption<Prefs.BasePrefs.UIFormatMode>
    {
        public UIFormatOption(string sName, Prefs.BasePrefs.UIFormatMode format)
            : base(sName, format)
        {
        }

        public static List<UIFormatOption> All
        {
            get
            {
                // Only two formats are offered, and each read builds a new list.
                return new List<UIFormatOption>()
                {
                    new UIFormatOption(App.GetString("UIFormat2019"), Prefs.BasePrefs.UIFormatMode.Format2019),
                    new UIFormatOption(App.GetString("UIFormat2020"), Prefs.BasePrefs.UIFormatMode.Format2020)
                };
            }
        }
    }

    /// <summary>
    /// Unlike SortByOption, this type has no direction; it pairs an ID with a name, and ToString
    /// returns that name wherever the object is turned into text.
    /// </summary>
    public class GroupByOption
    {
        public string Name { get; set; }
        public long ID { get; set; }
        public GroupByOption(long lID, string sName)
        {
            ID = lID;
            Name = sName;
        }
        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// Hash and equality use only ID, so the name plays no part in matching; null or an object
        /// of another type is never equal.
        /// </summary>
        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is GroupByOption))
            {
                return false;
            }
            return this.ID == ((GroupByOption)obj).ID;
        }
    }

    // This is for Status text
    public class StatusOption
    {
        public string Name { get; set; }
        public long Status { get; set; }
        // This is for adding to selection criteria
        public string StatusString { get; set; }
        // For the actual combo box.
        public System.Windows.Media.ImageSource StatusImage { get; set; }
        /// <summary>
        /// StatusString is worked out once here, for example status 3 gives "3", so a later change
        /// to Status does not update it.
        /// </summary>
        public StatusOption(string sName, long lStatus, System.Windows.Media.ImageSource image = null)
        {
            Name = sName;
            Status = lStatus;
            StatusString = lStatus.ToString();
            StatusImage = image;
        }
        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// Hash and equality use only the Status number, so two options with the same number match
        /// even when their name or image differ.
        /// </summary>
        public override int GetHashCode()
        {
            return Status.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is StatusOption))
            {
                return false;
            }
            return this.Status == ((StatusOption)obj).Status;
        }
        public static List<StatusOption> All
        {
            get
            {
                // This list holds five statuses without Delegated; AllAlpha below adds Delegated
                // as a sixth entry.
                return new List<StatusOption>()
                {
                    new StatusOption(App.GetString("TaskStatusNotStarted"), (long)Database.Tasks.Status.NotStarted),
                    new StatusOption(App.GetString("TaskStatusInProgress"), (long)Database.Tasks.Status.InProgress),
                    new StatusOption(App.GetString("TaskStatusCompleted"), (long)Database.Tasks.Status.Completed),
                    new StatusOption(App.GetString("TaskStatusWaiting"), (long)Database.Tasks.Status.Waiting),
                    new StatusOption(App.GetString("TaskStatusDeferred"), (long)Database.Tasks.Status.Deferred)
                };
            }
        }

        public static List<StatusOption> AllAlpha
        {
            get
            {
                return new List<StatusOption>()
                {
                    new StatusOption(App.GetString("TaskStatusNotStarted"), (long)Database.Tasks.Status.NotStarted),
                    new StatusOption(App.GetString("TaskStatusInProgress"), (long)Database.Tasks.Status.InProgress),
                    new StatusOption(App.GetString("TaskStatusCompleted"), (long)Database.Tasks.Status.Completed),
                    new StatusOption(App.GetString("TaskStatusWaiting"), (long)Database.Tasks.Status.Waiting),
                    new StatusOption(App.GetString("TaskStatusDeferred"), (long)Database.Tasks.Status.Deferred),
                    new StatusOption(App.GetString("TaskStatusDelegated"), (long)Database.Tasks.Status.Delegated)
                };
            }
        }

        /// <summary>
        /// bForceEnglish selects fixed English text; otherwise each status is looked up through
        /// App.GetString.
        /// </summary>
        public static string GetString(Database.Tasks.Status status, bool bForceEnglish)
        {
            string result = null;

            if (bForceEnglish)
            {
                // These English strings are the same ones GetStatus checks first, so text written
                // this way reads back to the same status in any language.
                switch (status)
                {
                    case Database.Tasks.Status.NotStarted:
                        result = "Not Started";
                        break;
                    case Database.Tasks.Status.InProgress:
                        result = "In Progress";
                        break;
                    case Database.Tasks.Status.Completed:
                        result = "Completed";
                        break;
                    case Database.Tasks.Status.Waiting:
                        result = "Waiting";
                        break;
                    case Database.Tasks.Status.Deferred:
                        result = "Deferred";
                        break;
                    case Database.Tasks.Status.Delegated:
                        result = "Delegated";
                        break;
                }
            }
            else
            {
                // A status with no case here, such as Unknown, leaves the result null in either
                // branch.
                switch (status)
                {
                    case Database.Tasks.Status.NotStarted:
                        result = App.GetString("TaskStatusNotStarted");
                        break;
                    case Database.Tasks.Status.InProgress:
                        result = App.GetString("TaskStatusInProgress");
                        break;
                    case Database.Tasks.Status.Completed:
                        result = App.GetString("TaskStatusCompleted");
                        break;
                    case Database.Tasks.Status.Waiting:
                        result = App.GetString("TaskStatusWaiting");
                        break;
                    case Database.Tasks.Status.Deferred:
                        result = App.GetString("TaskStatusDeferred");
                        break;
                    case Database.Tasks.Status.Delegated:
                        result = App.GetString("TaskStatusDelegated");
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// This supports tasks which may not have the Status field
        /// </summary>
        /// <param name="sStatus"></param>
        /// <returns></returns>
        public static Database.Tasks.Status GetStatus(string sStatus)
        {
            // The result stays Unknown only for non-empty text that is neither a number nor any
            // known English or localized name.
            var result = Database.Tasks.Status.Unknown;
            long lValue = 0;
            // Numeric text is tried first and cast straight to the enum with no range check, so
            // any number, including one with no named status, is returned as it is. Non-numeric
            // text is then compared ignoring case, so "completed" also matches.
            if (long.TryParse(sStatus, out lValue))
            {
                result = (Database.Tasks.Status)(int)lValue;
            }
            else if (!string.IsNullOrEmpty(sStatus))
            {
                // If not null then status can only be one of the 6 values.
                // But the default is unknown
                if (sStatus.Equals("Not Started", StringComparison.CurrentCultureIgnoreCase))
                {
                    result = Database.Tasks.Status.NotStarted;
                }
                else if (sStatus.Equals("In Progress", StringComparison.CurrentCultureIgnoreCase))
                {
                    result = Database.Tasks.Status.InProgress;
                }
                else if (sStatus.Equals("Completed", StringComparison.CurrentCultureIgnoreCase))
                {
                    result = Database.Tasks.Status.Completed;
                }
                else if (sStatus.Equals("Waiting", StringComparison.CurrentCultureIgnoreCase))
                {
                    result = Database.Tasks.Status.Waiting;
                }
                else if (sStatus.Equals("Deferred", StringComparison.CurrentCultureIgnoreCase))
                {
                    result = Database.Tasks.Status.Deferred;
                }
                else if (sStatus.Equals("Delegated", StringComparison.CurrentCultureIgnoreCase))
                {
                    result = Database.Tasks.Status.Delegated;
                }
                else if (sStatus.Equals(App.GetString("TaskStatusNotStarted"), StringComparison.CurrentCultureIgnoreCase))
                {
                    // Localized names are tried only after every English name has failed, so if a
                    // localized label matched a different status's English name, the English match
                    // would win.
                    result = Database.Tasks.Status.NotStarted;
                }
                else if (sStatus.Equals(App.GetString("TaskStatusInProgress"), StringComparison.CurrentCultureIgnoreCase))
                {
                    result = Database.Tasks.Status.InProgress;
                }
                else if (sStatus.Equals(App.GetString("TaskStatusCompleted"), StringComparison.CurrentCultureIgnoreCase))
                {
                    result = Database.Tasks.Status.Completed;
                }
                else if (sStatus.Equals(App.GetString("TaskStatusWaiting"), StringComparison.CurrentCultureIgnoreCase))
                {
                    result = Database.Tasks.Status.Waiting;
                }
                else if (sStatus.Equals(App.GetString("TaskStatusDeferred"), StringComparison.CurrentCultureIgnoreCase))
                {
                    result = Database.Tasks.Status.Deferred;
                }
                else if (sStatus.Equals(App.GetString("TaskStatusDelegated"), StringComparison.CurrentCultureIgnoreCase))
                {
                    result = Database.Tasks.Status.Delegated;
                }
            }
            else
            {
                // We can test for null or empty in all versions of database
                // Empty is considered not started which is true
                // If status is missing then task is not started.
                result = Database.Tasks.Status.NotStarted;
            }
            return result;
        }
    }


}
