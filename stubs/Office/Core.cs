// Stand-in for the task-pane enums of the Office core library (office.dll, Microsoft.Office.Core),
// which is not served here: only the dock positions the add-in sets.
namespace Microsoft.Office.Core
{
    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionRight = 2,
        msoCTPDockPositionFloating = 4
    }

    public enum MsoCTPDockPositionRestrict
    {
        msoCTPDockPositionRestrictNoChange = 1
    }
}
