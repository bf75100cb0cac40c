/*
 * Declares the COM binding for the program's application object: calls go through the dispatch IDs
 * in the attributes, strings cross as BSTRs, and the two function groups come back as interface
 * pointers. Helper reaches documents only through these members. The two delegates match the
 * after-open and after-save events that Events subscribes to.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;

namespace QuoteWerks
{
    [ComImport, Guid("F9645556-065C-457E-86BE-6FB4328DDCA8")]
    public interface _Application
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1610809352)]
        void BringToFocus();

        /// <summary>
        /// Runs a named program action with up to five optional string parameters. Helper passes
        /// only the action name and treats a blank returned string as success.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1610809381)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string DoAction([In, MarshalAs(UnmanagedType.BStr)] string sAction, [In, MarshalAs(UnmanagedType.BStr), Optional] string sParm1, [In, MarshalAs(UnmanagedType.BStr), Optional] string sParm2, [In, MarshalAs(UnmanagedType.BStr), Optional] string sParm3, [In, MarshalAs(UnmanagedType.BStr), Optional] string sParm4, [In, MarshalAs(UnmanagedType.BStr), Optional] string sParm5);

        //
        // Summary:
        //     Document functions
        [DispId(1745027077)]
        DocFunctions DocFunctions
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1745027077)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        //
        // Summary:
        //     Item functions
        [DispId(1745027076)]
        ItemFunctions ItemFunctions
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1745027076)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    //
    // Summary:
    //     Triggered after a document is opened
    public delegate void __Application_AfterOpenDocumentEventHandler();

    //
    // Summary:
    //     Triggered after a document is saved
    public delegate void __Application_AfterSaveDocumentEventHandler([In] short iResult);
}
