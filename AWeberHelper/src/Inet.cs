/*
 * Wraps one shared HttpClient in blocking helpers that send a request and hand back the response
 * body as bytes or text. Every public GetBytes and GetString overload fills in defaults (a
 * 100-second timeout, no headers, no verb) and passes down the private GetData chain. That chain
 * turns a byte array or string into HttpContent and ends in the five-argument GetData, which picks
 * the HTTP method, applies headers and waits on SendAsync. A null from GetData means the send
 * threw, timed out or was cancelled. Any completed response, including an error status, is read
 * and returned. DownloadFile uses the same client with its own ten-minute limit, and the
 * ResponseTo helpers only read a response the caller already holds.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.IO;
using System.Net;
using System.Collections.Generic;

namespace AWeberHelper
{
	internal class Inet 
	{
		private const string TAG = "Inet";
		/// <summary>
		/// Given to the URL's ServicePoint in SetConnectionLeaseTimeout, so a pooled connection to
		/// that host is closed after it has been open for 60000 ms instead of living indefinitely.
		/// </summary>
		private const int CONNECTION_LEASE_TIMEOUT_MS = 60000; // 1 minute

		/// <summary>
		/// 100 seconds, used by every overload that takes no timeout argument.
		/// </summary>
		private static TimeSpan DefaultTimeout = new TimeSpan(0, 0, 100);
		/// <summary>
		/// The client's own timeout is infinite, so each request's limit comes only from the
		/// CancellationTokenSource built in GetData or DownloadFile; the one instance is reused by
		/// every call.
		/// </summary>
		private static readonly HttpClient SharedClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

		public static byte[] GetBytes(String sURL, String sContentType)
		{
			// The cast selects the byte[] overload, and a null body later makes the request a GET.
			return GetBytes(sURL, (byte[])null, sContentType);
		}

		public static byte[] GetBytes(String sURL, byte[] cbPost, String sContentType)
		{
			return GetBytes(sURL, cbPost, sContentType, DefaultTimeout);
		}
		/// <summary>
		/// Blocks the calling thread until the response and its body arrive. A 404 body is returned
		/// exactly like a 200 body, and null comes back only when GetData produced no response.
		/// </summary>
		public static byte[] GetBytes(String sURL, byte[] cbPost, String sContentType, TimeSpan timeout)
		{
			Log.d(TAG, "GetBytes() " + sURL);

			HttpResponseMessage msg = GetData(sURL, cbPost, sContentType, timeout);

			if (msg == null)
			{
				Log.d(TAG, "GetBytes() no response");
				return null;
			}

			// An exception while reading the body comes out of Wait as an AggregateException and
			// is not caught here, so it reaches the caller.
			Task<byte[]> getTask = msg.Content.ReadAsByteArrayAsync();
			getTask.Wait();

			if (getTask.Result != null)
				Log.d(TAG, "GetBytes() returning (" + msg.StatusCode.ToString() + "): " + getTask.Result.Length + " bytes");
			else
				Log.d(TAG, "GetBytes() returning (" + msg.StatusCode.ToString() + "): null");

			return getTask.Result;
		}

		public static byte[] GetBytes(String sURL, String sPost, String sContentType)
		{
			HttpResponseMessage msg = null;
			return GetBytes(sURL, sPost, sContentType, out msg);
		}

		/// <summary>
		/// The out parameter lets the caller check the status code; it is null when no response was
		/// obtained.
		/// </summary>
		public static byte[] GetBytes(String sURL, String sPost, String sContentType, out HttpResponseMessage response)
		{
			return GetBytes(sURL, sPost, sContentType, out response, DefaultTimeout);
		}

		public static byte[] GetBytes(String sURL, String sPost, String sContentType, out HttpResponseMessage response, TimeSpan timeout)
		{
			// The post body is appended to the log after a line break only when non-empty, so a
			// GET logs just the URL.
			Log.d(TAG, "GetBytes() " + sURL + ((!string.IsNullOrEmpty(sPost)) ? "\r\n" + sPost : ""));

			response = GetData(sURL, sPost, sContentType, timeout);

			if (response == null)
			{
				Log.d(TAG, "GetBytes() no response");
				return null;
			}

			Task<byte[]> getTask = response.Content.ReadAsByteArrayAsync();
			getTask.Wait();

			if (getTask.Result != null)
				Log.d(TAG, "GetBytes() returning (" + response.StatusCode.ToString() + "): " + getTask.Result.Length + " bytes");
			else
				Log.d(TAG, "GetBytes() returning (" + response.StatusCode.ToString() + "): null");

			return getTask.Result;
		}

		public static String GetString(String sURL, String sContentType)
		{
			return GetString(sURL, (byte[])null, sContentType);
		}
		public static String GetString(String sURL, Dictionary<String, String> headers)
		{
			return GetString(sURL, (String)null, headers);
		}

		public static String GetString(String sURL, byte[] cbPost, String sContentType)
		{
			HttpResponseMessage msg = null;
			return GetString(sURL, cbPost, sContentType, out msg);
		}

		public static String GetString(String sURL, String sPost, String sContentType)
		{
			HttpResponseMessage msg = null;
			return GetString(sURL, sPost, sContentType, out msg);			
		}

		public static String GetString(String sURL, String sPost, Dictionary<String,String> headers)
		{
			HttpResponseMessage msg = null;
			return GetString(sURL, sPost, headers, out msg);
		}


		/// <summary>
		/// sVerb overrides the method choice in GetData, e.g. "PUT" or "DELETE" with the same body
		/// and headers.
		/// </summary>
		public static String GetString(String sURL, String sPost, Dictionary<String,String> headers, String sVerb)
		{
			HttpResponseMessage msg = null;
			return GetString(sURL, sPost, headers, out msg, DefaultTimeout, sVerb);
		}

		public static String GetString(String sURL, byte[] cbPost, String sContentType, out HttpResponseMessage response)
		{
			return GetString(sURL, cbPost, sContentType, out response, DefaultTimeout);
		}

		public static String GetString(String sURL, byte[] cbPost, String sContentType, out HttpResponseMessage response, TimeSpan timeout)
		{
			Log.d(TAG, "GetString() " + sURL);

			response = GetData(sURL, cbPost, sContentType, timeout);

			if (response == null)
			{
				Log.d(TAG, "GetString() no response");
				return null;
			}

			// ReadAsStringAsync decodes using the charset named in the response's Content-Type,
			// unlike the header-dictionary overload below, which always decodes UTF-8.
			Task<string> getTask = response.Content.ReadAsStringAsync();
			getTask.Wait();

			if (getTask.Result != null)
				Log.d(TAG, "GetString() returning (" + response.StatusCode.ToString() + "): " + getTask.Result);
			else
				Log.d(TAG, "GetString() returning (" + response.StatusCode.ToString() + "): null");

			return getTask.Result;
		}

		public static String GetString(String sURL, String sPost, String sContentType, out HttpResponseMessage response)
		{
			return GetString(sURL, sPost, sContentType, out response, DefaultTimeout);
		}

		public static String GetString(String sURL, String sPost, Dictionary<String,String> headers, out HttpResponseMessage response)
		{
			return GetString(sURL, sPost, headers, out response, DefaultTimeout);
		}

		public static String GetString(String sURL, String sPost, String sContentType, out HttpResponseMessage response, TimeSpan timeout)
		{
			Log.d(TAG, "GetString() " + sURL + ((!string.IsNullOrEmpty(sPost)) ? "\r\n" + sPost : ""));

			response = GetData(sURL, sPost, sContentType, timeout);

			if (response == null)
			{
				Log.d(TAG, "GetString() no response");
				return null;
			}

			Task<string> getTask = response.Content.ReadAsStringAsync();
			getTask.Wait();

			if (getTask.Result != null)
				Log.d(TAG, "GetString() returning (" + response.StatusCode.ToString() + "): " + getTask.Result);
			else
				Log.d(TAG, "GetString() returning (" + response.StatusCode.ToString() + "): null");

			return getTask.Result;
		}

		public static String GetString(String sURL, String sPost, Dictionary<String,String> headers, out HttpResponseMessage response, TimeSpan timeout)
		{
			return GetString(sURL, sPost, headers, out response, timeout, null);
		}

		/// <summary>
		/// Here the body's Content-Type can only come from a "Content-Type" entry in headers, and
		/// GetData applies it only because content is non-null. With sPost and sVerb both null the
		/// request is a GET.
		/// </summary>
		public static String GetString(String sURL, String sPost, Dictionary<String,String> headers, out HttpResponseMessage response, TimeSpan timeout, String sVerb)
		{
			Log.d(TAG, "GetString() " + sURL + ((!string.IsNullOrEmpty(sPost)) ? "\r\n" + sPost : ""));

		    HttpContent content = null;
		    if (sPost != null)
		        content = new System.Net.Http.StringContent(sPost);

			response = GetData(sURL, content, headers, timeout, sVerb);

			if (response == null)
			{
				Log.d(TAG, "GetString() no response");
				return null;
			}

			string sReturn = null;
			Task<byte[]> getTask = response.Content.ReadAsByteArrayAsync();
			getTask.Wait();
			if (getTask.Result != null)
			{
				// Decoded as UTF-8 whatever charset the response declares.
				sReturn = System.Text.Encoding.UTF8.GetString(getTask.Result);
			}

			if (sReturn != null)
				Log.d(TAG, "GetString() returning (" + response.StatusCode.ToString() + "): " + sReturn);
			else
				Log.d(TAG, "GetString() returning (" + response.StatusCode.ToString() + "): null");

			return sReturn;
		}

		private static HttpResponseMessage GetData(String sURL, byte[] cbPost, String sContentType)
		{
			return GetData(sURL, cbPost, sContentType, DefaultTimeout);
		}
		private static HttpResponseMessage GetData(String sURL, byte[] cbPost, String sContentType, TimeSpan timeout)
		{
			HttpContent content = null;

			if (cbPost != null)
			{
				content = new ByteArrayContent(cbPost);
				if (!string.IsNullOrEmpty(sContentType))
				{
					// StringContent starts with text/plain; charset=utf-8, and Add would append a
					// second value instead of replacing it, so the old header is removed first.
					// Example: body "a=1" with type application/x-www-form-urlencoded ends with
					// only that type.
					if (content.Headers.Contains("Content-Type"))
						content.Headers.Remove("Content-Type");

					content.Headers.Add("Content-Type", sContentType);
				}
			}

			return GetData(sURL, content, timeout);
		}

		private static HttpResponseMessage GetData(String sURL, String sPost, String sContentType)
		{
			HttpContent content = null;

			if (sPost != null)
			{
				content = new System.Net.Http.StringContent(sPost);
				if (!string.IsNullOrEmpty(sContentType))
				{
					if (content.Headers.Contains("Content-Type"))
						content.Headers.Remove("Content-Type");
				
					content.Headers.Add("Content-Type", sContentType);
				}
			}

			// No timeout parameter here, so this path always uses DefaultTimeout.
			return GetData(sURL, content);
		}

		private static HttpResponseMessage GetData(String sURL, String sPost, Dictionary<String,String> headers, TimeSpan timeout)
		{
			HttpContent content = null;

			if (sPost != null)
			{
				content = new System.Net.Http.StringContent(sPost);			
			}

			return GetData(sURL, content, headers, timeout);
		}

		private static HttpResponseMessage GetData(String sURL, String sPost, String sContentType, TimeSpan timeout)
		{
			HttpContent content = null;

			if (sPost != null)
			{
				content = new System.Net.Http.StringContent(sPost);
				if (!string.IsNullOrEmpty(sContentType))
				{
					if (content.Headers.Contains("Content-Type"))
						content.Headers.Remove("Content-Type");
				
					content.Headers.Add("Content-Type", sContentType);
				}
			}

			return GetData(sURL, content, timeout);
		}

		private static HttpResponseMessage GetData(String sURL, HttpContent content)
		{
			return GetData(sURL, content, DefaultTimeout);
		}

		private static HttpResponseMessage GetData(String sURL, HttpContent content, TimeSpan timeout)
		{
			return GetData(sURL, content, null, timeout);
		}

		private static HttpResponseMessage GetData(String sURL, HttpContent content, Dictionary<String,String> headers, TimeSpan timeout)
		{
			return GetData(sURL, content, headers, timeout, null);
		}

		/// <summary>
		/// A failure, such as a URL that Uri cannot parse, is only logged, leaving the request
		/// itself to decide the outcome.
		/// </summary>
		private static void SetConnectionLeaseTimeout(String sURL)
		{
			try
			{
				ServicePoint servicePoint = ServicePointManager.FindServicePoint(new Uri(sURL));
				servicePoint.ConnectionLeaseTimeout = CONNECTION_LEASE_TIMEOUT_MS;
			}
			catch (Exception e)
			{
				Log.d(TAG, "SetConnectionLeaseTimeout()", e);
			}
		}
		/// <summary>
		/// Every request helper ends here. It returns null on any exception, timeout or unfinished
		/// task, and returns the response otherwise, whatever its status code.
		/// </summary>
		private static HttpResponseMessage GetData(String sURL, HttpContent content, Dictionary<String,String> headers, TimeSpan timeout, String sVerb)
		{
			Task<HttpResponseMessage> task = null;
			try
			{
				SetConnectionLeaseTimeout(sURL);

				HttpMethod method;

				// An explicit verb wins; otherwise a body means POST and no body means GET.
				// Example: "PATCH" with a body sends PATCH, a body with no verb sends POST, and
				// neither sends GET.
				if (!string.IsNullOrWhiteSpace(sVerb))
				{
					method = new HttpMethod(sVerb);
				}
				else if (content != null)
				{
					method = HttpMethod.Post;
				}
				else
				{
					method = HttpMethod.Get;
				}

				// Disposing the request also disposes its content, so an HttpContent passed in
				// cannot be sent a second time.
				using (var request = new HttpRequestMessage(method, sURL))
				{
					// The token cancels after timeout; the cancellation leaves Wait as an
					// exception, which the catch below turns into null.
					using (var cts = new CancellationTokenSource(timeout))
					{
						if (content != null)
							request.Content = content;

						if (headers != null)
						{
							foreach (String sKey in headers.Keys)
							{
								// Content-Type belongs to the content headers, so it is set on the
								// body and silently dropped when there is no body. Placing it in
								// request.Headers would be rejected.
								if (sKey.Equals("Content-Type", StringComparison.InvariantCultureIgnoreCase))
								{
									if (request.Content != null)
										request.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(headers[sKey]);
								}
								else if (sKey.Equals("Authorization", StringComparison.InvariantCultureIgnoreCase))
								{
									String sAuth = headers[sKey];
									// Splits at the first space: "Bearer abc123" gives scheme
									// "Bearer" and parameter "abc123"; a value with no space
									// becomes the scheme alone.
									if (sAuth != null && sAuth.IndexOf(" ") >= 0)
									{
										int iPos = sAuth.IndexOf(" ");
										String sAuthScheme = sAuth.Substring(0, iPos).Trim();
										String sAuthToken = sAuth.Substring(iPos+1).Trim();
										request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(sAuthScheme, sAuthToken);
									}
									else
									{
										request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(sAuth);
									}
								}
								else
								{
									request.Headers.Add(sKey, headers[sKey]);
								}
							}
						}

						// With the default completion option the body is buffered before the task
						// completes, so callers can still read Content after the request is
						// disposed.
						task = SharedClient.SendAsync(request,cts.Token);
						task.Wait();
					}
				}
			}
			catch (Exception e)
			{
				// Bad URL, header parse error, network failure or timeout all end here as a logged
				// null.
				Log.d(TAG, "GetInetData()", e);
			    return null;
            }

			if (task == null || !task.IsCompleted || task.IsFaulted || task.IsCanceled)
				return null;
			else
				return (task.Result);
		}


		/// <summary>
		/// Returns true only after a success-status body has been fully copied. A non-success
		/// status returns false without creating the file, and any exception is logged and also
		/// gives false. File.Create overwrites an existing file.
		/// </summary>
		public static bool DownloadFile(String sURL, String sDestinationFile)
		{
			bool bReturn = false;

			Task<HttpResponseMessage> task = null;
			Task<Stream> taskStream = null;
			try
			{
				SetConnectionLeaseTimeout(sURL);

				// Ten minutes, independent of DefaultTimeout and not adjustable by the caller.
				using (var cts = new CancellationTokenSource(TimeSpan.FromMinutes(10)))
				{
					task = SharedClient.GetAsync(sURL,cts.Token);
					task.Wait();

					if (task.Result.IsSuccessStatusCode)
					{
						taskStream = task.Result.Content.ReadAsStreamAsync();
						taskStream.Wait();

						using (FileStream fileStream = System.IO.File.Create(sDestinationFile))
						{
							taskStream.Result.Seek(0, SeekOrigin.Begin);
							taskStream.Result.CopyTo(fileStream);
							fileStream.Close();

							bReturn = true;
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.d(TAG, "DownloadFile()", e);
			}

			return bReturn;
		}

		/// <summary>
		/// Blocking read of a response the caller already holds, for example the out parameter of
		/// GetString; it decodes with the response's declared charset.
		/// </summary>
		public static String ResponseToString(HttpResponseMessage response)
		{
			Task<String> contentTask = response.Content.ReadAsStringAsync();
			contentTask.Wait();
			return contentTask.Result;
		}

		public static byte[] ResponseToBytes(HttpResponseMessage response)
		{
			Task<byte[]> contentTask = response.Content.ReadAsByteArrayAsync();
			contentTask.Wait();
			return contentTask.Result;
		}

	}
}
