using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;

using AWeberHelper;
using Stubs;
using Xunit;

namespace Tests.AWeber
{
	// AWeberHelper's jobs through the library against the local stand-in of the web API (stubs/AWeberServer).
	// One class: the library's server settings are static, so these tests run one after another.
	public class AWeberTests : IDisposable
	{
		private readonly AWeberServer _Server = new AWeberServer("test-client-id");
		private readonly long _AccountID;
		private readonly long _ListID;

		public AWeberTests()
		{
			_AccountID = _Server.AddAccount("Acme");
			_ListID = _Server.AddList(_AccountID, "Newsletter");

			AWeberHelper.AWeber.ClientID = _Server.ClientID;
			AWeberHelper.AWeber.AuthorizationURL = _Server.AuthorizationURL;
			AWeberHelper.AWeber.OAuthTokenURL = _Server.OAuthTokenURL;
			AWeberHelper.AWeber.API_URL = _Server.ApiURL;
		}

		public void Dispose()
		{
			_Server.Dispose();
		}

		// The sign-in as the settings page does it; the page the browser would show is fetched and its code kept.
		private AWeberHelper.AWeber SignIn()
		{
			string code = null;
			AWeberHelper.AWeber.OpenBrowser = url => code = new WebClient().DownloadString(url);

			AWeberHelper.AWeber aweber = new AWeberHelper.AWeber();
			aweber.LaunchAuthorizeOAuth();

			string accessToken, refreshToken;
			DateTime expiresAtUTC;
			Assert.True(aweber.GetAccessTokenFromCode(code, out accessToken, out refreshToken, out expiresAtUTC));
			return aweber;
		}

		private AWeberSubscriber NewSubscriber(string email, string name, bool subscribed = true)
		{
			return new AWeberSubscriber { AccountID = _AccountID, ListID = _ListID, Email = email, Name = name, Subscribed = subscribed };
		}

		[Fact]
		public void SignIn_RedeemsCodeWithPkceVerifier_TokensExpireAfterExpiresInSeconds()
		{
			string code = null;
			AWeberHelper.AWeber.OpenBrowser = url => code = new WebClient().DownloadString(url);
			AWeberHelper.AWeber aweber = new AWeberHelper.AWeber();
			aweber.LaunchAuthorizeOAuth();

			string accessToken, refreshToken;
			DateTime expiresAtUTC;
			Assert.True(aweber.GetAccessTokenFromCode(code, out accessToken, out refreshToken, out expiresAtUTC));

			Assert.False(string.IsNullOrEmpty(accessToken));
			Assert.False(string.IsNullOrEmpty(refreshToken));
			DateTime expected = DateTime.UtcNow + _Server.TokenLifetime;
			Assert.InRange(expiresAtUTC, expected.AddMinutes(-1), expected.AddMinutes(1));
			Assert.Equal(expiresAtUTC, aweber.ExpiresAtUTC);
		}

		[Fact]
		public void RefreshAccessToken_AndTokenGettersWithSavedRefreshToken_GetNewAccessToken()
		{
			AWeberHelper.AWeber aweber = SignIn();
			string oldAccessToken = aweber.AccessToken;

			aweber.RefreshAccessToken();
			Assert.NotEqual(oldAccessToken, aweber.AccessToken);
			Assert.True(aweber.ExpiresAtUTC > DateTime.UtcNow.AddMinutes(30));

			// Tokens saved by the program with their expiry passed: reading them refreshes over the network.
			AWeberHelper.AWeber restored = new AWeberHelper.AWeber { RefreshToken = aweber.RefreshToken, AccessToken = "stale", ExpiresAtUTC = DateTime.UtcNow.AddMinutes(-5) };
			Assert.False(string.IsNullOrEmpty(restored.RefreshToken));
			Assert.NotEqual("stale", restored.AccessToken);
			Assert.Single(restored.GetAccounts());
		}

		[Fact]
		public void RefreshAccessToken_TokenExpiresAfterExpiresInSeconds()
		{
			AWeberHelper.AWeber aweber = SignIn();
			aweber.RefreshAccessToken();

			DateTime expected = DateTime.UtcNow + _Server.TokenLifetime;
			Assert.InRange(aweber.ExpiresAtUTC, expected.AddMinutes(-1), expected.AddMinutes(1));
		}

