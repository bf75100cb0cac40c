namespace QuaviRex.Database
{
    /// <summary>
    /// Lets a caller transform each field value while a template loads. The value returned replaces
    /// the loaded one.
    /// </summary>
    public interface ILoadTemplateListener
    {
        // Called once for every database field
        object LoadField(string sFieldName, int iColumnIndex, object oValue);
    }
}
