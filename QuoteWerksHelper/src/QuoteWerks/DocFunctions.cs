using System.Runtime.InteropServices;

namespace QuoteWerks
{
    /// <summary>
    /// Functions on the program's current document (_Application.DocFunctions). The members are
    /// those Helper calls; the IID and DispIds are placeholders until taken from the program's
    /// type library.
    /// </summary>
    [ComImport, Guid("0452ecc7-0f24-4c61-9749-d6f60149e106"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface DocFunctions
    {
        /// <summary>Creates a new document of the type ("Quote", "Invoice", "Order") and makes it
        /// current; -1 when none was created.</summary>
        [DispId(1)]
        short DocumentNew([In, MarshalAs(UnmanagedType.BStr)] string sDocType);

        /// <summary>Opens the saved document whose header field has the value; -1 when none
        /// does.</summary>
        [DispId(2)]
        short DocumentOpen([In, MarshalAs(UnmanagedType.BStr)] string sFieldName, [In, MarshalAs(UnmanagedType.BStr)] string sValue);

        [DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDocumentHeaderValue([In, MarshalAs(UnmanagedType.BStr)] string sFieldName);

        /// <summary>Writes a header field of the current document; bRefresh is passed with the
        /// last of several writes so the window is redrawn once.</summary>
        [DispId(4)]
        short SetDocumentHeaderValue([In, MarshalAs(UnmanagedType.BStr)] string sFieldName, [In, MarshalAs(UnmanagedType.Struct)] object vValue, [In, Optional] bool bRefresh);
    }
}
