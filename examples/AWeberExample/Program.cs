// Example: starts the stand-in of the mailing-list web API (stubs/AWeberServer) on 127.0.0.1 and runs
// AWeberHelper's jobs in order against it, printing what comes back.
using System;
using System.Collections.Generic;
using System.Net;

using AWeberHelper;
using Stubs;

namespace AWeberExample
{
	internal static class Program
	{
		private static int Main()
		{
			using (AWeberServer server = new AWeberServer("example-client-id"))
			{
				// What the user's account on the service already holds.
				long accountID = server.AddAccount("Example Company");
				long listID = server.AddList(accountID, "Newsletter");
				server.AddList(accountID, "Customers");
				server.AddSubscriber(accountID, listID, "early@example.com", "Early Bird", DateTime.UtcNow.AddDays(-30));

				// Point the library at the stand-in. With no browser here, the sign-in page is fetched
				// and the code it shows is kept, as the user would copy it.
				AWeber.ClientID = server.ClientID;
				AWeber.AuthorizationURL = server.AuthorizationURL;
				AWeber.OAuthTokenURL = server.OAuthTokenURL;
				AWeber.API_URL = server.ApiURL;
				string code = null;
				AWeber.OpenBrowser = url => code = new WebClient().DownloadString(url);

				AWeber aweber = new AWeber();
				aweber.LaunchAuthorizeOAuth();
				Console.WriteLine("Sign-in page shows code: " + code);

				string accessToken, refreshToken;
				DateTime expiresAtUTC;
				bool ok = aweber.GetAccessTokenFromCode(code, out accessToken, out refreshToken, out expiresAtUTC);
				Console.WriteLine("GetAccessTokenFromCode: " + ok + ", token expires " + expiresAtUTC.ToString("u"));

				aweber.RefreshAccessToken();
				Console.WriteLine("RefreshAccessToken: new token expires " + aweber.ExpiresAtUTC.ToString("u"));

				List<AWeberAccount> accounts = aweber.GetAccounts();
				Console.WriteLine("GetAccounts: " + string.Join(", ", accounts));

				List<AWeberList> lists = aweber.GetLists(accounts[0].ID);
				Console.WriteLine("GetLists: " + string.Join(", ", lists));

				AWeberSubscriber ann = new AWeberSubscriber { AccountID = accountID, ListID = lists[0].ID, Email = "ann@example.com", Name = "Ann Smith", Subscribed = true, City = "Springfield", State = "IL" };
				AWeberSubscriber bob = new AWeberSubscriber { AccountID = accountID, ListID = lists[0].ID, Email = "bob@example.com", Name = "Bob Jones", Subscribed = true };
				Console.WriteLine("AddSubscriber: " + ann.Email + " " + aweber.AddSubscriber(ann) + ", " + bob.Email + " " + aweber.AddSubscriber(bob));

				AWeberSubscriber again = new AWeberSubscriber { AccountID = accountID, ListID = lists[0].ID, Email = "ann@example.com", Name = "Ann Smith", Subscribed = true };
				Console.WriteLine("AddSubscriber again (already subscribed, id filled in): " + aweber.AddSubscriber(again) + ", " + again);

				aweber.FillIDs(new List<AWeberSubscriber> { ann, bob });
				Console.WriteLine("FillIDs: " + ann + ", " + bob);

				ann.Name = "Ann Smith-Miller";
				Console.WriteLine("UpdateSubscriber by id: " + aweber.UpdateSubscriber(ann));

				AWeberSubscriber bobByEmail = new AWeberSubscriber { AccountID = accountID, ListID = lists[0].ID, Email = "bob@example.com", Name = "Bob Jones", Subscribed = false };
				Console.WriteLine("UpdateSubscriber by email (unsubscribe): " + aweber.UpdateSubscriber(bobByEmail));

				bobByEmail.Zip = "62704";
				Console.WriteLine("UpdateSubscriber again (status refused, sent again without it): " + aweber.UpdateSubscriber(bobByEmail));

				Console.WriteLine("GetSubscribers (newest first):");
				foreach (AWeberSubscriber s in aweber.GetSubscribers(accountID, lists[0].ID, DateTime.MinValue))
				{
					Console.WriteLine("  " + s + " " + s.Email + ", " + (s.Subscribed ? "subscribed" : "unsubscribed") + ", since " + s.SubscribedAt.ToString("u")
						+ (s.City != null ? ", " + s.City + " " + s.State : "") + (s.Zip != null ? ", " + s.Zip : ""));
				}

				return ok && accounts.Count > 0 ? 0 : 1;
			}
		}
	}
}
