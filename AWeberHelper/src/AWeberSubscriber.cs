/*
 * Subscriber record read by GetSubscribers and sent by AddSubscriber and UpdateSubscriber; an ID
 * of 0 means not yet known, which FillIDs looks up by email.
 */
using System;

namespace AWeberHelper
{
	public class AWeberSubscriber
	{
		public long ID;

		public long AccountID;

		public long ListID;
		
		public string Name;

		public string Email;

		public bool Subscribed;

		public DateTime SubscribedAt = DateTime.MinValue;

		public string City;

		public string State;

		public string Zip;

		public string Country;

		public override string ToString()
		{
			return (Name != null ? Name : "") + " [" + ID.ToString() + "]";
		}
	}
}
