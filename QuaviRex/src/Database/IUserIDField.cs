/*
 * Declares string getters for the user ID field, the multi-user ID field and the notify field.
 */
namespace QuaviRex.Database
{
    public interface IUserIDField
    {
        string GetUserIDField();
        string GetMultiUserIDField();
        string GetNotifyField();
    }
}
