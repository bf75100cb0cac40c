using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace QuaviRex.Helpers
{
	/// <summary>
	/// Blocking HTTP calls over one shared HttpClient (the program's copy of the AWeber library's
	/// Inet, with one overload per call shape so that null arguments are not ambiguous). A null
	/// post body gives a GET, any other a POST. Failures and timeouts are logged and give null.
	/// </summary>
	public static class Inet
	{
		private const string TAG = "Inet";

		/// <summary>
		/// Pooled connections are recycled every minute so DNS changes are picked up.
		/// </summary>
		private const int CONNECTION_LEASE_TIMEOUT_MS = 60000;

		private static readonly TimeSpan DefaultTimeout = new TimeSpan(0, 0, 100);

		/// <summary>
		/// Infinite, because each request gets its own CancellationTokenSource.
		/// </summary>
		private static readonly HttpClient SharedClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

		/// <summary>
		/// GET of the URL as bytes; null when the request fails. Any HTTP status returns the body.
		/// </summary>
		public static byte[] GetBytes(string sURL, string sContentType)
		{
			Log.d(TAG, "GetBytes() " + sURL);

			HttpResponseMessage response = GetData(sURL, null, sContentType, DefaultTimeout);
			if (response == null)
			{
				Log.d(TAG, "GetBytes() no response");
				return null;
			}

			Task<byte[]> getTask = response.Content.ReadAsByteArrayAsync();
			getTask.Wait();

			Log.d(TAG, "GetBytes() returning (" + response.StatusCode.ToString() + "): " + (getTask.Result != null ? getTask.Result.Length + " bytes" : "null"));
			return getTask.Result;
		}

		/// <summary>
		/// GET of the URL as text; null when the request fails.
		/// </summary>
		public static string GetString(string sURL, string sContentType)
		{
			HttpResponseMessage response;
			return GetString(sURL, null, sContentType, out response, DefaultTimeout);
		}

		/// <summary>
		/// POST of sPost with the given content type (GET when sPost is null). The out response
		/// stays null on failure.
		/// </summary>
		public static string GetString(string sURL, string sPost, string sContentType, out HttpResponseMessage response, TimeSpan timeout)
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

			Log.d(TAG, "GetString() returning (" + response.StatusCode.ToString() + "): " + (getTask.Result ?? "null"));
			return getTask.Result;
		}

		private static void SetConnectionLeaseTimeout(string sURL)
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

		private static HttpResponseMessage GetData(string sURL, string sPost, string sContentType, TimeSpan timeout)
		{
			try
			{
				SetConnectionLeaseTimeout(sURL);

				using (var request = new HttpRequestMessage(sPost != null ? HttpMethod.Post : HttpMethod.Get, sURL))
				using (var cts = new CancellationTokenSource(timeout))
				{
					if (sPost != null)
					{
						request.Content = new StringContent(sPost);
						if (!string.IsNullOrEmpty(sContentType))
						{
							request.Content.Headers.Remove("Content-Type");
							request.Content.Headers.TryAddWithoutValidation("Content-Type", sContentType);
						}
					}

					Task<HttpResponseMessage> task = SharedClient.SendAsync(request, cts.Token);
					task.Wait();
					return task.Result;
				}
			}
			catch (Exception e)
			{
				Log.d(TAG, "GetData()", e);
				return null;
			}
		}

		/// <summary>
		/// Saves the body of a successful GET to the file; false (and no file) otherwise. Allows ten
		/// minutes for the whole transfer.
		/// </summary>
		public static bool DownloadFile(string sURL, string sDestinationFile)
		{
			bool bReturn = false;
			try
			{
				SetConnectionLeaseTimeout(sURL);

				using (var cts = new CancellationTokenSource(TimeSpan.FromMinutes(10)))
				{
					Task<HttpResponseMessage> task = SharedClient.GetAsync(sURL, cts.Token);
					task.Wait();

					if (task.Result.IsSuccessStatusCode)
					{
						Task<Stream> taskStream = task.Result.Content.ReadAsStreamAsync();
						taskStream.Wait();

						using (FileStream fileStream = File.Create(sDestinationFile))
						{
							taskStream.Result.CopyTo(fileStream);
						}
						bReturn = true;
					}
				}
			}
			catch (Exception e)
			{
				Log.d(TAG, "DownloadFile()", e);
			}
			return bReturn;
		}
	}
}
