/*
 * List record tied to its account by AccountID; prints as name and bracketed ID.
 */
namespace AWeberHelper
{
	public class AWeberList
	{
		public long ID;

		public long AccountID;

		public string Name;

		public override string ToString()
		{
			return (Name != null ? Name : "") + " [" + ID.ToString() + "]";
		}
	}
}
