/*
 * Declares EditRecord, taking an ID, an optional second ID and optional extra page parameters.
 */
namespace QuaviRex.Pages
{
    public interface IRecordDisplayListWithViewEdit
    {
        void EditRecord(long lID, long lID2 = 0, PageParameters parametersExtra = null);
    }
}
