namespace QuaviRex.Pages.ContactPages
{
    /// <summary>
    /// The addresses of contact pages that their NAVIGATE_URIs are built from: the start of every
    /// page address, then the page's file below it.
    /// </summary>
    public static class UriList
    {
        public const string DEJA_PAGE_START = "/Pages/";
        public const string DEJA_PAGE_CONTACT_LIST_DETAIL = "ContactPages/ContactListDetailPage.xaml";
        public const string DEJA_PAGE_CONTACT_EDIT_NOTE = "ContactPages/ContactEditNotePage.xaml";
        public const string DEJA_PAGE_CONTACT_NOTE_EDIT = "ContactPages/ContactNoteEditPage.xaml";
    }
}
