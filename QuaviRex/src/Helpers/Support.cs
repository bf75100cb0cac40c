/*
 * Looks up, downloads and launches installer updates for two products, here called DPC and CL, and
 * packs local data files into a support zip before opening an email to support. Update checks send
 * a product code and build number to a check-in endpoint, store the returned messages and build in
 * App.Prefs, and report whether that build is newer than the running one. The window-facing entry
 * points run network or file work with Task.Run and finish in a continuation on the caller's
 * synchronization context, while a modal DialogDelayBox blocks until that continuation closes it.
 * Installer URLs and file names are worked out from Product.DPCVersion and
 * Registration.ProductCode each time a property is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.Win32;
using QuaviRex.Dialogs;

namespace QuaviRex.Helpers
{
	/// <summary>
	/// Every member is static; the only mutable state is the flag guarding automatic checks plus
	/// the values the methods write into App.Prefs.
	/// </summary>
	public class Support
	{
		// URLs

		// web site locations
		public const string CONTACT_SUPPORT_URL = @"https://www.office-app.example/support.html";

		// classroom video locations
		public const string CLASSROOM_URL = @"https://www.sync-vendor.example/support/kb/DejaOffice_PC_CRM_Sync_Setup_Guide";

		// Rate Us URL
		public const string RATE_US_URL = @"https://www.sync-vendor.example/reviews/";

		// other
		public const string FEEDBACK_EMAIL = "feedback@office-app.example";
		public const string SUPPORT_PHONE = "(555)010-0199";

		// support email
		public const string SUPPORT_EMAIL = "support@sync-vendor.example";

		// setup guide URL
		public const string SETUP_GUIDE_URL = @"https://www.sync-vendor.example/support/kb/DejaOffice_PC_CRM_Sync_Setup_Guide";

		// available guides URL
		public const string GUIDE_AND_FEATURES_URL = @"https://www.sync-vendor.example/support/kb/DejaOffice_PC_CRM_-_Guides_and_Features";

		// forum URLs
		public const string FORUM_URL = @"https://www.office-app.example/forums/";

		// CRM styles URL
		public const string CRM_STYLES_URL = @"https://www.sync-vendor.example/support/kb/Using_DejaOffice_PC_CRM_with_Act!,_GoldMine,_Outlook_and_Franklin_Covey_Style";

		// downloads URL
		public const string DOWNLOAD_SYNC_URL = @"https://www.sync-vendor.example/downloads/";

		// updates page URL
		public const string UPDATE_SYNC_URL = @"https://www.sync-vendor.example/downloads/updates.html";

		// version 1.0 setup files URLs
		public const string DOWNLOAD_INSTALLER_BETA_URL_10 = @"https://www.sync-vendor.example/files/special/beta/dpc_beta.exe";
		public const string DOWNLOAD_INSTALLER_DPCS_URL_10 = @"https://www.sync-vendor.example/downloads/files/dpcs10setup.exe";
		public const string DOWNLOAD_INSTALLER_DPCO_URL_10 = @"https://www.sync-vendor.example/downloads/files/dpco10setup.exe";
		public const string DOWNLOAD_INSTALLER_DPCX_URL_10 = @"https://www.sync-vendor.example/downloads/files/dpcx10setup.exe";
		public const string DOWNLOAD_INSTALLER_DPCP_URL_10 = @"https://www.sync-vendor.example/downloads/files/dpcp10setup.exe";
		public const string DOWNLOAD_INSTALLER_DPCG_URL_10 = @"https://www.sync-vendor.example/downloads/files/dpcg10setup.exe";

		// version 2.0 setup files URLs
		public const string DOWNLOAD_INSTALLER_BETA_URL_20 = @"https://www.sync-vendor.example/files/special/beta/dpc20_beta.exe";
		public const string DOWNLOAD_INSTALLER_DPCS_URL_20 = @"https://www.sync-vendor.example/downloads/files/dpcs20setup.exe";
		public const string DOWNLOAD_INSTALLER_DPCO_URL_20 = @"https://www.sync-vendor.example/downloads/files/dpco20setup.exe";
		public const string DOWNLOAD_INSTALLER_DPCX_URL_20 = @"https://www.sync-vendor.example/downloads/files/dpcx20setup.exe";
		public const string DOWNLOAD_INSTALLER_DPCP_URL_20 = @"https://www.sync-vendor.example/downloads/files/dpcp20setup.exe";
		public const string DOWNLOAD_INSTALLER_DPCG_URL_20 = @"https://www.sync-vendor.example/downloads/files/dpcg20setup.exe";

		// BradaVex Express standard URLs
		public const string DOWNLOAD_CL9_INSTALLER_EXPRESS_URL = @"https://www.sync-vendor.example/downloads/files/sellaza90setup.exe";
		public const string DOWNLOAD_CL10_INSTALLER_EXPRESS_URL = @"https://www.sync-vendor.example/downloads/files/sellaza10setup.exe";
		public const string DOWNLOAD_CL11_INSTALLER_EXPRESS_URL = @"https://www.sync-vendor.example/downloads/files/sellaza11setup.exe";

		// Product check-in URL
		private const string PRODUCT_CHECKIN_URL = @"https://sync.cloud-checkin.example/inhouse/productCheckin.php";

		/// <summary>
		/// Tag passed to every Log call in this class.
		/// </summary>
		private const string TAG = "Support";

		/// <summary>
		/// 0 when idle and 1 while CheckForUpdatesAuto has a background check in flight; it is only
		/// read and written through Interlocked, so two threads cannot both claim it.
		/// </summary>
		private static int _autoUpdateCheckRunning;

		/// <summary>
		/// Timeout handed to Inet.GetString for each check-in request.
		/// </summary>
		private static readonly TimeSpan UPDATE_CHECK_TIMEOUT = TimeSpan.FromSeconds(15);

		// Update codes
		private const string UPDATE_CODE_DPC = "dpc";
		/// <summary>
		/// These are sent as the code query value, and CheckForUpdatesCL and CheckForUpdatesDPC
		/// pick among them from the product version and mode.
		/// </summary>
		private const string UPDATE_CODE_CL9 = "CL9";
		private const string UPDATE_CODE_CL = "CL10";        // CL10+
		private const string UPDATE_CODE_DPC2 = "dpc2";
		private const string UPDATE_CODE_LIVEDESKCAL = "LDC";

		/// <summary>
		/// Each of the six installer URL properties returns the version 2.0 file when
		/// Product.DPCVersion is 2 or higher and the 1.0 file otherwise, e.g. version 1 gives the
		/// 10 setup file and version 3 the 20 one.
		/// </summary>
		public static string DOWNLOAD_INSTALLER_BETA_URL
		{
			get
			{
				if (Product.DPCVersion >= 2)
					return DOWNLOAD_INSTALLER_BETA_URL_20;
				else
					return DOWNLOAD_INSTALLER_BETA_URL_10;
			}
		}

		public static string DOWNLOAD_INSTALLER_DPCS_URL
		{
			get
			{
				if (Product.DPCVersion >= 2)
					return DOWNLOAD_INSTALLER_DPCS_URL_20;
				else
					return DOWNLOAD_INSTALLER_DPCS_URL_10;
			}
		}

		public static string DOWNLOAD_INSTALLER_DPCO_URL
		{
			get
			{
				if (Product.DPCVersion >= 2)
					return DOWNLOAD_INSTALLER_DPCO_URL_20;
				else
					return DOWNLOAD_INSTALLER_DPCO_URL_10;
			}
		}

		public static string DOWNLOAD_INSTALLER_DPCX_URL
		{
			get
			{
				if (Product.DPCVersion >= 2)
					return DOWNLOAD_INSTALLER_DPCX_URL_20;
				else
					return DOWNLOAD_INSTALLER_DPCX_URL_10;
			}
		}

		public static string DOWNLOAD_INSTALLER_DPCP_URL
		{
			get
			{
				if (Product.DPCVersion >= 2)
					return DOWNLOAD_INSTALLER_DPCP_URL_20;
				else
					return DOWNLOAD_INSTALLER_DPCP_URL_10;
			}
		}

		public static string DOWNLOAD_INSTALLER_DPCG_URL
		{
			get
			{
				if (Product.DPCVersion >= 2)
					return DOWNLOAD_INSTALLER_DPCG_URL_20;
				else
					return DOWNLOAD_INSTALLER_DPCG_URL_10;
			}
		}

		/// <summary>
		/// Maps Registration.ProductCode to its installer URL; any other code, null included, falls
		/// to the default DPCS installer, so the result is never null.
		/// </summary>
		private static string DOWNLOAD_INSTALLER_URL
		{
			get
			{
				var sUrl = (string)null;

				switch (Registration.ProductCode)
				{
					case "DPCS": sUrl = DOWNLOAD_INSTALLER_DPCS_URL; break;
					case "DPCO": sUrl = DOWNLOAD_INSTALLER_DPCO_URL; break;
					case "DPCX": sUrl = DOWNLOAD_INSTALLER_DPCX_URL; break;
					case "DPCP": sUrl = DOWNLOAD_INSTALLER_DPCP_URL; break;
					case "DPCG": sUrl = DOWNLOAD_INSTALLER_DPCG_URL; break;
					default: sUrl = DOWNLOAD_INSTALLER_DPCS_URL; break;
				}

				return sUrl;
			}
		}

		/// <summary>
		/// Always the CL10 express installer, whatever CL build is installed, which matches
		/// CheckForUpdatesCL reporting against CL10.
		/// </summary>
		private static string DOWNLOAD_CL_INSTALLER_URL
		{
			get
			{
				return DOWNLOAD_CL10_INSTALLER_EXPRESS_URL;
			}
		}

		/// <summary>
		/// File name part of the installer URL, used as the local name of the download inside
		/// App.DownloadedUpdatesPath.
		/// </summary>
		private static string DOWNLOAD_INSTALLER_FILENAME
		{
			get
			{
				return FileNameFromUrl(DOWNLOAD_INSTALLER_URL);
			}
		}

		private static string DOWNLOAD_CL_INSTALLER_FILENAME
		{
			get
			{
				return FileNameFromUrl(DOWNLOAD_CL_INSTALLER_URL);
			}
		}

		/// <summary>
		/// Reads the CL purchase date stored as an eight-character yyyyMMdd string in the current
		/// user's registry key, e.g. "20210315" gives 15 March 2021 at local midnight. Missing,
		/// wrong-length or unparsable values, or a year of 1900 or less, give DateTime.MinValue. A
		/// month or day that parses but is out of range, such as "20211340", passes the check and
		/// makes the DateTime constructor throw.
		/// </summary>
		private static DateTime PurchaseDateForCL
		{
			get
			{
				var purchaseDate = DateTime.MinValue;

				var sPurchaseDate = RegistryHelper.GetString(Registry.CurrentUser, Product.RegistryAppPathCL, "Purchase Date", null);
				if (!string.IsNullOrWhiteSpace(sPurchaseDate) && sPurchaseDate.Length == 8)
				{
					var year = 0; var month = 0; var day = 0;
					int.TryParse(sPurchaseDate.Substring(0, 4), out year);
					int.TryParse(sPurchaseDate.Substring(4, 2), out month);
					int.TryParse(sPurchaseDate.Substring(6, 2), out day);

					if (year > 1900 && month > 0 && day > 0)
					{
						// "yyyy, m, d" needs a local DateTimeKind else it returns UTC when run from VB.NET dll (works fine in standard .NET Framework though)
						purchaseDate = new DateTime(year, month, day, 0, 0, 0, 0, DateTimeKind.Local);
					}
				}

				return purchaseDate;
			}
		}

		/// <summary>
		/// Fixed cut-off date, built with a local kind for the same reason as the purchase date.
		/// </summary>
		private static DateTime MinDateForCL9ToCL10Upgrade
		{
			get
			{
				// "yyyy, m, d" needs a local DateTimeKind else it returns UTC when run from VB.NET dll (works fine in standard .NET Framework though)
				return new DateTime(2021, 3, 1, 0, 0, 0, 0, DateTimeKind.Local);
			}
		}

		/// <summary>
		/// Constant true, so CheckForUpdatesCL always reports build 10000 under the CL10 code and
		/// its CL9 branch is not taken while this holds.
		/// </summary>
		public static bool IsCL9ToCL10FreeUpgradeAvailable
		{
			get
			{
				return true;
			}
		}

		// Private methods

		private static string FileNameFromUrl(string sUrl)
		{
			// Finds the last ".exe", ignoring case, then walks left to the nearest slash,
			// backslash or '=' and returns everything after it, e.g.
			// "/downloads/files/dpcs20setup.exe" gives "dpcs20setup.exe". Returns null when there
			// is no ".exe" or no delimiter before it, and any text after ".exe" stays in the name.
			var sFileName = (string)null;

			var iPos = sUrl.LastIndexOf(".exe", StringComparison.InvariantCultureIgnoreCase);
			if (iPos >= 0)
			{
				// Walk backward until we hit the directory delimiter
				for (; iPos >= 0; iPos--)
				{
					if (sUrl[iPos] == '\\' || sUrl[iPos] == '/' || sUrl[iPos] == '=')
					{
						sFileName = sUrl.Substring(iPos + 1);
						break;
					}
				}
			}

			return sFileName;
		}

		// Public methods

		public static void CheckForUpdatesAuto(int iWaitMilliseconds = 0, Action onComplete = null)
		{
			// Prevent multiple concurrent checks
			if (Interlocked.CompareExchange(ref _autoUpdateCheckRunning, 1, 0) != 0)
			{
				// Another call already swapped the flag from 0 to 1, so this one returns at once
				// without running a check or calling onComplete.
				Log.d(TAG, "CheckForUpdatesAuto() skipped, a check is already running");
				return;
			}

			// TaskScheduler.FromCurrentSynchronizationContext below is evaluated during this call,
			// so the caller must be on a thread with a synchronization context, such as the WPF UI
			// thread, which is where onComplete then runs.
			Log.d(TAG, "CheckForUpdatesAuto() START");

			// The delay and network work run on a thread-pool thread; the flag is cleared in
			// finally before the continuation starts, so a new automatic check can begin even
			// before onComplete has run.
			Task.Run(() =>
			{
				try
				{
					// A positive delay postpones the check, e.g. 5000 sleeps five seconds on the
					// pool thread; zero or negative skips the wait.
					if (iWaitMilliseconds > 0)
						Thread.Sleep(iWaitMilliseconds);

					CheckForUpdates();
				}
				catch (Exception ex)
				{
					Log.e(TAG, "CheckForUpdatesAuto()", ex);
				}
				finally
				{
					Interlocked.Exchange(ref _autoUpdateCheckRunning, 0);
				}
			}).ContinueWith(t =>
			{
				// The task body already catches its exceptions, so this only logs something that
				// escapes them.
				if (t.IsFaulted)
					Log.e(TAG, "CheckForUpdatesAuto() continuation", t.Exception);

				// Tell the owner "the check is done" so it can refresh its UI.
				// Runs on the UI thread via the scheduler below.
				try
				{
					// An exception thrown by onComplete is logged here rather than faulting the
					// continuation.
					onComplete?.Invoke();
				}
				catch (Exception ex)
				{
					Log.e(TAG, "CheckForUpdatesAuto() onComplete", ex);
				}

				Log.d(TAG, "CheckForUpdatesAuto() END");

			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		// Synchronous, because it's called from a background thread already
		public static bool CheckForUpdates()
		{
			// Don't share results since this is run for 2 products - one may have an update other may not

			bool bUpdateCL = false;
			bool bUpdateDPC = false;

			bool bRet = false;

			Log.d(TAG, "CheckForUpdates() START");

			// Both checks always run, CL first and then DPC, because each one stores its own
			// messages and build in App.Prefs; the result is true if either found a newer build.
			if (CheckForUpdatesCL())
				bUpdateCL = true;

			if (CheckForUpdatesDPC())
				bUpdateDPC = true;

			if (bUpdateCL || bUpdateDPC)
				bRet = true;

			Log.d(TAG, "CheckForUpdates() END (" + bRet.ToString() + ")");

			return bRet;
		}

		/// <summary>
		/// Returns false without asking for DPC version 2 or later and in LiveDeskCal mode; that
		/// early return sits inside try, so UpdateLastCheckCL is still stamped. Otherwise returns
		/// true when the reported CL build exceeds App.BradaVexBuildNumber, and logs and returns
		/// false on any exception.
		/// </summary>
		public static bool CheckForUpdatesCL()
		{
			var bRet = false;

			try
			{
				if (Product.DPCVersion >= 2 || Product.IsLiveDeskCal)
				{
					// No CL in LiveDeskCal mode (switch app is deprecated), or in DPC v2.0+
					return false;
				}

				var result = (CheckForUpdatesResult)null;
				var iVersionNumber = App.BradaVexBuildNumber;
				var sUpdateCode = UPDATE_CODE_CL;

				// With the upgrade flag set, the request claims build 10000, e.g. an installed
				// 9500 is sent as 10000, but the comparison below still uses the real build, so a
				// reply of 10020 gives true against 9500.
				if (IsCL9ToCL10FreeUpgradeAvailable)
				{
					// FORCE CL user to CL 10! No more 32 bit.
					iVersionNumber = 10000;
				}
				else if (iVersionNumber >= 9000 && iVersionNumber < 10000)
				{
					// CL 9 special treatment
					sUpdateCode = UPDATE_CODE_CL9;
				}

				result = CheckForUpdates(sUpdateCode, iVersionNumber);
				if (result != null)
				{
					// Messages and build are saved even when the build is not newer, so these
					// prefs hold the last successful reply.
					App.Prefs.App.UpdateSMessageCL = result.SMessage;
					App.Prefs.App.UpdateUMessageCL = result.UMessage;
					App.Prefs.App.UpdateBuildCL = result.Build;

					if (App.Prefs.App.UpdateBuildCL > App.BradaVexBuildNumber)
						bRet = true;
				}
			}
			catch (Exception ex)
			{
				Log.e(TAG, "CheckForUpdatesCL()", ex);
			}
			finally
			{
				// Stamped in UTC whether the check succeeded, failed or got no result.
				App.Prefs.App.UpdateLastCheckCL = DateTime.UtcNow;
			}

			Log.d(TAG, "CheckForUpdatesCL() returning " + bRet.ToString());

			return bRet;
		}

		/// <summary>
		/// Code is "dpc" by default, "dpc2" for DPC version 2 or later, and "LDC" in LiveDeskCal
		/// mode, which wins because it is tested last. Sends App.BuildNumber and returns true when
		/// the reported build is larger; exceptions are logged and give false, and
		/// UpdateLastCheckDPC is stamped in UTC either way.
		/// </summary>
		public static bool CheckForUpdatesDPC()
		{
			var bRet = false;
			var result = (CheckForUpdatesResult)null;
			var sUpdateCode = UPDATE_CODE_DPC;

			try
			{
				if (Product.DPCVersion >= 2)
					sUpdateCode = UPDATE_CODE_DPC2;

				if (Product.IsLiveDeskCal)
					sUpdateCode = UPDATE_CODE_LIVEDESKCAL;

				result = CheckForUpdates(sUpdateCode, App.BuildNumber);
				if (result != null)
				{
					App.Prefs.App.UpdateSMessageDPC = result.SMessage;
					App.Prefs.App.UpdateUMessageDPC = result.UMessage;
					App.Prefs.App.UpdateBuildDPC = result.Build;

					if (App.Prefs.App.UpdateBuildDPC > App.BuildNumber)
						bRet = true;
				}
			}
			catch (Exception ex)
			{
				Log.e(TAG, "CheckForUpdatesDPC()", ex);
			}
			finally
			{
				App.Prefs.App.UpdateLastCheckDPC = DateTime.UtcNow;
			}

			Log.d(TAG, "CheckForUpdatesDPC() returning " + bRet.ToString());

			return bRet;
		}

		/// <summary>
		/// Holds the check-in reply keys smessage, umessage and build; callers store the messages
		/// and compare Build with the installed build.
		/// </summary>
		public class CheckForUpdatesResult
		{
			public string SMessage;
			public string UMessage;
			public long Build;
		}

		/// <summary>
		/// Returns null for a null or empty code, a missing or non-success HTTP response, or an
		/// empty body. A build of 0 is replaced by App.BradaVexBuildNumber, and the query is code
		/// then build, e.g. "dpc2" and 1234 append "?code=dpc2&amp;build=1234".
		/// </summary>
		private static CheckForUpdatesResult CheckForUpdates(string sCode, int iCLVersionNumber = 0)
		{
			if (string.IsNullOrEmpty(sCode))
				return null;

			var result = (CheckForUpdatesResult)null;
			var bSuccess = false;
			var sUrl = (string)null;
			var sRet = (string)null;
			var json = (JObject)null;
			var response = (HttpResponseMessage)null;

			if (iCLVersionNumber == 0)
				iCLVersionNumber = App.BradaVexBuildNumber;

			Log.d(TAG, "CheckForUpdates(" + sCode + ") START");

			sUrl = PRODUCT_CHECKIN_URL;
			sUrl += "?code=" + sCode;
			sUrl += "&build=" + iCLVersionNumber.ToString();

			sRet = Inet.GetString(sUrl, null, null, out response, UPDATE_CHECK_TIMEOUT);
			if (response != null && response.IsSuccessStatusCode)
			{
				if (!string.IsNullOrEmpty(sRet))
				{
					// JObject.Parse throws on malformed text, and a missing key leaves a null
					// token whose ToObject call throws; both escape this method and are caught by
					// the public callers.
					json = JObject.Parse(sRet);
					if (json != null)
					{
						result = new CheckForUpdatesResult();
						result.SMessage = json["smessage"].ToObject<string>();
						result.UMessage = json["umessage"].ToObject<string>();
						result.Build = json["build"].ToObject<long>();

						bSuccess = true;
					}
					else
						Log.d(TAG, "CheckForUpdates() Invalid json", true);
				}
				else
					Log.d(TAG, "CheckForUpdates() Invalid response string");
			}
			else
				Log.d(TAG, "CheckForUpdates() Invalid inet response: " + (response == null ? "(none)" : response.StatusCode.ToString()), true);

			Log.d(TAG, "CheckForUpdates(" + sCode + ") END");

			if (!bSuccess)
				result = null;

			return result;
		}

		/// <summary>
		/// Creates the download folder if needed, deletes any earlier copy of the CL10 installer,
		/// then downloads it again. On success sFile holds the local path and the result is true;
		/// otherwise sFile is null and the result false.
		/// </summary>
		private static bool DownloadUpdateCL(out string sFile)
		{
			Log.d(TAG, "DownloadUpdateCL()");

			var bRet = false;
			var sFolder = App.DownloadedUpdatesPath;

			// Make sure temp directory exists
			if (!Directory.Exists(sFolder))
			{
				Directory.CreateDirectory(sFolder);
			}

			// Make sure we start out in a clean state
			var sDownloadedFile = Path.Combine(sFolder, DOWNLOAD_CL_INSTALLER_FILENAME);
			// Removing the old copy first means a leftover file from an earlier run is never taken
			// for this download.
			if (File.Exists(sDownloadedFile))
			{
				File.Delete(sDownloadedFile);
			}

			if (Inet.DownloadFile(DOWNLOAD_CL_INSTALLER_URL, sDownloadedFile))
			{
				bRet = true;

				sFile = sDownloadedFile;
			}
			else
				sFile = null;

			return bRet;
		}

		/// <summary>
		/// Same steps as the CL download, but the URL and file name come from
		/// DOWNLOAD_INSTALLER_URL, so they follow Registration.ProductCode and Product.DPCVersion
		/// at the moment of the call.
		/// </summary>
		private static bool DownloadUpdateDPC(out string sFile)
		{
			Log.d(TAG, "DownloadUpdateDPC()");

			var bRet = false;
			var sFolder = App.DownloadedUpdatesPath;

			// Make sure temp directory exists
			if (!Directory.Exists(sFolder))
				Directory.CreateDirectory(sFolder);

			// Make sure we start out in a clean state
			var sDownloadedFile = Path.Combine(sFolder, DOWNLOAD_INSTALLER_FILENAME);
			if (File.Exists(sDownloadedFile))
				File.Delete(sDownloadedFile);

			Log.d(TAG, "DownloadUpdateDPC() Downloading \"" + DOWNLOAD_INSTALLER_URL + "\" to \"" + sDownloadedFile + "\"");

			if (Inet.DownloadFile(DOWNLOAD_INSTALLER_URL, sDownloadedFile))
			{
				bRet = true;
				sFile = sDownloadedFile;
			}
			else
				sFile = null;

			return bRet;
		}

		/// <summary>
		/// Shows a modal checking box, runs CheckForUpdates on a pool thread, then closes the box
		/// and prompts in a continuation on the caller's context. A newer DPC build wins; only when
		/// there is none, and DPC is below version 2, is a CL build newer than SyncHelper.Version
		/// offered. At most one update prompt appears, and Yes starts the matching download flow.
		/// </summary>
		public static void CheckForAndDownloadUpdates(Window window)
		{
			// When called on the UI thread, the continuation is queued to that same context and
			// can only run once ShowDialog starts pumping messages, so Close never comes before
			// the box is shown.
			var delay = new DialogDelayBox(App.GetString("CheckingForUpdates"), window);

			Task.Run(() =>
			{
				return CheckForUpdates();
			}).ContinueWith((T) =>
			{
				delay.Close();

				// T.Result has result

				if (T.Result)
				{
					if (App.Prefs.App.UpdateBuildDPC > App.BuildNumber)
					{
						if (DialogPrompt.Show(
							App.GetString("UpdateAvailable", App.GetString("AppName")) + "\r\n\r\n" +
							App.GetString("DownloadNow"), DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes)
						{
							DownloadUpdateForDPC(window);
						}
					}
					else if (Product.DPCVersion < 2 && App.Prefs.App.UpdateBuildCL > SyncHelper.Version)
					{
						if (DialogPrompt.Show(
							App.GetString("UpdateAvailable", App.GetString("AppNameBradaVex")) + "\r\n\r\n" +
							App.GetString("DownloadNow"), DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes)
						{
							DownloadUpdateForCL(window);
						}
					}
				}
				else
				{
					DialogPrompt.Show(
						App.GetString("NoUpdatesAvailable", App.GetString("AppName")),
						DialogPrompt.PromptType.OK);
				}

			}, TaskScheduler.FromCurrentSynchronizationContext());

			// Shows modal, so wait until all of above code has run
			delay.ShowDialog();
		}

		/// <summary>
		/// Downloads the product installer on a pool thread, then closes the box and starts the
		/// downloaded file with Process.Start. sFile is captured by the lambda and written on the
		/// pool thread, but read only after that task has finished. A failed download just closes
		/// the box.
		/// </summary>
		public static void DownloadUpdateForDPC(Window window)
		{
			Log.d(TAG, "DownloadUpdateForDPC()");

			var delay = new DialogDelayBox(App.GetString("DownloadingUpdate"), window);
			var sFile = (string)null;

			Task.Run(() =>
			{
				return DownloadUpdateDPC(out sFile);
			}).ContinueWith((T) =>
			{
				delay.Close();

				// T.Result has result

				if (T.Result)
				{
					Log.d(TAG, "DownloadUpdateForDPC() Running install");

					Process.Start(sFile);
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());

			// Shows modal, so wait until all of above code has run
			delay.ShowDialog();
		}

		/// <summary>
		/// Same flow for the CL10 installer, except that a failed download is logged and a
		/// DownloadFailed prompt is shown.
		/// </summary>
		public static void DownloadUpdateForCL(Window window)
		{
			Log.d(TAG, "DownloadUpdateForCL()");

			var delay = new DialogDelayBox(App.GetString("DownloadingUpdate"), window);
			var sFile = (string)null;

			Task.Run(() =>
			{
				return DownloadUpdateCL(out sFile);
			}).ContinueWith((T) =>
			{
				delay.Close();

				// T.Result has result

				if (T.Result)
				{
					Log.d(TAG, "DownloadUpdateForCL() Running install (" + sFile + ")");

					Process.Start(sFile);
				}
				else
				{
					Log.d(TAG, "DownloadUpdateForCL() Failed");

					DialogPrompt.Show(
						App.GetString("DownloadFailed"),
						DialogPrompt.PromptType.OK);
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());

			// Shows modal, so wait until all of above code has run
			delay.ShowDialog();
		}

		/// <summary>
		/// Gathers the chosen files into a zip in a Support Files folder under App.AppDataPath.
		/// Then it opens an email addressed to SUPPORT_EMAIL with a prefilled body, and opens that
		/// folder so the user can attach the zip by hand. If any file fails to copy, the zip is
		/// renamed with a (Partial) suffix.
		/// </summary>
		public static void SendSupportEmail(bool bIncludeLog, bool bIncludeDejaOfficeData, bool bIncludeBradaVexData)
		{
			Log.d(TAG, "SendSupportEmail(Logs=" + bIncludeLog.ToString() + ", DejaOfficeData=" + bIncludeDejaOfficeData.ToString() + ", CLData=" + bIncludeBradaVexData.ToString() + ")");

			var sDPCAppName = App.GetString("AppNameShort");
			var sFolder = Path.Combine(App.AppDataPath, "Support Files");
			var sZipFile = Path.Combine(sFolder, sDPCAppName + " Support.zip");
			var sZipFilePartial = Path.Combine(sFolder, sDPCAppName + " Support (Partial).zip");
			var sDPCFiles = new List<string>();
			var sCLFiles = new List<string>();
			var sMessage = (string)null;
			var iAddFileErrors = 0;
			// Decides which CL data folder is searched below.
			var bInDPCMode = (SyncHelper.SyncMode == SyncHelper.SyncModeOption.DejaOffice);
			var sCLFolder = (string)null;

			// Make sure temp directory exists
			if (!Directory.Exists(sFolder))
				Directory.CreateDirectory(sFolder);

			// Add files to zip - DPC

			if (bIncludeLog || bIncludeDejaOfficeData)
			{
				if (!Directory.Exists(App.AppDataPath))
				{
					Log.d(TAG, "DPC Folder does not exist (" + App.AppDataPath + ")");
				}
				else
				{
					// Only top-level files are listed, so the Support Files subfolder and earlier
					// zips are not picked up. .db files are added only with the data flag, and
					// .txt and .log files only with the log flag.
					foreach (var sFile in Directory.GetFiles(App.AppDataPath))
					{
						if ((sFile.EndsWith(".db", StringComparison.InvariantCultureIgnoreCase) && bIncludeDejaOfficeData) ||
							(sFile.EndsWith(".txt", StringComparison.InvariantCultureIgnoreCase) && bIncludeLog) ||
							(sFile.EndsWith(".log", StringComparison.InvariantCultureIgnoreCase) && bIncludeLog))
						{
							sDPCFiles.Add(sFile);
						}
					}
				}
			}

			// Add files to zip - BradaVex

			if (bIncludeBradaVexData)
			{
				// Uses the DPC-mode path or the normal CL path, and in DPC mode uses
				// Product.DPCSyncAppDataPath instead when Product.IsDPCSyncSupported. Its .dat,
				// .txt, .log and .ini files are all taken, whatever the log flag says.
				sCLFolder = bInDPCMode ? App.BradaVexAppDataPathInDPCMode : App.BradaVexAppDataPath;

				if (Product.IsDPCSyncSupported)
				{
					if (bInDPCMode)
						sCLFolder = Product.DPCSyncAppDataPath;
				}

				if (!Directory.Exists(sCLFolder))
				{
					Log.d(TAG, "CL Folder does not exist (" + sCLFolder + ")");
				}
				else
				{
					foreach (var sFile in Directory.GetFiles(sCLFolder))
					{
						if (sFile.EndsWith(".dat", StringComparison.InvariantCultureIgnoreCase) ||
							sFile.EndsWith(".txt", StringComparison.InvariantCultureIgnoreCase) ||
							sFile.EndsWith(".log", StringComparison.InvariantCultureIgnoreCase) ||
							sFile.EndsWith(".ini", StringComparison.InvariantCultureIgnoreCase))
						{
							sCLFiles.Add(sFile);
						}
					}
				}
			}

			Log.d(TAG, "File count of included files: DPC=" + sDPCFiles.Count.ToString() + ", CL=" + sCLFiles.Count.ToString());

			// Zip up all the files in the Sync AppDataPath

			var bReconnectDB = false;

			// The database is closed and App.DB cleared only when database files are being zipped,
			// and bReconnectDB makes sure InitializeDB reopens it afterwards.
			if (bIncludeDejaOfficeData && App.DB != null)
			{
				// BradaVex gets upset if the database is open.
				bReconnectDB = true;
				App.DB.CloseDatabase();
				App.DB = null;

				// lets all the database files get cleaned up before we zip the database
				System.Threading.Thread.Sleep(1000);
			}

			try
			{
				// Delete the zip file first as we can't update an existing zip file.
				if (File.Exists(sZipFile))
					File.Delete(sZipFile);
				// The partial copy is cleared too, because File.Move below throws when its target
				// already exists.
				if (File.Exists(sZipFilePartial))
					File.Delete(sZipFilePartial);

				using (var archive = ZipFile.Open(sZipFile, ZipArchiveMode.Create))
				{
					Log.d(TAG, "Creating zip file: " + sZipFile);

					if (archive != null)
					{
						foreach (var sFile in sDPCFiles)
						{
							// DPC entries go under a folder named by the AppNameShort string, and
							// CL entries under BradaVex, each by file name only.
							var sLocation = Path.Combine(sDPCAppName, Path.GetFileName(sFile));
							// The entry is created before its source is opened, so a file that
							// cannot be read, for example one locked elsewhere, leaves an empty
							// entry and counts as an error rather than stopping the zip.
							var entry = archive.CreateEntry(sLocation);

							using (var outstream = entry.Open())
							{
								try
								{
									using (Stream file = new FileStream(sFile, FileMode.Open, FileAccess.Read))
									{
										file.CopyTo(outstream);
										Log.d(TAG, "Adding file to zip: " + sFile);
									}
								}
								catch (Exception ex)
								{
									Log.e(TAG, "Failed adding file to zip: " + sFile, ex);
									iAddFileErrors++;
								}
							}
						}

						foreach (var sFile in sCLFiles)
						{
							var sLocation = Path.Combine("BradaVex", Path.GetFileName(sFile));
							var entry = archive.CreateEntry(sLocation);

							using (var outstream = entry.Open())
							{
								try
								{
									using (Stream file = new FileStream(sFile, FileMode.Open, FileAccess.Read))
									{
										file.CopyTo(outstream);
										Log.d(TAG, "Adding file to zip: " + sFile);
									}
								}
								catch (Exception ex)
								{
									Log.e(TAG, "Failed adding file to zip: " + sFile, ex);
									iAddFileErrors++;
								}
							}
						}

						Log.d(TAG, "Done adding files to zip");

						// Dispose now.. write file to disk. Must do this before sending the email.
						archive.Dispose();
					}
				}

				if (!File.Exists(sZipFile))
					Log.d(TAG, "SendSupportEmail() Zip file does not exist after creating it (" + sZipFile + ")");
				else
					Log.d(TAG, "SendSupportEmail() Zip file size: " + (new FileInfo(sZipFile).Length).ToString());
			}
			catch (Exception ex)
			{
				Log.e(TAG, "SendSupportEmail() failed to create zip file", ex);

				if (File.Exists(sZipFile))
					File.Delete(sZipFile);
			}

			// Runs after the try, so the database reopens whether or not the zip was made.
			if (bReconnectDB)
				App.CurrentApp.InitializeDB();

			// Any failed file renames the zip, e.g. two unreadable logs out of ten still give ten
			// entries, two of them empty, under the (Partial) name.
			if (iAddFileErrors > 0 && File.Exists(sZipFile))
				File.Move(sZipFile, sZipFilePartial);

			// Now send support email

			sMessage += "Description: \r\n\r\n\r\n";
			// sMessage starts null, and C# concatenation treats null as empty, so the body begins
			// with the Description line; both products' build numbers are included.
			sMessage += "Product: " + App.GetString("AppName") + "\r\n";
			sMessage += "Build: " + App.BuildNumber.ToString() + "\r\n\r\n";
			sMessage += "BradaVex Build: " + App.BradaVexBuildNumber.ToString() + "\r\n\r\n";
			sMessage += App.GetString("AppName") + " has opened your email window.\r\n";
			sMessage += "The support zip file is optional. To attach the support file, select the zip file from the Support Files window, then drag and drop it into the email.\r\n";
			sMessage += "Please complete the email with your description of what problem you are having.\r\n";
			sMessage += "We will try to respond on the next business day.\r\n";

			// The zip is never attached by code; the body tells the user to drag it from the
			// folder opened next.
			Email.LaunchEmail(SUPPORT_EMAIL, App.GetString("AppName") + " Support", sMessage);

			// Lastly, open the explorer window to where the file is. It doesn't "select" it due to security.
			Log.d(TAG, "SendSupportEmail() opening folder to zip file");

			Process.Start(sFolder);
		}
	}
}
