using System.Runtime.InteropServices;

namespace QuoteWerksBackend
{
    /// <summary>
    /// One installation of the program; Application tells whether it runs and starts it. The
    /// IID and DispIds are placeholders until taken from the backend's type library.
    /// </summary>
    [ComImport, Guid("7e621dc8-c191-4188-b396-29786f728229"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Installation
    {
        [DispId(1)]
        _UI Application
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// The installations the backend knows (ProgID "QuoteWerksBackend.Installations"); Helper
    /// uses the default one.
    /// </summary>
    [ComImport, Guid("9332b4f6-a51d-4c29-915c-6b53321b7c7b"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Installations
    {
        [DispId(1)]
        Installation DefaultInstallation
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
