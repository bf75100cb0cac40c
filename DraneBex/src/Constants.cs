using DraneBex.Helpers;

namespace DraneBex
{
    /// <summary>
    /// Fixed values of the add-in.
    /// </summary>
    public static class Constants
    {
        public static class TopBar
        {
            /// <summary>
            /// IDs of the follow-up bar's buttons; TopBarHelper.Add knows only these three.
            /// </summary>
            public enum TopBarIDs
            {
                AddFollowup = TopBarHelper.TOPBAR_ID_ADD_FOLLOWUP_EVENT,
                AddTask = TopBarHelper.TOPBAR_ID_ADD_FOLLOWUP_TASK,
                AddCall = TopBarHelper.TOPBAR_ID_ADD_FOLLOWUP_CALL
            }
        }
    }
}
