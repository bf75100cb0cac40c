/*
 * Lists the contact kinds: None, Contact, Group, Project, Account, ContactOnly.
 */
namespace QuaviRex.Pages.ContactPages
{
    public enum ContactType
    {
        None,
        Contact,
        Group,
        Project,
        Account,
        ContactOnly
    }
}
