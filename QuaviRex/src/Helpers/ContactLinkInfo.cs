namespace QuaviRex.Helpers
{
  /// <summary>
  /// Convenience class to hold information about a contact link
  /// </summary>
  public class ContactLinkInfo
  {
    /// <summary>
    /// Pairs a contact's numeric id with one e-mail address; neither value is checked.
    /// </summary>
    public ContactLinkInfo(long lID, string sEmail)
    {
      ID = lID;
      Email = sEmail;
  }

    public long ID;
    public string Email;
  }
}
