/*
 * Reports whether the process runs with a package identity by asking kernel32's
 * GetCurrentPackageFullName, then caches the answer in a static tri-state field so later reads
 * skip the native calls.
 */
namespace QuaviRex.Helpers
{
	using System;
	using System.Runtime.InteropServices;

	using System.Text;

	public class UWPHelper
	{

	    private const long APPMODEL_ERROR_NO_PACKAGE = 15700L;

	    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	    private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, System.Text.StringBuilder packageFullName);

	    /// <summary>
	    /// Holds -1 until the first check on version 6.2 or later, then 1 for packaged or 0 for not
	    /// packaged.
	    /// </summary>
	    private static int _IsUWP = -1;

	    public static bool IsUWP
	    {
	        get
	        {
	            if (_IsUWP == -1)
	            {
	                // Versions below 6.2 return false without caching, so the check repeats on
	                // every call.
	                if (Environment.OSVersion.Version < new Version(6, 2))
	                {
	                    return false;
	                }
	                else
	                {
	                    int length = 0;
	                    StringBuilder sb = null;
	                    sb = new StringBuilder(0);
	                    // This zero-length call only fills length with the needed buffer size.
	                    GetCurrentPackageFullName(ref length, sb);

	                    sb = new StringBuilder(length);
	                    // Any result other than the no-package code, including other errors,
	                    // counts as packaged.
	                    if (GetCurrentPackageFullName(ref length, sb) != APPMODEL_ERROR_NO_PACKAGE)
	                    {
	                        _IsUWP = 1;
	                    }
	                    else
	                    {
	                        _IsUWP = 0;
	                    }
	                }
	            }

	            return _IsUWP == 1;
	        }
	    }
	}
}
