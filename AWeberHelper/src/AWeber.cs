/*
 * Wraps the AWeber REST API: it signs a user in with OAuth2 using a PKCE code challenge, keeps the
 * access token, refresh token and expiry in instance fields, reads accounts, lists and
 * subscribers, and adds and updates subscribers. Sign-in needs LaunchAuthorizeOAuth and then
 * GetAccessTokenFromCode on the same instance, because both derive from one per-instance verifier.
 * Each API call reads AccessToken, whose getter refreshes the tokens when they are missing or past
 * their expiry. On an invalid_token reply a call refreshes once and repeats that request.
 * Collection reads follow next_collection_link page by page, and in each request method an
 * exception is caught, logged and ends the call with what was gathered so far.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;

using Newtonsoft.Json.Linq;

namespace AWeberHelper
{
	/// <summary>
	/// One instance holds one set of token state; the static settings are shared by all instances.
	/// </summary>
	public class AWeber
	{
		// TAG

		private const string TAG = "AWeber";

		// API info

		// The client id and server addresses are settable so that a run can point them at another
		// server (e.g. a local stand-in); the defaults are the service's own.

		public static string ClientID { get; set; } = "YOUR_AWEBER_CLIENT_ID";

		/// <summary>
		/// Out-of-band redirect: the authorization code is shown to the user rather than sent to a
		/// callback URL, and GetAccessTokenFromCode posts this same value again in the token
		/// request.
		/// </summary>
		private const string RedirectURL = "urn:ietf:wg:oauth:2.0:oob";

		public static string AuthorizationURL { get; set; } = "https://auth.aweber.com/oauth2/authorize";

		public static string OAuthTokenURL { get; set; } = "https://auth.aweber.com/oauth2/token";

		/// <summary>
		/// Space-separated scope list, which LaunchAuthorizeOAuth URL-encodes into a single scope
		/// parameter.
		/// </summary>
		private const string Scopes = "account.read list.read list.write subscriber.read subscriber.write";

		// URLS

		public static string API_URL { get; set; } = "https://api.aweber.com/1.0";

		// Opens the sign-in page; settable for a run without a browser, which then fetches the page itself.
		public static Action<string> OpenBrowser { get; set; } = Utility.LaunchBrowserURL;

		// OAuth2 variables

		private string _VerifierData;

		private string _RefreshToken;

		private string _AccessToken;

		/// <summary>
		/// MinValue means no known expiry, so IsExpired is true and the first AccessToken read
		/// tries a refresh.
		/// </summary>
		private DateTime _ExpiresAtUTC = DateTime.MinValue;
		
		// PKCE

		private string VerifierData
		{
			get
			{
				if (_VerifierData == null)
				{
					// Created once per instance from two GUIDs (2 × 36 characters = 72) and then
					// kept, so the challenge sent by LaunchAuthorizeOAuth and the verifier posted
					// by GetAccessTokenFromCode come from the same value; a new instance cannot
					// finish another instance's sign-in.
					_VerifierData = Guid.NewGuid().ToString() + Guid.NewGuid().ToString();
				}

				return _VerifierData;
			}
		}

		private string CodeVerifier
		{
			get
			{
				// Base64url of the 72 ASCII characters gives a 96-character verifier (72 bytes × 4
				// / 3) with no padding.
				return Microsoft.IdentityModel.Tokens.Base64UrlEncoder.Encode(VerifierData);
			}
		}

		private byte[] ChallengeBytes
		{
			get
			{
				SHA256Managed crypt = new SHA256Managed();
				byte[] bytes = Encoding.ASCII.GetBytes(CodeVerifier);
				// SHA-256 of the verifier's ASCII bytes is always 32 bytes; it is recomputed on
				// each read but stays the same because the verifier never changes.
				return crypt.ComputeHash(bytes);
			}
		}

		private string CodeChallenge
		{
			get
			{
				// The 32 hash bytes encode to a 43-character base64url challenge, sent with method
				// S256.
				return Microsoft.IdentityModel.Tokens.Base64UrlEncoder.Encode(ChallengeBytes);
			}
		}

		public string RefreshToken
		{
			get
			{
				// automatically update access token
				if (!string.IsNullOrWhiteSpace(_RefreshToken) && IsExpired)
				{
					// The current field value is passed in by value before the out parameters
					// overwrite it, which lets the callee restore the old refresh token when no
					// new one arrives. Reading this property can therefore replace the token, so
					// callers that save it should read it after any API call.
					GetAccessTokenFromRefreshToken(_RefreshToken, out _AccessToken, out _RefreshToken, out _ExpiresAtUTC);
				}

				return _RefreshToken;
			}

			set
			{
				// When restoring saved tokens, also set ExpiresAtUTC; otherwise it stays MinValue
				// and the next AccessToken read refreshes at once.
				_RefreshToken = value;
			}
		}

		public string AccessToken
		{
			get
			{
				// automatically update tokens
				if ((string.IsNullOrWhiteSpace(_AccessToken) && !string.IsNullOrWhiteSpace(_RefreshToken)) || IsExpired)
				{
					// Refreshes when the access token is blank but a refresh token exists, or
					// whenever the expiry has passed. After a failed refresh the access token is
					// empty and the expiry MinValue, so the next read tries again.
					GetAccessTokenFromRefreshToken(_RefreshToken, out _AccessToken, out _RefreshToken, out _ExpiresAtUTC);
				}

				return _AccessToken;
			}

			set
			{
				_AccessToken = value;
			}
		}

		/// <summary>
		/// Holds a UTC time; IsExpired compares it with DateTime.UtcNow, so a local time stored
		/// here would shift the refresh by the zone offset.
		/// </summary>
		public DateTime ExpiresAtUTC
		{
			get
			{
				return _ExpiresAtUTC;
			}

			set
			{
				_ExpiresAtUTC = value;
			}
		}

		private bool IsExpired
		{
			get
			{
				// Strictly after: at the exact expiry instant the token still counts as valid. No
				// margin is applied, so a token can lapse between this check and the request, and
				// the invalid_token retry in the API methods then covers it.
				if (DateTime.UtcNow > ExpiresAtUTC)
				{
					return true;
				}

				return false;
			}
		}

		public void LaunchAuthorizeOAuth()
		{
			// The user signs in on this page. With the out-of-band redirect the resulting code is
			// shown to them and must be passed to GetAccessTokenFromCode on this instance. The
			// challenge is already base64url, so it is appended without URL encoding.
			OpenBrowser(AuthorizationURL + "?client_id=" + WebUtility.UrlEncode(ClientID) + "&redirect_uri=" + WebUtility.UrlEncode(RedirectURL) +
				"&scope=" + WebUtility.UrlEncode(Scopes) + "&state=" + WebUtility.UrlEncode("12345") +
				"&code_challenge=" + CodeChallenge + "&code_challenge_method=" + "S256");
		}

		/// <summary>
		/// Exchanges the sign-in code for tokens and returns true only when a non-blank refresh
		/// token comes back. Whatever the outcome, it stores the returned access token and expiry
		/// in the fields (empty and MinValue on failure). The stored refresh token is replaced only
		/// by a non-blank one.
		/// </summary>
		public bool GetAccessTokenFromCode(string sAuthorizationCode, out string sAccessToken, out string sRefreshToken, out DateTime dtExpiresAtUTC)
		{
			bool bRetVal = false;

			// Out values start empty so that a failed request still leaves them defined.
			sAccessToken = "";
			sRefreshToken = "";
			dtExpiresAtUTC = DateTime.MinValue;

			string sURL = OAuthTokenURL;
			string sPostData = null;
			string sContentType = "application/x-www-form-urlencoded";

			sPostData = "grant_type=authorization_code";
			sPostData += "&code=" + sAuthorizationCode;
            sPostData += "&redirect_uri=urn:ietf:wg:oauth:2.0:oob";
            sPostData += "&client_id=" + ClientID;
			// This is the verifier whose hash was sent as the challenge; the server checks that
			// the two match.
			sPostData += "&code_verifier=" + CodeVerifier;

			try
			{
				string sResult = Inet.GetString(sURL, sPostData, sContentType);

				if (!string.IsNullOrWhiteSpace(sResult))
				{
					JObject json = JObject.Parse(sResult);

					// A missing field makes the indexer return null and ToObject throw, which the
					// catch logs; values read before that point stay set.
					sRefreshToken = json["refresh_token"].ToObject<string>();
					sAccessToken = json["access_token"].ToObject<string>();

					int nExpiresIn = json["expires_in"].ToObject<int>();

					DateTime dt = DateTime.UtcNow;
					// Example: expires_in 3600 received at 12:00 UTC gives an expiry of 13:00 UTC.
					dtExpiresAtUTC = dt.AddSeconds(nExpiresIn);

					if (!string.IsNullOrWhiteSpace(sRefreshToken))
					{
						bRetVal = true;
					}
				}
			}
			catch (Exception e)
			{
				Log.e(TAG, "GetAccessTokenFromCode()", e);
			}

			if (!string.IsNullOrWhiteSpace(sRefreshToken))
			{
				_RefreshToken = sRefreshToken;
			}

			_AccessToken = sAccessToken;
			_ExpiresAtUTC = dtExpiresAtUTC;

			return bRetVal;
		}

		/// <summary>
		/// Refreshes with the stored refresh token and writes the results straight into the fields;
		/// the API methods call this after an invalid_token reply.
		/// </summary>
		public void RefreshAccessToken()
		{
			GetAccessTokenFromRefreshToken(_RefreshToken, out _AccessToken, out _RefreshToken, out _ExpiresAtUTC);
		}

		/// <summary>
		/// Trades a refresh token for a new access token and refresh token, and succeeds only with
		/// a non-blank new refresh token. The fields always get the returned access token and
		/// expiry. The refresh token field gets the new token or, failing that, the one passed in,
		/// so a failed refresh keeps the old token for a later try.
		/// </summary>
		public bool GetAccessTokenFromRefreshToken(string sRefreshToken, out string sAccessToken, out string sNewRefreshToken, out DateTime dtExpiresAtUTC)
		{
			bool bRetVal = false;

			sAccessToken = "";
			sNewRefreshToken = "";
			dtExpiresAtUTC = DateTime.MinValue;

			string sURL = OAuthTokenURL;
			string sPostData = null;
			Dictionary<string, string> headers = new Dictionary<string, string>();

			sPostData = "grant_type=refresh_token";
			sPostData += "&refresh_token=" + sRefreshToken;
			sPostData += "&client_id=" + ClientID;

			try
			{
                // Content-Type must be set to application/x-www-form-urlencoded instead of JSON
                headers["Content-Type"] = "application/x-www-form-urlencoded";

                string sResult = Inet.GetString(sURL, sPostData, headers);

				if (!string.IsNullOrWhiteSpace(sResult))
				{
					JObject json = JObject.Parse(sResult);

					sNewRefreshToken = json["refresh_token"].ToObject<string>();
					sAccessToken = json["access_token"].ToObject<string>();

					int nExpiresIn = json["expires_in"].ToObject<int>();

					DateTime dt = DateTime.UtcNow;
					dtExpiresAtUTC = dt.AddSeconds(nExpiresIn);

					// must have a new refresh token for success case
					if (!string.IsNullOrWhiteSpace(sNewRefreshToken))
					{
						bRetVal = true;
					}
				}
			}
			catch (Exception e)
			{
				Log.e(TAG, "GetAccessTokenFromCode()", e);
			}

			if (!string.IsNullOrWhiteSpace(sNewRefreshToken))
			{
				_RefreshToken = sNewRefreshToken;
			}
			else if (!string.IsNullOrWhiteSpace(sRefreshToken))
			{
				// Trace: when the fields themselves are the out arguments, the empty string
				// written to the out parameter at the start has already cleared _RefreshToken, and
				// this line puts the passed-in copy back.
				_RefreshToken = sRefreshToken;
			}

			_AccessToken = sAccessToken;
			_ExpiresAtUTC = dtExpiresAtUTC;

			return bRetVal;
		}

		/// <summary>
		/// Reads every page of /accounts and maps each entry's id and company to an account. On
		/// failure it returns the accounts gathered before the error, possibly none.
		/// </summary>
		public List<AWeberAccount> GetAccounts()
		{
			List<AWeberAccount> list = new List<AWeberAccount>();

			string sURL = API_URL + "/accounts";

			Dictionary<string, string> headers = new Dictionary<string, string>();

			try
			{
				headers["Authorization"] = "Bearer " + AccessToken;
				headers["Accept"] = "application/json";

				bool bDone = true;

				// bDone is set true again only when a page has a non-blank next_collection_link,
				// so the loop runs once per page and ends on a blank or failed response.
				while (bDone)
				{
					bDone = false;

					string sResult = Inet.GetString(sURL, headers);

					if (!string.IsNullOrWhiteSpace(sResult))
					{
						JObject json = JObject.Parse(sResult);

						// check for token expired
						if (IsTokenExpired(json))
						{
							// There is one refresh and one retry per page, and the updated header
							// is kept for later pages. If the retry still returns an error body
							// without entries, reading entries throws and the catch ends the call.
							RefreshAccessToken();

							// retry with a new access token
							headers["Authorization"] = "Bearer " + AccessToken;

							sResult = Inet.GetString(sURL, headers);

							json = JObject.Parse(sResult);
						}

						JArray entries = json["entries"].ToObject<JArray>();

						if (entries != null && entries.Count > 0)
						{
							foreach (JObject entry in entries)
							{
								AWeberAccount account = new AWeberAccount();

								account.ID = entry["id"].ToObject<long>();
								account.Name = entry["company"].ToObject<string>();

								list.Add(account);
							}
						}

						// check for next page
						if (json.ContainsKey("next_collection_link"))
						{
							// Replaces the request address used by the next pass of the loop.
							sURL = json["next_collection_link"].ToObject<string>();

							if (!string.IsNullOrWhiteSpace(sURL))
							{
								bDone = true;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.e(TAG, "GetAccounts()", e);
			}

			return list;
		}

		public List<AWeberList> GetLists(AWeberAccount account)
		{
			// A null account gives null, while the ID overload gives an empty list on failure.
			if (account == null)
			{
				return null;
			}

			return GetLists(account.ID);
		}

		/// <summary>
		/// Uses the same paging and token retry as GetAccounts, and each list also records the
		/// account ID it was fetched under.
		/// </summary>
		public List<AWeberList> GetLists(long lAccountID)
		{
			List<AWeberList> list = new List<AWeberList>();

			string sURL = API_URL + "/accounts/" + lAccountID.ToString() + "/lists";

			Dictionary<string, string> headers = new Dictionary<string, string>();

			try
			{
				headers["Authorization"] = "Bearer " + AccessToken;
				headers["Accept"] = "application/json";

				bool bDone = true;

				while (bDone)
				{
					bDone = false;

					string sResult = Inet.GetString(sURL, headers);

					if (!string.IsNullOrWhiteSpace(sResult))
					{
						JObject json = JObject.Parse(sResult);

						// check for token expired
						if (IsTokenExpired(json))
						{
							RefreshAccessToken();

							// retry with a new access token
							headers["Authorization"] = "Bearer " + AccessToken;

							sResult = Inet.GetString(sURL, headers);

							json = JObject.Parse(sResult);
						}

						JArray entries = json["entries"].ToObject<JArray>();

						if (entries != null && entries.Count > 0)
						{
							foreach (JObject entry in entries)
							{
								AWeberList aweberList = new AWeberList();

								aweberList.ID = entry["id"].ToObject<long>();
								aweberList.Name = entry["name"].ToObject<string>();
								aweberList.AccountID = lAccountID;

								list.Add(aweberList);
							}
						}

						// check for next page
						if (json.ContainsKey("next_collection_link"))
						{
							sURL = json["next_collection_link"].ToObject<string>();

							if (!string.IsNullOrWhiteSpace(sURL))
							{
								bDone = true;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.e(TAG, "GetLists()", e);
			}

			return list;
		}

		public List<AWeberSubscriber> GetSubscribers(AWeberList list, DateTime dtMinSubscriberAt)
		{
			if (list == null)
			{
				// A null list gives null rather than an empty list.
				return null;
			}

			return GetSubscribers(list.AccountID, list.ID, dtMinSubscriberAt);
		}

		/// <summary>
		/// Fetches subscribers newest first and stops at the first one subscribed before
		/// dtMinSubscriberAt, so only those at or after the cutoff are returned. DateTime.MinValue
		/// turns the cutoff off and reads every page.
		/// </summary>
		public List<AWeberSubscriber> GetSubscribers(long lAccountID, long lListID, DateTime dtMinSubscriberAt)
		{
			List<AWeberSubscriber> list = new List<AWeberSubscriber>();

			string sURL = API_URL + "/accounts/" + lAccountID.ToString() + "/lists/" + lListID.ToString() + "/subscribers";

			Dictionary<string, string> headers = new Dictionary<string, string>();

			sURL += "?sort_order=desc"; // start with most recent subscribers

			try
			{
				headers["Authorization"] = "Bearer " + AccessToken;
				headers["Accept"] = "application/json";

				bool bDone = true;
				// Set when the cutoff is reached; it ends paging even if more pages exist.
				bool bFoundNonModifiedRecord = false;

				while (bDone && !bFoundNonModifiedRecord)
				{
					bDone = false;

					string sResult = Inet.GetString(sURL, headers);

					if (!string.IsNullOrWhiteSpace(sResult))
					{
						JObject json = JObject.Parse(sResult);

						// check for token expired
						if (IsTokenExpired(json))
						{
							RefreshAccessToken();

							// retry with a new access token
							headers["Authorization"] = "Bearer " + AccessToken;

							sResult = Inet.GetString(sURL, headers);

							json = JObject.Parse(sResult);
						}

						JArray entries = json["entries"].ToObject<JArray>();

						if (entries != null && entries.Count > 0)
						{
							foreach (JObject entry in entries)
							{
								AWeberSubscriber subscriber = new AWeberSubscriber();

								subscriber.ID = entry["id"].ToObject<long>();
								subscriber.Name = entry["name"].ToObject<string>();
								subscriber.Email = entry["email"].ToObject<string>();
								subscriber.AccountID = lAccountID;
								subscriber.ListID = lListID;
								// ConvertDate gives UTC. A missing or unparseable date becomes
								// MinValue, which is below any real cutoff and so ends the scan.
								subscriber.SubscribedAt = ConvertDate(entry["subscribed_at"].ToObject<string>());

								// end when we reach a record that doesn't need sync
								if (dtMinSubscriberAt != DateTime.MinValue && subscriber.SubscribedAt < dtMinSubscriberAt)
								{
									// Example: with a cutoff of 2020-07-10 00:00 and a record from
									// 2020-07-09 23:59, that record is not added, the rest of the
									// page is skipped and no further page is read.
									Log.d(TAG, "GetSubscribers() found non-modified record, done with list: " + subscriber.Name + ", " + subscriber.SubscribedAt.ToString() + " < " + dtMinSubscriberAt.ToString());

									bFoundNonModifiedRecord = true;
									break;
								}
								
								// Any status other than subscribed, compared case-insensitively,
								// leaves Subscribed false.
								if (string.Equals(entry["status"].ToObject<string>(), "subscribed", StringComparison.InvariantCultureIgnoreCase))
								{
									subscriber.Subscribed = true;
								}

								subscriber.City = entry["city"].ToObject<string>();
								subscriber.State = entry["region"].ToObject<string>();
								subscriber.Zip = entry["postal_code"].ToObject<string>();
								subscriber.Country = entry["country"].ToObject<string>();

								list.Add(subscriber);
							}
						}

						// check for next page
						if (json.ContainsKey("next_collection_link"))
						{
							sURL = json["next_collection_link"].ToObject<string>();

							if (!string.IsNullOrWhiteSpace(sURL))
							{
								bDone = true;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.e(TAG, "GetSubscribers()", e);
			}

			return list;
		}

		/// <summary>
		/// Creates a subscriber on its list by POSTing the JSON from SubscriberToJSON. Returns true
		/// for an empty non-null response body, or when the server reports the email as already
		/// subscribed and FillID then finds its ID. Other errors are logged and give false.
		/// </summary>
		public bool AddSubscriber(AWeberSubscriber subscriber)
		{
			if (subscriber == null)
			{
				Log.d(TAG, "AddSubscriber() failed, invalid subscriber");

				return false;
			}

			// A zero ID counts as unset throughout this class.
			if (subscriber.AccountID == 0)
			{
				Log.d(TAG, "AddSubscriber() failed, invalid AccountID");

				return false;
			}

			if (subscriber.ListID == 0)
			{
				Log.d(TAG, "AddSubscriber() failed, invalid ListID");

				return false;
			}

			string sURL = API_URL + "/accounts/" + subscriber.AccountID.ToString() + "/lists/" + subscriber.ListID.ToString() + "/subscribers";

			Dictionary<string, string> headers = new Dictionary<string, string>();

			bool bRetVal = false;

			try
			{
				headers["Authorization"] = "Bearer " + AccessToken;
				headers["Accept"] = "application/json";
				headers["Content-Type"] = "application/json";

				JObject postData = SubscriberToJSON(subscriber);

				// Null when the email is blank; the method then returns false without sending a
				// request.
				if (postData != null)
				{
					string sPostData = postData.ToString();

					string sResult = Inet.GetString(sURL, sPostData, headers);

					if (!string.IsNullOrWhiteSpace(sResult))
					{
						JObject json = JObject.Parse(sResult);

						// check for token expired
						if (IsTokenExpired(json))
						{
							RefreshAccessToken();

							// retry with a new access token
							headers["Authorization"] = "Bearer " + AccessToken;

							sResult = Inet.GetString(sURL, sPostData, headers);

							// an empty answer to the retry is a successful add, as the first answer
							if (string.IsNullOrWhiteSpace(sResult))
								return sResult != null;

							json = JObject.Parse(sResult);
						}

						// check for errors
						if (json.ContainsKey("error"))
						{
							// Here the error must be an object with a message; an error of another
							// shape makes this line throw, and the catch logs it.
							string sMessage = json["error"].ToObject<JObject>()["message"].ToObject<string>();

							// if they are already subscribed, then try to update them
							if (sMessage != null && sMessage.Equals("email: Subscriber already subscribed.", StringComparison.InvariantCultureIgnoreCase))
							{
								// FillID searches the list by email and writes the existing
								// subscriber's ID into this object, so a later UpdateSubscriber
								// can address it by ID.
								bRetVal = FillID(subscriber);
							}
							else
							{
								Log.e(TAG, "AddSubscriber() failed: " + sMessage);
							}
						}
					}
					else if (sResult != null)
					{
						// An empty response body is taken as success; null means no response.
						bRetVal = true;
					}
				}
			}
			catch (Exception e)
			{
				Log.e(TAG, "AddSubscriber()", e);
			}

			return bRetVal;
		}

		/// <summary>
		/// PATCHes a subscriber found by ID, or by email when ID is 0. Returns true when the final
		/// answer has no error key or is an empty non-null body. An error is logged at debug level
		/// and gives false.
		/// </summary>
		public bool UpdateSubscriber(AWeberSubscriber subscriber)
		{
			if (subscriber == null)
			{
				Log.d(TAG, "UpdateSubscriber() failed, invalid subscriber");

				return false;
			}

			if (subscriber.AccountID == 0)
			{
				Log.d(TAG, "UpdateSubscriber() failed, invalid AccountID");

				return false;
			}

			if (subscriber.ListID == 0)
			{
				Log.d(TAG, "UpdateSubscriber() failed, invalid ListID");

				return false;
			}

			if (subscriber.ID == 0 && string.IsNullOrWhiteSpace(subscriber.Email))
			{
				Log.d(TAG, "UpdateSubscriber() failed, must have an ID or Email set");

				return false;
			}

			string sURL = API_URL + "/accounts/" + subscriber.AccountID.ToString() + "/lists/" + subscriber.ListID.ToString() + "/subscribers";

			Dictionary<string, string> headers = new Dictionary<string, string>();

			bool bRetVal = false;

			try
			{
				// The ID takes precedence: with both set, the address is .../subscribers/{ID} and
				// the email goes only in the body. SubscriberToJSON needs an email anyway, so a
				// subscriber with an ID but no email sends nothing and returns false.
				if (subscriber.ID != 0)
				{
					sURL += "/" + subscriber.ID.ToString();
				}
				else if (!string.IsNullOrWhiteSpace(subscriber.Email))
				{
					sURL += "?subscriber_email=" + WebUtility.UrlEncode(subscriber.Email);
				}

				headers["Authorization"] = "Bearer " + AccessToken;
				headers["Accept"] = "application/json";
				headers["Content-Type"] = "application/json";

				JObject postData = SubscriberToJSON(subscriber);

				if (postData != null)
				{
					string sPostData = postData.ToString();

					string sResult = Inet.GetString(sURL, sPostData, headers, "PATCH");

					if (!string.IsNullOrWhiteSpace(sResult))
					{
						JObject json = JObject.Parse(sResult);

						// check for token expired
						if (IsTokenExpired(json))
						{
							RefreshAccessToken();

							// retry with a new access token
							headers["Authorization"] = "Bearer " + AccessToken;

							sResult = Inet.GetString(sURL, sPostData, headers, "PATCH");

							json = JObject.Parse(sResult);
						}

						// retry if we got 'You cannot set a Subscriber's status to 'unsubscribed'' error
						if (IsCannotChangeSubscriptionStatusError(json))
						{
							// Drops status and resends so that the other fields still update when
							// the server refuses to set an unsubscribed status; only the body
							// changes, and the address and headers stay the same.
							postData.Remove("status");

							sPostData = postData.ToString();

							sResult = Inet.GetString(sURL, sPostData, headers, "PATCH");

							json = JObject.Parse(sResult);
						}

						// check for errors
						if (json.ContainsKey("error"))
						{
							// NOTE: we can't recover from here if we fail because the record we need no longer exists on this api. Application should use HTTP 404 response to detect and fix

							string sMessage = json["error"].ToObject<JObject>()["message"].ToObject<string>();

							Log.d(TAG, "UpdateSubscriber() failed: " + sMessage);
						}
						else
						{
							bRetVal = true;
						}
					}
					else if (sResult != null)
					{
						bRetVal = true;
					}
				}
			}
			catch (Exception e)
			{
				Log.e(TAG, "UpdateSubscriber()", e);
			}

			return bRetVal;
		}

		/// <summary>
		/// Builds the request body and returns null for a null subscriber or a blank email.
		/// </summary>
		private static JObject SubscriberToJSON(AWeberSubscriber subscriber)
		{
			if (subscriber == null)
			{
				Log.d(TAG, "SubscriberToJSON() failed, invalid subscriber");

				return null;
			}

			if (string.IsNullOrWhiteSpace(subscriber.Email))
			{
				Log.d(TAG, "SubscriberToJSON() failed, invalid email");

				return null;
			}

			JObject obj = new JObject();

			obj["email"] = subscriber.Email;
			// Name is always sent, and a null name is sent as JSON null.
			obj["name"] = subscriber.Name;

			// Status is always sent, so every add or update sets it; UpdateSubscriber removes it
			// only after the server refuses 'unsubscribed'.
			obj["status"] = (subscriber.Subscribed ? "subscribed" : "unsubscribed");

			// Optional fields are added only when non-blank, so a blank field leaves that key out
			// instead of sending an empty value.
			if (!string.IsNullOrWhiteSpace(subscriber.City))
			{
				obj["city"] = subscriber.City;
			}

			if (!string.IsNullOrWhiteSpace(subscriber.State))
			{
				obj["region"] = subscriber.State;
			}

			if (!string.IsNullOrWhiteSpace(subscriber.Zip))
			{
				obj["postal_code"] = subscriber.Zip;
			}

			if (!string.IsNullOrWhiteSpace(subscriber.Country))
			{
				obj["country"] = subscriber.Country;
			}

			return obj;
		}

		/// <summary>
		/// Empty and unparseable input both give MinValue, the value that means no date elsewhere
		/// in the class.
		/// </summary>
		private static DateTime ConvertDate(string sDate)
		{
			// convert "2020-07-10T20:30:37+00:00" to DateTime

			if (string.IsNullOrWhiteSpace(sDate))
			{
				return DateTime.MinValue;
			}

			DateTime dt = DateTime.MinValue;

			// Offsets in the text are honoured and the result is normalised to UTC, e.g.
			// "...T20:30:37+02:00" becomes 18:30:37 UTC.
			// JSON.NET has already turned the date into invariant text ("07/10/2020 20:30:37").
			if (DateTime.TryParse(sDate, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt))
			{
				return dt.ToUniversalTime();
			}

			return DateTime.MinValue;
		}

		// NOTE: returns 'true' if the subscriber is updated (either subscribed or unsubscribed)

		public bool FillID(AWeberSubscriber subscriber)
		{
			List<AWeberSubscriber> list = new List<AWeberSubscriber>();

			list.Add(subscriber);

			return FillIDs(list);
		}

		/// <summary>
		/// Runs the search for today's date and, when there is more than one subscriber, again for
		/// yesterday, so subscribers dated the previous day are also matched. Returns true if
		/// either search filled an ID. The day comes from local time. A single subscriber is
		/// searched by email, so one pass suffices.
		/// </summary>
		public bool FillIDs(List<AWeberSubscriber> list)
		{
			bool bFound = false;

			// NOTE: test case for correct behavior is: subscribe, wait 1+ days, then unsubscribe
			DateTime dtEventTime = DateTime.Now;
			DateTime dtYesterday = dtEventTime.AddDays(-1);

			if (FillIDs(list, dtEventTime))
			{
				bFound = true;
			}

			if (list.Count > 1 && FillIDs(list, dtYesterday))
			{
				bFound = true;
			}
			
			return bFound;
		}

		/// <summary>
		/// Matches subscribers that have no ID to the server's records by upper-cased email, and
		/// copies in the ID, account and list. The account and list come from the first subscriber
		/// with both set, and every subscriber is searched in that one list.
		/// </summary>
		private bool FillIDs(List<AWeberSubscriber> list, DateTime dtSubscribedAt)
		{
			if (list == null || list.Count == 0)
			{
				Log.d(TAG, "FillIds() failed, invalid list");

				return false;
			}

			long lAccountID = 0;
			long lListID = 0;

			Dictionary<string, AWeberSubscriber> dict = new Dictionary<string, AWeberSubscriber>();

			foreach (AWeberSubscriber subscriber in list)
			{
				if (subscriber.ID == 0 && !string.IsNullOrWhiteSpace(subscriber.Email))
				{
					// Upper-casing makes the match case-insensitive. With two subscribers of the
					// same email, the later one is kept and only it gets the ID.
					dict[subscriber.Email.ToUpper()] = subscriber;
				}

				if (lListID == 0 && lAccountID == 0)
				{
					if (subscriber.ListID != 0 && subscriber.AccountID != 0)
					{
						lAccountID = subscriber.AccountID;
						lListID = subscriber.ListID;
					}
				}
			}

			if (lAccountID == 0)
			{
				Log.d(TAG, "FillIds() failed, invalid AccountID");

				return false;
			}

			if (lListID == 0)
			{
				Log.d(TAG, "FillIds() failed, invalid ListID");

				return false;
			}

			string sURL = API_URL + "/accounts/" + lAccountID.ToString() + "/lists/" + lListID.ToString() + "/subscribers";

			Dictionary<string, string> headers = new Dictionary<string, string>();

			bool bFound = false;

			try
			{
				sURL += "?ws.op=find";

				// One subscriber is looked up by email. Several are looked up by subscription day,
				// for example subscribed_at=2020-07-10, and the results are matched against the
				// dictionary.
				if (list.Count == 1)
				{
					sURL += "&email=" + WebUtility.UrlEncode(list[0].Email);
				}
				else
				{
					// search for the date rather than relative dates since the request may be a little delayed
					sURL += "&subscribed_at=" + dtSubscribedAt.ToString("yyyy-MM-dd");
				}

				headers["Authorization"] = "Bearer " + AccessToken;
				headers["Accept"] = "application/json";

				bool bDone = true;

				while (bDone)
				{
					bDone = false;

					string sResult = Inet.GetString(sURL, headers);

					if (!string.IsNullOrWhiteSpace(sResult))
					{
						JObject json = JObject.Parse(sResult);

						// check for token expired
						if (IsTokenExpired(json))
						{
							RefreshAccessToken();

							// retry with a new access token
							headers["Authorization"] = "Bearer " + AccessToken;

							sResult = Inet.GetString(sURL, headers);

							json = JObject.Parse(sResult);
						}

						JArray entries = json["entries"].ToObject<JArray>();

						if (entries != null && entries.Count > 0)
						{
							foreach (JObject entry in entries)
							{
								long lID = entry["id"].ToObject<long>();
								string sEmail = entry["email"].ToObject<string>();

								if (!string.IsNullOrWhiteSpace(sEmail) && dict.ContainsKey(sEmail.ToUpper()))
								{
									AWeberSubscriber subscriber = dict[sEmail.ToUpper()];

									// Only subscribers whose ID was 0 are in the dictionary, so
									// existing IDs are never overwritten.
									subscriber.ID = lID;
									subscriber.AccountID = lAccountID;
									subscriber.ListID = lListID;

									bFound = true;
								}
							}
						}

						// check for next page
						if (json.ContainsKey("next_collection_link"))
						{
							sURL = json["next_collection_link"].ToObject<string>();

							if (!string.IsNullOrWhiteSpace(sURL))
							{
								bDone = true;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.e(TAG, "FillIds()", e);
			}

			return bFound;
		}

		/// <summary>
		/// True only when error is a string equal to invalid_token, compared case-insensitively.
		/// Null input, no error, or an error object give false; the error object is the shape from
		/// which AddSubscriber and UpdateSubscriber read messages.
		/// </summary>
		public bool IsTokenExpired(JObject json)
		{
			if (json == null)
			{
				return false;
			}

			bool bExpired = false;

			if (json.ContainsKey("error") && json["error"] != null && json["error"].Type == Newtonsoft.Json.Linq.JTokenType.String)
			{
				string sError = json["error"].ToObject<string>();

				if (!string.IsNullOrWhiteSpace(sError) && sError.Equals("invalid_token", StringComparison.InvariantCultureIgnoreCase))
				{
					bExpired = true;
				}
			}

			return bExpired;
		}

		/// <summary>
		/// True only when error is an object whose message string equals the refused-unsubscribe
		/// text, compared case-insensitively. Any other shape gives false without throwing.
		/// </summary>
		public bool IsCannotChangeSubscriptionStatusError(JObject json)
		{
			if (json == null)
			{
				return false;
			}

			bool bRetVal = false;

			if (json.ContainsKey("error") && json["error"] != null && json["error"].Type == Newtonsoft.Json.Linq.JTokenType.Object)
			{
				JObject jsonError = json["error"].ToObject<JObject>();

				if (jsonError != null && jsonError.ContainsKey("message") && jsonError["message"] != null && jsonError["message"].Type == Newtonsoft.Json.Linq.JTokenType.String)
				{
					string sError = jsonError["message"].ToObject<string>();

					if (string.Equals(sError, "You cannot set a Subscriber's status to 'unsubscribed'", StringComparison.InvariantCultureIgnoreCase))
					{
						bRetVal = true;
					}
				}
			}

			return bRetVal;
		}
	}
}
