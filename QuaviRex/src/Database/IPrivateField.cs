/*
 * Declares a single getter that returns the private field as a string.
 */
namespace QuaviRex.Database
{
    public interface IPrivateField
    {
        string GetPrivateField();
    }
}
