using DraneBex.WPF;
using System.Collections.Generic;

using MSOutlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Core;

namespace DraneBex.Helpers
{
    /// <summary>
    /// Keeps two ordered lists: Options holds the bar items, MenuOptions holds drop-down items. Both
    /// stay sorted by ascending Placement, and an ID appears at most once across them.
    /// </summary>
    public class TopBarHelper
    {
        const string TAG = "TopBarHelper";

        public const int TOPBAR_ID_ADD_FOLLOWUP_EVENT = 31;
        public const int TOPBAR_ID_ADD_FOLLOWUP_TASK = 32;
        public const int TOPBAR_ID_ADD_FOLLOWUP_CALL = 33;

        /// <summary>
        /// Combo IDs start far above the button IDs 31 to 33, so the two groups cannot collide in
        /// the shared ID space that IsOption checks.
        /// </summary>
        public const int TOPBAR_COMBO_ID_NO_DUE_DATE = 100000;

        /// <summary>
        /// The show/hide pair and the less/more pair reuse the values 1 and 2, so a toggle ID only
        /// has meaning together with the toggle it belongs to.
        /// </summary>
        public const int TOPBAR_TOGGLE_ID_SHOW = 1;
        public const int TOPBAR_TOGGLE_ID_HIDE = 2;

        public const int TOPBAR_TOGGLE_ID_LESS = 1;
        public const int TOPBAR_TOGGLE_ID_MORE = 2;

        public bool IncludeOptionsOnMenu { get; set; } = true;

        private List<TopBarOption> _Options = new List<TopBarOption>();
        private List<TopBarOption> _MenuOptions = new List<TopBarOption>();

        public TopBarHelper()
        {
        }


        public List<TopBarOption> Options
        {
            get { return _Options; }
        }

        public List<TopBarOption> MenuOptions
        {
            get { return _MenuOptions; }
        }

        public ThemeInfo Theme
        {
            get { return Globals.ThisAddIn.Theme; }
        }


        /// <summary>
        /// Builds one of the three predefined buttons. An unknown ID, or an ID that is already
        /// present, adds nothing.
        /// </summary>
        public void Add(int iTopBarID, int iPlacement = 0)
        {
            TopBarOption option = null;
            // -1 means no predefined placement. The predefined values -900, -800 and -700 keep
            // event, task and call ahead of options placed at 0 or above, in that order.
            int placement = -1;

            // Do not add duplicates!
            if (!IsOption(iTopBarID))
            {

                // Add predefined top bar options
                if (iTopBarID == TOPBAR_ID_ADD_FOLLOWUP_EVENT)
                {
                    option = new TopBarButtonOption(TOPBAR_ID_ADD_FOLLOWUP_EVENT, Theme.ImageAddEvent, App.GetString("AddEvent"));
                    placement = -900;
                }

                else if (iTopBarID == TOPBAR_ID_ADD_FOLLOWUP_TASK)
                {
                    option = new TopBarButtonOption(TOPBAR_ID_ADD_FOLLOWUP_TASK, Theme.ImageAddTask, App.GetString("AddTask"));
                    placement = -800;
                }

                else if (iTopBarID == TOPBAR_ID_ADD_FOLLOWUP_CALL)
                {
                    option = new TopBarButtonOption(TOPBAR_ID_ADD_FOLLOWUP_CALL, Theme.ImageAddCall, App.GetString("AddCall"));
                    placement = -700;
                }
            }

            if (option != null)
            {
                // Use the predefined placement if there is one and no placement was supplied
                if (placement != -1 && iPlacement == 0)
                {
                    option.Placement = placement;
                }

                // Otherwise, use indicated placement
                else
                {
                    option.Placement = iPlacement;
                }

                Add(option);
            }
        }

