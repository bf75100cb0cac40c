/*
 * Names the two follow-up slots: the last action and the next action.
 */
namespace QuaviRex.Controls
{
    public enum FollowupItemType
    {
        LastAction,
        NextAction
    }
}
