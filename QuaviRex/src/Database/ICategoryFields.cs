/*
 * Declares getters for a category field and a multi-category field, each returned as a string.
 */
namespace QuaviRex.Database
{
    public interface ICategoryFields
    {
        string GetCategoryField();
        string GetMultiCategoryField();
    }
}
