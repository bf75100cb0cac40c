namespace DraneBex.WPF
{
    /// <summary>
    /// This is the type of followup item that will be added to the desktop, based on the type of action.
    /// </summary>
    public enum FollowupItemType { LastAction, NextAction };
}
