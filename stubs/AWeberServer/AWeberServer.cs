// Stand-in for the mailing-list web API that AWeberHelper calls: a small HTTP server on 127.0.0.1 (a free
// port) that keeps accounts, lists, subscribers, sign-in codes and tokens in memory. It serves the requests the
// library makes: OAuth2 sign-in with PKCE (S256) through an out-of-band code, tokens with expiry and refresh, and
// the accounts, lists and subscribers collections (paged through absolute next_collection_link, find by email or
// subscribed_at, add, update by id or by email). Written from the library's calls; nothing else is served.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
	public class AWeberServer : IDisposable
	{
		private class Account
		{
			public long ID;
			public string Company;
			public List<MailList> Lists = new List<MailList>();
		}

		private class MailList
		{
			public long ID;
			public string Name;
			public List<Subscriber> Subscribers = new List<Subscriber>();
		}

		private class Subscriber
		{
			public long ID;
			public string Email;
			public string Name;
			public string Status;
			public DateTime SubscribedAtUTC;
			public DateTime? UnsubscribedAtUTC;
			public string City;
			public string Region;
			public string PostalCode;
			public string Country;
		}

		private class PendingCode
		{
			public string Challenge;
			public string RedirectURI;
			public DateTime ExpiresAtUTC;
		}

		private const string StatusSubscribed = "subscribed";
		private const string StatusUnsubscribed = "unsubscribed";

		private readonly HttpListener _Listener;
		private readonly Thread _Thread;
		private readonly object _Lock = new object();

		private readonly List<Account> _Accounts = new List<Account>();
		private readonly Dictionary<string, PendingCode> _Codes = new Dictionary<string, PendingCode>();
		private readonly Dictionary<string, DateTime> _AccessTokens = new Dictionary<string, DateTime>();
		private readonly HashSet<string> _RefreshTokens = new HashSet<string>();
		private long _NextID = 1000;

		/// <summary>The client id the server accepts at authorize and token.</summary>
		public string ClientID { get; }

		/// <summary>http://127.0.0.1:port</summary>
		public string BaseURL { get; }

		public string AuthorizationURL { get { return BaseURL + "/oauth2/authorize"; } }

		public string OAuthTokenURL { get { return BaseURL + "/oauth2/token"; } }

		public string ApiURL { get { return BaseURL + "/1.0"; } }

		/// <summary>Entries per page when a request gives no ws.size.</summary>
		public int PageSize { get; set; } = 100;

		/// <summary>Lifetime of the access tokens handed out (sent as expires_in, in seconds).</summary>
		public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(2);

		public AWeberServer(string clientID)
		{
			ClientID = clientID;

			for (int attempt = 0; ; attempt++)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();

				HttpListener listener = new HttpListener();
				listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				try
				{
					listener.Start();
					_Listener = listener;
					BaseURL = "http://127.0.0.1:" + port;
					break;
				}
				catch (HttpListenerException) when (attempt < 5)
				{
					listener.Close();
				}
			}

			_Thread = new Thread(Serve) { IsBackground = true, Name = "AWeberServer" };
			_Thread.Start();
		}

		public void Dispose()
		{
			_Listener.Close();
			_Thread.Join(5000);
		}

		// ---- stored state, set up by the caller (what the user's account on the service holds) ----

		public long AddAccount(string company)
		{
			lock (_Lock)
			{
				Account account = new Account { ID = _NextID++, Company = company };
				_Accounts.Add(account);
				return account.ID;
			}
		}

		public long AddList(long accountID, string name)
		{
			lock (_Lock)
			{
				MailList list = new MailList { ID = _NextID++, Name = name };
				_Accounts.First(a => a.ID == accountID).Lists.Add(list);
				return list.ID;
			}
		}

		public long AddSubscriber(long accountID, long listID, string email, string name, DateTime subscribedAtUTC, bool subscribed = true,
			string city = null, string region = null, string postalCode = null, string country = null)
		{
			lock (_Lock)
			{
				Subscriber s = new Subscriber
				{
					ID = _NextID++, Email = email, Name = name, SubscribedAtUTC = subscribedAtUTC,
					Status = subscribed ? StatusSubscribed : StatusUnsubscribed, UnsubscribedAtUTC = subscribed ? (DateTime?)null : subscribedAtUTC,
					City = city, Region = region, PostalCode = postalCode, Country = country
				};
				FindList(accountID, listID).Subscribers.Add(s);
				return s.ID;
			}
		}

		/// <summary>Lets every access token handed out so far run out, as time would.</summary>
		public void ExpireAccessTokens()
		{
			lock (_Lock)
			{
				foreach (string token in _AccessTokens.Keys.ToList())
				{
					_AccessTokens[token] = DateTime.UtcNow.AddSeconds(-1);
				}
			}
		}

		// ---- HTTP ----

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext ctx;
				try
				{
					ctx = _Listener.GetContext();
				}
				catch (Exception)
				{
					return; // closed
				}

				try
				{
					Handle(ctx);
				}
				catch (Exception e)
				{
					try { Reply(ctx, 500, ApiError(500, "InternalServerError", e.Message)); } catch (Exception) { }
				}
			}
		}

		private void Handle(HttpListenerContext ctx)
		{
			string rawURL = ctx.Request.RawUrl;
			int q = rawURL.IndexOf('?');
			string path = Uri.UnescapeDataString(q < 0 ? rawURL : rawURL.Substring(0, q)).TrimEnd('/');
			Dictionary<string, string> query = ParseForm(q < 0 ? "" : rawURL.Substring(q + 1));
			string method = ctx.Request.HttpMethod.ToUpperInvariant();

			string body;
			using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
			{
				body = reader.ReadToEnd();
			}

			lock (_Lock)
			{
				if (path == "/oauth2/authorize" && method == "GET")
				{
					Authorize(ctx, query);
				}
				else if (path == "/oauth2/token" && method == "POST")
				{
					Token(ctx, ParseForm(body));
				}
				else if (path.StartsWith("/1.0/"))
				{
					Api(ctx, method, path, query, body);
				}
				else
				{
					Reply(ctx, 404, ApiError(404, "NotFoundError", "Resource not found."));
				}
			}
		}

		// The sign-in page: with the user signed in, it shows the code to paste into the program.
		private void Authorize(HttpListenerContext ctx, Dictionary<string, string> query)
		{
			if (Value(query, "client_id") != ClientID)
			{
				ReplyText(ctx, 400, "invalid_client: unknown client_id");
				return;
			}

			string challenge = Value(query, "code_challenge");
			if (Value(query, "code_challenge_method") != "S256" || string.IsNullOrEmpty(challenge))
			{
				ReplyText(ctx, 400, "invalid_request: a code_challenge with code_challenge_method S256 is required");
				return;
			}

			string redirectURI = Value(query, "redirect_uri");
			if (string.IsNullOrEmpty(redirectURI))
			{
				ReplyText(ctx, 400, "invalid_request: redirect_uri is required");
				return;
			}

			string code = NewSecret();
			_Codes[code] = new PendingCode { Challenge = challenge, RedirectURI = redirectURI, ExpiresAtUTC = DateTime.UtcNow.AddMinutes(10) };

			ReplyText(ctx, 200, code);
		}

		private void Token(HttpListenerContext ctx, Dictionary<string, string> form)
		{
			if (Value(form, "client_id") != ClientID)
			{
				Reply(ctx, 401, TokenError("invalid_client", "Unknown client_id."));
				return;
			}

			string grantType = Value(form, "grant_type");

			if (grantType == "authorization_code")
			{
				string code = Value(form, "code") ?? "";
				PendingCode pending;
				if (!_Codes.TryGetValue(code, out pending) || pending.ExpiresAtUTC < DateTime.UtcNow)
				{
					Reply(ctx, 400, TokenError("invalid_grant", "The authorization code is invalid or has expired."));
					return;
				}

				// A code is redeemed once, whatever the outcome.
				_Codes.Remove(code);

				if (Value(form, "redirect_uri") != pending.RedirectURI)
				{
					Reply(ctx, 400, TokenError("invalid_grant", "redirect_uri does not match the authorization request."));
					return;
				}

				string verifier = Value(form, "code_verifier") ?? "";
				if (verifier.Length < 43 || verifier.Length > 128 || Base64Url(SHA256(Encoding.ASCII.GetBytes(verifier))) != pending.Challenge)
				{
					Reply(ctx, 400, TokenError("invalid_grant", "code_verifier does not match the code_challenge."));
					return;
				}

				string refreshToken = NewSecret();
				_RefreshTokens.Add(refreshToken);
				ReplyTokens(ctx, refreshToken);
			}
			else if (grantType == "refresh_token")
			{
				string refreshToken = Value(form, "refresh_token") ?? "";
				if (!_RefreshTokens.Contains(refreshToken))
				{
					Reply(ctx, 400, TokenError("invalid_grant", "The refresh token is invalid."));
					return;
				}

				ReplyTokens(ctx, refreshToken);
			}
			else
			{
				Reply(ctx, 400, TokenError("unsupported_grant_type", "grant_type must be authorization_code or refresh_token."));
			}
		}

		private void ReplyTokens(HttpListenerContext ctx, string refreshToken)
		{
			string accessToken = NewSecret();
			_AccessTokens[accessToken] = DateTime.UtcNow + TokenLifetime;

			JObject json = new JObject();
			json["access_token"] = accessToken;
			json["token_type"] = "bearer";
			json["expires_in"] = (int)TokenLifetime.TotalSeconds;
			json["refresh_token"] = refreshToken;
			Reply(ctx, 200, json);
		}

		private void Api(HttpListenerContext ctx, string method, string path, Dictionary<string, string> query, string body)
		{
			string auth = ctx.Request.Headers["Authorization"] ?? "";
			string token = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : "";
			DateTime expiresAtUTC;
			if (!_AccessTokens.TryGetValue(token, out expiresAtUTC) || expiresAtUTC < DateTime.UtcNow)
			{
				Reply(ctx, 401, TokenError("invalid_token", "The access token is invalid or has expired."));
				return;
			}

			// accounts / {a} / lists / {l} / subscribers / {s}
			string[] parts = path.Substring("/1.0/".Length).Split('/');
			long accountID = 0, listID = 0, subscriberID = 0;
			bool valid = parts[0] == "accounts"
				&& (parts.Length < 2 || long.TryParse(parts[1], out accountID))
				&& (parts.Length < 3 || parts[2] == "lists")
				&& (parts.Length < 4 || long.TryParse(parts[3], out listID))
				&& (parts.Length < 5 || parts[4] == "subscribers")
				&& (parts.Length < 6 || long.TryParse(parts[5], out subscriberID))
				&& parts.Length <= 6;

			Account account = valid && parts.Length >= 2 ? _Accounts.FirstOrDefault(a => a.ID == accountID) : null;
			MailList list = account != null && parts.Length >= 4 ? account.Lists.FirstOrDefault(l => l.ID == listID) : null;

			if (!valid || (parts.Length >= 2 && account == null) || (parts.Length >= 4 && list == null))
			{
				Reply(ctx, 404, ApiError(404, "NotFoundError", "Resource not found."));
			}
			else if (parts.Length == 1 && method == "GET")
			{
				ReplyCollection(ctx, path, query, _Accounts.Select(a => AccountJSON(a)).ToList());
			}
			else if (parts.Length == 3 && method == "GET")
			{
				ReplyCollection(ctx, path, query, account.Lists.Select(l => ListJSON(account, l)).ToList());
			}
			else if (parts.Length == 5 && method == "GET")
			{
				GetSubscribers(ctx, path, query, account, list);
			}
			else if (parts.Length == 5 && method == "POST")
			{
				AddSubscriber(ctx, body, account, list);
			}
			else if ((parts.Length == 5 || parts.Length == 6) && method == "PATCH")
			{
				string email = Value(query, "subscriber_email");
				Subscriber s = parts.Length == 6 ? list.Subscribers.FirstOrDefault(x => x.ID == subscriberID)
					: email != null ? FindByEmail(list, email) : null;
				UpdateSubscriber(ctx, body, account, list, s);
			}
			else
			{
				Reply(ctx, 405, ApiError(405, "MethodNotAllowedError", "Method not allowed."));
			}
		}

		private void GetSubscribers(HttpListenerContext ctx, string path, Dictionary<string, string> query, Account account, MailList list)
		{
			IEnumerable<Subscriber> found = list.Subscribers;
			string op = Value(query, "ws.op");

			if (op == "find")
			{
				string email = Value(query, "email");
				if (email != null)
				{
					found = found.Where(s => string.Equals(s.Email, email, StringComparison.OrdinalIgnoreCase));
				}

				string subscribedAt = Value(query, "subscribed_at");
				if (subscribedAt != null)
				{
					DateTime day;
					if (!DateTime.TryParseExact(subscribedAt, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day))
					{
						Reply(ctx, 400, ApiError(400, "WebServiceError", "subscribed_at: Invalid date, expected YYYY-MM-DD."));
						return;
					}
					// The day is the server's local day, as the program names it.
					found = found.Where(s => s.SubscribedAtUTC.ToLocalTime().Date == day.Date);
				}
			}
			else if (op != null)
			{
				Reply(ctx, 400, ApiError(400, "WebServiceError", "ws.op: Unknown operation."));
				return;
			}

			if (Value(query, "sort_order") == "desc")
			{
				found = found.OrderByDescending(s => s.SubscribedAtUTC).ThenByDescending(s => s.ID);
			}
			else
			{
				found = found.OrderBy(s => s.SubscribedAtUTC).ThenBy(s => s.ID);
			}

			ReplyCollection(ctx, path, query, found.Select(s => SubscriberJSON(account, list, s)).ToList());
		}

		private void AddSubscriber(HttpListenerContext ctx, string body, Account account, MailList list)
		{
			JObject json = ParseBody(ctx, body);
			if (json == null)
			{
				return;
			}

			string email = (string)json["email"];
			if (!IsEmail(email))
			{
				Reply(ctx, 400, ApiError(400, "WebServiceError", "email: Invalid email address."));
				return;
			}

			if (FindByEmail(list, email) != null)
			{
				Reply(ctx, 400, ApiError(400, "WebServiceError", "email: Subscriber already subscribed."));
				return;
			}

			string status = json["status"] != null ? (string)json["status"] : StatusSubscribed;
			if (status != StatusSubscribed && status != StatusUnsubscribed)
			{
				Reply(ctx, 400, ApiError(400, "WebServiceError", "status: Must be 'subscribed' or 'unsubscribed'."));
				return;
			}

			DateTime now = DateTime.UtcNow;
			now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, DateTimeKind.Utc);

			Subscriber s = new Subscriber { ID = _NextID++, Email = email, SubscribedAtUTC = now };
			ApplyFields(s, json);
			SetStatus(s, status);
			list.Subscribers.Add(s);

			// Created: no body, the new subscriber's address in Location.
			ctx.Response.Headers["Location"] = SubscriberLink(account, list, s);
			ReplyEmpty(ctx, 201);
		}

		private void UpdateSubscriber(HttpListenerContext ctx, string body, Account account, MailList list, Subscriber s)
		{
			if (s == null)
			{
				Reply(ctx, 404, ApiError(404, "NotFoundError", "Subscriber not found."));
				return;
			}

			JObject json = ParseBody(ctx, body);
			if (json == null)
			{
				return;
			}

			if (json["email"] != null)
			{
				string email = (string)json["email"];
				if (!IsEmail(email))
				{
					Reply(ctx, 400, ApiError(400, "WebServiceError", "email: Invalid email address."));
					return;
				}

				Subscriber other = FindByEmail(list, email);
				if (other != null && other != s)
				{
					Reply(ctx, 400, ApiError(400, "WebServiceError", "email: Subscriber already subscribed."));
					return;
				}
			}

			string status = json["status"] != null ? (string)json["status"] : null;
			if (status != null && status != StatusSubscribed && status != StatusUnsubscribed)
			{
				Reply(ctx, 400, ApiError(400, "WebServiceError", "status: Must be 'subscribed' or 'unsubscribed'."));
				return;
			}

			// Only a subscribed subscriber can be unsubscribed.
			if (status == StatusUnsubscribed && s.Status != StatusSubscribed)
			{
				Reply(ctx, 400, ApiError(400, "WebServiceError", "You cannot set a Subscriber's status to 'unsubscribed'"));
				return;
			}

			if (json["email"] != null)
			{
				s.Email = (string)json["email"];
			}
			ApplyFields(s, json);
			if (status != null)
			{
				SetStatus(s, status);
			}

			// 209 Content Returned: the changed subscriber.
			Reply(ctx, 209, SubscriberJSON(account, list, s));
		}

		private static void ApplyFields(Subscriber s, JObject json)
		{
			if (json["name"] != null) s.Name = (string)json["name"];
			if (json["city"] != null) s.City = (string)json["city"];
			if (json["region"] != null) s.Region = (string)json["region"];
			if (json["postal_code"] != null) s.PostalCode = (string)json["postal_code"];
			if (json["country"] != null) s.Country = (string)json["country"];
		}

		private static void SetStatus(Subscriber s, string status)
		{
			if (s.Status != status)
			{
				s.Status = status;
				s.UnsubscribedAtUTC = status == StatusUnsubscribed ? DateTime.UtcNow : (DateTime?)null;
			}
		}

		// One page of a collection; the link to the next page is absolute and keeps the request's other parameters.
		private void ReplyCollection(HttpListenerContext ctx, string path, Dictionary<string, string> query, List<JObject> entries)
		{
			int start, size;
			if (!int.TryParse(Value(query, "ws.start"), out start) || start < 0) start = 0;
			if (!int.TryParse(Value(query, "ws.size"), out size) || size <= 0) size = PageSize;

			JObject json = new JObject();
			json["start"] = start;
			json["total_size"] = entries.Count;
			json["entries"] = new JArray(entries.Skip(start).Take(size));

			if (start + size < entries.Count)
			{
				Dictionary<string, string> next = query.Where(p => p.Key != "ws.start" && p.Key != "ws.size").ToDictionary(p => p.Key, p => p.Value);
				next["ws.start"] = (start + size).ToString(CultureInfo.InvariantCulture);
				next["ws.size"] = size.ToString(CultureInfo.InvariantCulture);
				json["next_collection_link"] = BaseURL + path + "?" + string.Join("&", next.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
			}

			Reply(ctx, 200, json);
		}

		private JObject AccountJSON(Account a)
		{
			JObject json = new JObject();
			json["id"] = a.ID;
			json["company"] = a.Company;
			json["self_link"] = ApiURL + "/accounts/" + a.ID;
			json["lists_collection_link"] = ApiURL + "/accounts/" + a.ID + "/lists";
			return json;
		}

		private JObject ListJSON(Account a, MailList l)
		{
			JObject json = new JObject();
			json["id"] = l.ID;
			json["name"] = l.Name;
			json["total_subscribers"] = l.Subscribers.Count;
			json["self_link"] = ApiURL + "/accounts/" + a.ID + "/lists/" + l.ID;
			json["subscribers_collection_link"] = ApiURL + "/accounts/" + a.ID + "/lists/" + l.ID + "/subscribers";
			return json;
		}

		private JObject SubscriberJSON(Account a, MailList l, Subscriber s)
		{
			JObject json = new JObject();
			json["id"] = s.ID;
			json["email"] = s.Email;
			json["name"] = s.Name;
			json["status"] = s.Status;
			json["subscribed_at"] = FormatDate(s.SubscribedAtUTC);
			json["unsubscribed_at"] = s.UnsubscribedAtUTC.HasValue ? FormatDate(s.UnsubscribedAtUTC.Value) : null;
			json["city"] = s.City;
			json["region"] = s.Region;
			json["postal_code"] = s.PostalCode;
			json["country"] = s.Country;
			json["self_link"] = SubscriberLink(a, l, s);
			return json;
		}

		private string SubscriberLink(Account a, MailList l, Subscriber s)
		{
			return ApiURL + "/accounts/" + a.ID + "/lists/" + l.ID + "/subscribers/" + s.ID;
		}

		private static string FormatDate(DateTime utc)
		{
			return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'+00:00'", CultureInfo.InvariantCulture);
		}

		private MailList FindList(long accountID, long listID)
		{
			return _Accounts.First(a => a.ID == accountID).Lists.First(l => l.ID == listID);
		}

		private static Subscriber FindByEmail(MailList list, string email)
		{
			return list.Subscribers.FirstOrDefault(s => string.Equals(s.Email, email, StringComparison.OrdinalIgnoreCase));
		}

		private static bool IsEmail(string email)
		{
			int at = email == null ? -1 : email.IndexOf('@');
			return at > 0 && at < email.Length - 1 && email.IndexOf(' ') < 0;
		}

		private static JObject ParseBody(HttpListenerContext ctx, string body)
		{
			try
			{
				return JObject.Parse(body);
			}
			catch (JsonException)
			{
				Reply(ctx, 400, ApiError(400, "WebServiceError", "The request body is not a JSON object."));
				return null;
			}
		}

		private static JObject ApiError(int status, string type, string message)
		{
			JObject error = new JObject();
			error["status"] = status;
			error["type"] = type;
			error["message"] = message;
			JObject json = new JObject();
			json["error"] = error;
			return json;
		}

		private static JObject TokenError(string error, string description)
		{
			JObject json = new JObject();
			json["error"] = error;
			json["error_description"] = description;
			return json;
		}

		private static void Reply(HttpListenerContext ctx, int status, JObject json)
		{
			Send(ctx, status, "application/json", json.ToString(Formatting.None));
		}

		private static void ReplyText(HttpListenerContext ctx, int status, string text)
		{
			Send(ctx, status, "text/plain", text);
		}

		private static void ReplyEmpty(HttpListenerContext ctx, int status)
		{
			Send(ctx, status, null, "");
		}

		private static void Send(HttpListenerContext ctx, int status, string contentType, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			ctx.Response.StatusCode = status;
			if (status == 209)
			{
				ctx.Response.StatusDescription = "Content Returned";
			}
			if (contentType != null)
			{
				ctx.Response.ContentType = contentType + "; charset=utf-8";
			}
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			ctx.Response.Close();
		}

		// Query strings and form bodies: name=value pairs, '+' for space, %XX escapes.
		private static Dictionary<string, string> ParseForm(string text)
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			foreach (string pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string name = eq < 0 ? pair : pair.Substring(0, eq);
				string value = eq < 0 ? "" : pair.Substring(eq + 1);
				values[Decode(name)] = Decode(value);
			}
			return values;
		}

		private static string Decode(string s)
		{
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}

		private static string Value(Dictionary<string, string> values, string name)
		{
			string value;
			return values.TryGetValue(name, out value) ? value : null;
		}

		private static byte[] SHA256(byte[] data)
		{
			using (SHA256Managed sha = new SHA256Managed())
			{
				return sha.ComputeHash(data);
			}
		}

		private static string Base64Url(byte[] data)
		{
			return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		private static string NewSecret()
		{
			byte[] bytes = new byte[24];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(bytes);
			}
			return Base64Url(bytes);
		}
	}
}
