using System.Runtime.InteropServices;

namespace QuoteWerks
{
    /// <summary>
    /// Functions on the line items of the current document (_Application.ItemFunctions). The
    /// members are those Helper calls; the IID and DispIds are placeholders until taken from the
    /// program's type library.
    /// </summary>
    [ComImport, Guid("8eca1673-255c-46f5-a3f7-8371372fce74"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ItemFunctions
    {
        [DispId(1)]
        short LineItemCount
        {
            get;
        }

        /// <summary>The value of a field of the line item at index (0 to LineItemCount - 1).</summary>
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string LineItemGetValue([In] short iIndex, [In, MarshalAs(UnmanagedType.BStr)] string sFieldName);
    }
}
