/*
 * Account record filled by GetAccounts; prints as name then bracketed ID.
 */
namespace AWeberHelper
{
	public class AWeberAccount
	{
		public long ID;
		public string Name;

		public override string ToString()
		{
			return (Name != null ? Name : "") + " [" + ID.ToString() + "]";
		}
	}
}
