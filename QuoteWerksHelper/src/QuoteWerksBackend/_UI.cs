/*
 * COM binding for the backend's UI object, which Helper uses to ask whether the program is running
 * and to start it.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;

namespace QuoteWerksBackend
{
    [ComImport, Guid("DBDB2ECF-16E0-11D9-862D-0002B387F5BC")]
    public interface _UI
    {
        [DispId(1745027078)]
        bool IsRunning
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1745027078)]
            get;
        }

        /// <summary>
        /// Helper leaves out the by-reference timeout unless it is positive, and ignores the
        /// returned value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1610809352)]
        short start([In, MarshalAs(UnmanagedType.BStr), Optional] string sUserName, [In, MarshalAs(UnmanagedType.BStr), Optional] string sPassword, [In, Out, Optional] ref short iTimeOutSeconds);
    }
}