		[Fact]
		public void ApiCall_WithTokenExpiredOnServer_RefreshesAndRetries()
		{
			AWeberHelper.AWeber aweber = SignIn();
			string oldAccessToken = aweber.AccessToken;
			_Server.ExpireAccessTokens();

			List<AWeberAccount> accounts = aweber.GetAccounts();

			Assert.Equal(new[] { _AccountID }, accounts.Select(a => a.ID));
			Assert.NotEqual(oldAccessToken, aweber.AccessToken);

			// an add refused for the token is sent again; the empty answer of the retry is a success
			_Server.ExpireAccessTokens();
			Assert.True(aweber.AddSubscriber(NewSubscriber("ann@example.com", "Ann")));
			Assert.Equal(new[] { "ann@example.com" }, aweber.GetSubscribers(_AccountID, _ListID, DateTime.MinValue).Select(s => s.Email));
		}

		[Fact]
		public void GetAccounts_FollowsNextCollectionLinks()
		{
			long second = _Server.AddAccount("Beta Ltd");
			long third = _Server.AddAccount(null);
			_Server.PageSize = 2;

			List<AWeberAccount> accounts = SignIn().GetAccounts();

			Assert.Equal(new[] { _AccountID, second, third }, accounts.Select(a => a.ID));
			Assert.Equal(new[] { "Acme", "Beta Ltd", null }, accounts.Select(a => a.Name));
		}

		[Fact]
		public void GetLists_FollowsNextCollectionLinks()
		{
			long second = _Server.AddList(_AccountID, "Customers");
			long third = _Server.AddList(_AccountID, "Leads");
			_Server.AddList(_Server.AddAccount("Other"), "Not this account's");
			_Server.PageSize = 2;

			List<AWeberList> lists = SignIn().GetLists(_AccountID);

			Assert.Equal(new[] { _ListID, second, third }, lists.Select(l => l.ID));
			Assert.Equal(new[] { "Newsletter", "Customers", "Leads" }, lists.Select(l => l.Name));
		}

		[Fact]
		public void GetSubscribers_NewestFirstAcrossPages_StopsAtOlderThanMinimum_DatesIndependentOfCulture()
		{
			_Server.AddSubscriber(_AccountID, _ListID, "old@example.com", "Old", new DateTime(2020, 1, 2, 0, 0, 0, DateTimeKind.Utc));
			_Server.AddSubscriber(_AccountID, _ListID, "a@example.com", "A", new DateTime(2020, 7, 10, 20, 30, 37, DateTimeKind.Utc), true, "Berlin", "BE", "10115", "Germany");
			_Server.AddSubscriber(_AccountID, _ListID, "b@example.com", "B", new DateTime(2020, 8, 3, 9, 0, 0, DateTimeKind.Utc), false);
			_Server.AddSubscriber(_AccountID, _ListID, "c@example.com", "C", new DateTime(2020, 9, 4, 9, 0, 0, DateTimeKind.Utc));
			_Server.PageSize = 2;
			AWeberHelper.AWeber aweber = SignIn();

			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			List<AWeberSubscriber> subscribers;
			try
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				subscribers = aweber.GetSubscribers(_AccountID, _ListID, new DateTime(2020, 6, 1, 0, 0, 0, DateTimeKind.Utc));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}

			Assert.Equal(new[] { "c@example.com", "b@example.com", "a@example.com" }, subscribers.Select(s => s.Email));
			Assert.Equal(new[] { true, false, true }, subscribers.Select(s => s.Subscribed));
			AWeberSubscriber a = subscribers[2];
			Assert.Equal(new DateTime(2020, 7, 10, 20, 30, 37), a.SubscribedAt);
			Assert.Equal(new[] { "A", "Berlin", "BE", "10115", "Germany" }, new[] { a.Name, a.City, a.State, a.Zip, a.Country });
			Assert.True(a.ID != 0 && a.AccountID == _AccountID && a.ListID == _ListID);
		}

