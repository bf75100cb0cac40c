/*
 * Declares getters for the multi-contact names field and the multi-contact ids field.
 */
namespace QuaviRex.Database
{
    public interface IContactLinkFields
    {
        string GetMultiContactNamesField();
        string GetMultiContactIdsField();
    }
}