        /// <summary>
        /// Inserts before the first existing option whose Placement is strictly greater. Equal
        /// placements therefore keep their insertion order; for example, adding A(5) then B(5)
        /// gives A, B.
        /// </summary>
        public void Add(TopBarOption option)
        {
            // Do not add duplicates!
            if (!IsOption(option.ID))
            {
                int iTargetList = 1;

                // This loop sorts topbar options based on placement
                bool added = false;
                int count = 0;
                TopBarOption optionEach = null;

                // Combo options live only in the drop-down list. Every other option goes on the
                // bar and may also be mirrored into the drop-down.
                if (option is TopBarComboOption)
                {
                    iTargetList = 2;
                }

                // The count is taken once. This is safe because the loop breaks right after its
                // single insert.
                count = iTargetList == 2 ? MenuOptions.Count : Options.Count;
                for (int i = 0; i < count; i++)
                {
                    if (iTargetList == 2)
                    {
                        optionEach = MenuOptions[i];
                    }
                    else
                    {
                        optionEach = Options[i];
                    }

                    if (option.Placement < optionEach.Placement)
                    {
                        if (iTargetList == 2)
                        {
                            MenuOptions.Insert(i, option);
                        }
                        else
                        {
                            // Only add if we're including options on the drop-down for quick reference
                            if (IncludeOptionsOnMenu)
                            {
                                // Exclude separators, which don't need to be in a list.
                                if (!(option is TopBarSeparatorOption))
                                {
                                    // The mirror copy goes in at its own sorted position in MenuOptions,
                                    // since MenuOptions can also contain combo options.
                                    int j = MenuOptions.FindIndex(o => o.Placement > option.Placement);
                                    MenuOptions.Insert(j < 0 ? MenuOptions.Count : j, option);
                                }
                            }
                            Options.Insert(i, option);
                        }
                        added = true;
                        break;
                    }
                }

                // If we didn't add this yet, add the button to the end of the list
                if (!added)
                {
                    if (iTargetList == 2)
                    {
                        MenuOptions.Add(option);
                    }
                    else
                    {
                        // Only add if we're including options on the drop-down for quick reference
                        if (IncludeOptionsOnMenu)
                        {
                            // Exclude separators, which don't need to be in a list.
                            if (!(option is TopBarSeparatorOption))
                            {
                                int j = MenuOptions.FindIndex(o => o.Placement > option.Placement);
                                MenuOptions.Insert(j < 0 ? MenuOptions.Count : j, option);
                            }
                        }
                        Options.Add(option);
                    }
                }
            }
        }

        /// <summary>
        /// Checks both lists, so an option that lives only in MenuOptions still blocks a duplicate
        /// with the same ID.
        /// </summary>
        public bool IsOption(int iTopBarID)
        {
            return GetOption(iTopBarID) != null;

        }

        public TopBarOption GetOption(int iTopBarID)
        {
            TopBarOption topbar = null;

            if (topbar == null)
            {
                foreach (TopBarOption option in Options)
                {
                    if (option.ID == iTopBarID)
                    {
                        topbar = option;
                        break;
                    }

                }
            }

            if (topbar == null)
            {
                foreach (TopBarOption option in MenuOptions)
                {
                    if (option.ID == iTopBarID)
                    {
                        topbar = option;
                        break;
                    }
                }
            }

            return topbar;
        }

        public void Clear()
        {
            Options.Clear();
            MenuOptions.Clear();
        }

        /// <summary>
        /// Walks each list backwards so that RemoveAt does not shift items that have not been
        /// visited yet. Every entry with a matching ID is removed, and an absent ID is a no-op.
        /// </summary>
        public void Remove(int iTopBarID)
        {
            int count = (Options != null ? Options.Count : 0) - 1;
            for (int i = count; i >= 0; i--)
            {
                if (Options[i].ID == iTopBarID)
                {
                    Options.RemoveAt(i);
                }
            }
            count = (MenuOptions != null ? MenuOptions.Count : 0) - 1;
            for (int i = count; i >= 0; i--)
            {
                if (MenuOptions[i].ID == iTopBarID)
                {
                    MenuOptions.RemoveAt(i);
                }
            }
        }
    }
}