		[Fact]
		public void AddSubscriber_AddsThenAlreadySubscribedFillsID()
		{
			AWeberHelper.AWeber aweber = SignIn();
			AWeberSubscriber ann = NewSubscriber("ann@example.com", "Ann");
			ann.City = "Springfield";
			ann.Zip = "62704";

			Assert.True(aweber.AddSubscriber(ann));
			AWeberSubscriber added = aweber.GetSubscribers(_AccountID, _ListID, DateTime.MinValue).Single();
			Assert.Equal(new[] { "ann@example.com", "Ann", "Springfield", "62704" }, new[] { added.Email, added.Name, added.City, added.Zip });
			Assert.True(added.Subscribed);

			AWeberSubscriber again = NewSubscriber("ANN@example.com", "Ann");
			Assert.True(aweber.AddSubscriber(again));
			Assert.Equal(added.ID, again.ID);
		}

		[Fact]
		public void UpdateSubscriber_ByIdAndByEmail()
		{
			AWeberHelper.AWeber aweber = SignIn();
			long annID = _Server.AddSubscriber(_AccountID, _ListID, "ann@example.com", "Ann", DateTime.UtcNow.AddDays(-3));
			_Server.AddSubscriber(_AccountID, _ListID, "bob@example.com", "Bob", DateTime.UtcNow.AddDays(-2));

			AWeberSubscriber ann = NewSubscriber("ann@example.com", "Ann Miller");
			ann.ID = annID;
			Assert.True(aweber.UpdateSubscriber(ann));
			AWeberSubscriber bob = NewSubscriber("bob@example.com", "Bob", subscribed: false);
			bob.State = "IL";
			Assert.True(aweber.UpdateSubscriber(bob));
			Assert.False(aweber.UpdateSubscriber(NewSubscriber("nobody@example.com", "Nobody")));

			List<AWeberSubscriber> subscribers = aweber.GetSubscribers(_AccountID, _ListID, DateTime.MinValue);
			Assert.Equal(new[] { "Bob", "Ann Miller" }, subscribers.Select(s => s.Name));
			Assert.Equal(new[] { false, true }, subscribers.Select(s => s.Subscribed));
			Assert.Equal("IL", subscribers[0].State);
		}

		[Fact]
		public void UpdateSubscriber_UnsubscribeRefused_SendsTheRestAgainWithoutStatus()
		{
			AWeberHelper.AWeber aweber = SignIn();
			long id = _Server.AddSubscriber(_AccountID, _ListID, "gone@example.com", "Gone", DateTime.UtcNow.AddDays(-3), subscribed: false);

			AWeberSubscriber gone = NewSubscriber("gone@example.com", "Gone Again", subscribed: false);
			gone.ID = id;
			Assert.True(aweber.UpdateSubscriber(gone));

			AWeberSubscriber stored = aweber.GetSubscribers(_AccountID, _ListID, DateTime.MinValue).Single();
			Assert.Equal("Gone Again", stored.Name);
			Assert.False(stored.Subscribed);
		}

		[Fact]
		public void FillIDs_FindsSubscribersAddedTodayAndYesterday()
		{
			AWeberHelper.AWeber aweber = SignIn();
			AWeberSubscriber ann = NewSubscriber("ann@example.com", "Ann");
			AWeberSubscriber bob = NewSubscriber("bob@example.com", "Bob");
			Assert.True(aweber.AddSubscriber(ann));
			Assert.True(aweber.AddSubscriber(bob));
			long carolID = _Server.AddSubscriber(_AccountID, _ListID, "carol@example.com", "Carol", DateTime.Now.AddDays(-1).ToUniversalTime());
			AWeberSubscriber carol = NewSubscriber("Carol@Example.com", "Carol");
			_Server.PageSize = 1;

			Assert.True(aweber.FillIDs(new List<AWeberSubscriber> { ann, bob, carol }));

			Dictionary<string, long> ids = aweber.GetSubscribers(_AccountID, _ListID, DateTime.MinValue).ToDictionary(s => s.Email, s => s.ID);
			Assert.Equal(new[] { ids["ann@example.com"], ids["bob@example.com"], carolID }, new[] { ann.ID, bob.ID, carol.ID });
		}

		[Fact]
		public void AddAndUpdateSubscriber_ServerNotAnswering_ReturnFalse()
		{
			AWeberHelper.AWeber aweber = SignIn();
			_Server.Dispose();

			Assert.False(aweber.AddSubscriber(NewSubscriber("ann@example.com", "Ann")));
			AWeberSubscriber bob = NewSubscriber("bob@example.com", "Bob");
			bob.ID = 1234;
			Assert.False(aweber.UpdateSubscriber(bob));
		}
	}
}
