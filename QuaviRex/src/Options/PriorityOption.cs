/*
 * Defines task priority choices in several styles: three named levels with display symbols, the
 * numbers 1 to 5, letter-number codes A1 to C5, and a list read from the priority strings table
 * with a manage entry at the end. GetString turns a stored number into text for the numeric or
 * basic style. AlphaLetter and AlphaNumber split the option's name through
 * Database.Tasks.SplitFranklinCoveyPriority.
 */
using System.Collections.Generic;
using QuaviRex.Prefs;

namespace QuaviRex.Options
{
    public class PriorityOption : BaseOption<long>
    {
        public string PrioritySymbol { get; set; }
        // For Filters
        public string PriorityStringValue { get; set; }

        /// <summary>
        /// This constructor reuses the name as the symbol, so options built by AllAlphaBase and
        /// AllAlphaDB show their name as PrioritySymbol.
        /// </summary>
        public PriorityOption(string sName, long lValue)
            : this(sName, lValue, sName)
        {
        }

        public PriorityOption(string sName, long lValue, string sPrioritySymbol)
            : base(sName, lValue)
        {
            PrioritySymbol = sPrioritySymbol;
        }

        public char AlphaLetter
        {
            get
            {
                char cLetter;
                int iNumber;
                // The name is split again on every read of either property; the letter and number
                // come from SplitFranklinCoveyPriority.
                Database.Tasks.SplitFranklinCoveyPriority(Name, out cLetter, out iNumber);
                return cLetter;
            }
        }

        public int AlphaNumber
        {
            get
            {
                char cLetter;
                int iNumber;
                Database.Tasks.SplitFranklinCoveyPriority(Name, out cLetter, out iNumber);
                return iNumber;
            }
        }

        public static List<PriorityOption> All3
        {
            get 
            {
                // Values 1 to 3 run from high to low; medium gets an empty symbol, while All5
                // passes null symbols.
                return new List<PriorityOption>()
                {
                    new PriorityOption(App.GetString("PriorityHigh"), 1, "!"),
                    new PriorityOption(App.GetString("PriorityMedium"), 2, ""),
                    new PriorityOption(App.GetString("PriorityLow"), 3, "↓")
                };
            }
        }

        public static List<PriorityOption> All5
        {
            get
            {
                return new List<PriorityOption>()
                {
                    new PriorityOption("1", 1, null),
                    new PriorityOption("2", 2, null),
                    new PriorityOption("3", 3, null),
                    new PriorityOption("4", 4, null),
                    new PriorityOption("5", 5, null),
                };
            }
        }

        public static List<PriorityOption> AllAlphaBase
        {
            get
            {
                var results = new List<PriorityOption>();
                string sLetters = "ABC";
                int iNumberStart = 1;
                int iNumberEnd = 5;
                long lValue = 1;
                // Values are given out in letter order, then number order: A1 to A5 get 1 to 5, B1
                // to B5 get 6 to 10, and C1 to C5 get 11 to 15. The blank-name entry after the
                // loops then gets 16.
                foreach (var cLetter in sLetters)
                {
                    for (int iNumber = iNumberStart; iNumber <= iNumberEnd; iNumber++)
                    {
                        results.Add(new PriorityOption(cLetter.ToString() + iNumber.ToString(), lValue++));
                    }
                }
                // Add the Number less Value First priority
                results.Add(new PriorityOption("", lValue++));
                // Note that sort by priority will now be the same as ID order.

                return results;
            }
        }

        // From Database with manage
        public static List<PriorityOption> AllAlphaDB
        {
            get
            {
                var results = new List<PriorityOption>();
                // Rows come sorted by the name column. Column 0 is unboxed as a long, so a value
                // of any other type throws. Column 1 is read with "as", so a non-string value
                // gives a null name.
                using (var table = App.DB.PriorityStrings.GetRecords(null, null, "name"))
                {
                    foreach (System.Data.DataRow row in table.Rows)
                    {
                        results.Add(new PriorityOption(row[1] as string, (long)row[0]));
                    }
                }

                // The manage entry is always appended after all database rows, with the value
                // -1000.
                results.Add(new PriorityOption("< " + App.GetString("Manage") + " >", -1000));

                return results;
            }
        }

        public static string GetString(long lPriority, TasksPrefs.PriorityStyleOption style)
        {
            string result = null;
            // Any style other than Numeric or Basic leaves the result null.
            switch (style)
            {
                case TasksPrefs.PriorityStyleOption.Numeric:
                    result = lPriority.ToString();
                    break;
                case TasksPrefs.PriorityStyleOption.Basic:
                    // Subtracting one maps 1 to high, 2 to medium and 3 to low; any other number,
                    // such as 0 or 7, falls back to medium.
                    switch (lPriority - 1)
                    {
                        case 0:
                            result = App.GetString("PriorityHigh");
                            break;
                        case 1:
                            result = App.GetString("PriorityMedium");
                            break;
                        case 2:
                            result = App.GetString("PriorityLow");
                            break;
                        default:
                            result = App.GetString("PriorityMedium");
                            break;
                    }
                    break;
                    // No need to return custom priorities.
            }
            return result;
        }
    }


}
