using System;
using System.Diagnostics;

namespace AWeberHelper
{
	internal class Utility
	{
		private const string TAG = "Utility";

		//  Open a URL in the default browser.
		// ====================================================================
		public static void LaunchBrowserURL(String sURL)
		{
			if (string.IsNullOrWhiteSpace(sURL))
				return;

			if (!sURL.StartsWith("http:", StringComparison.InvariantCultureIgnoreCase) && !sURL.StartsWith("https:", StringComparison.InvariantCultureIgnoreCase))
				sURL = "https://" + sURL;

			Log.d(TAG, "LaunchBrowserURL(" + sURL + ")");

			if (sURL.StartsWith("http:", StringComparison.InvariantCultureIgnoreCase))
				Log.e(TAG, "LaunchBrowserURL() Using non-https link!");

			// Process.Start hands the URL to the shell, which opens it in the default browser.
			Process.Start(sURL);
		}

	}
}
