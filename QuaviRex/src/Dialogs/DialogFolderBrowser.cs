/*
 * Shows the Windows folder picker from WPF by driving the shell's common file-open dialog through
 * hand-declared COM interop. ShowDialog creates the dialog object, adds the pick-folders flag to
 * its existing options, and applies Title and the starting Folder when they are not blank. It then
 * shows the dialog modally over the owner window. On a successful pick it writes the chosen item's
 * file-system path into Folder and returns true; after a cancel or any COM failure it returns
 * false and leaves Folder as it was. The COM references it gets for the start folder and the
 * dialog are released in a finally block.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;


namespace QuaviRex.Dialogs
{
    internal partial class DialogFolderBrowser
    {
        /// <summary>
        /// Log tag passed to every Log call in this class.
        /// </summary>
        private const string TAG = "DialogFolderBrowser";



        /// <summary>
        /// Used both ways: a non-blank value sets the starting folder, and after a successful
        /// ShowDialog it holds the picked folder's file-system path.
        /// </summary>
        public string Folder { get; set; }
        /// <summary>
        /// Used as the dialog caption only when not blank; otherwise the shell's default caption
        /// stays.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// With PreserveSig false, a failing HRESULT, such as a path that does not parse, is thrown
        /// as an exception instead of returned, and ShowDialog catches it around the call.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateItemFromParsingName(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszPath,
            [In] IntPtr pbc,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [Out, MarshalAs(UnmanagedType.Interface, IidParameterIndex = 2)] out IShellItem ppv);

        #region COM Interfaces

        /// <summary>
        /// Bit flags combined with OR; ShowDialog only adds FOS_PICKFOLDERS to whatever the dialog
        /// already has set.
        /// </summary>
        [Flags]
        private enum FILEOPENDIALOGOPTIONS : uint
        {
            FOS_OVERWRITEPROMPT = 0x2,
            FOS_STRICTFILETYPES = 0x4,
            FOS_NOCHANGEDIR = 0x8,
            FOS_PICKFOLDERS = 0x20,
            FOS_FORCEFILESYSTEM = 0x40,
            FOS_ALLNONSTORAGEITEMS = 0x80,
            FOS_NOVALIDATE = 0x100,
            FOS_ALLOWMULTISELECT = 0x200,
            FOS_PATHMUSTEXIST = 0x800,
            FOS_FILEMUSTEXIST = 0x1000,
            FOS_CREATEPROMPT = 0x2000,
            FOS_SHAREAWARE = 0x4000,
            FOS_NOREADONLYRETURN = 0x8000,
            FOS_NOTESTFILECREATE = 0x10000,
            FOS_HIDEMRUPLACES = 0x20000,
            FOS_HIDEPINNEDPLACES = 0x40000,
            FOS_NODEREFERENCELINKS = 0x100000,
            FOS_OKBUTTONNEEDSINTERACTION = 0x200000,
            FOS_DONTADDTORECENT = 0x2000000,
            FOS_FORCESHOWHIDDEN = 0x10000000,
            FOS_DEFAULTNOMINIMODE = 0x20000000,
            FOS_FORCEPREVIEWPANEON = 0x40000000,
            FOS_SUPPORTSTREAMABLEITEMS = 0x80000000
        }

        // CLSID_FileOpenDialog
        [ComImport, Guid("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7")]
        private class FileOpenDialog
        {
        }

        /// <summary>
        /// Interop maps the methods of an IUnknown-based interface by declaration order, so entries
        /// stay in vtable order; the parameterless ones only hold their slot, and only
        /// GetDisplayName is called here.
        /// </summary>
        [ComImport, Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItem
        {
            void BindToHandler();
            void GetParent();
            void GetDisplayName(
                [In] SIGDN sigdnName,
                [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);
            void GetAttributes();
            void Compare();
        }

        /// <summary>
        /// Selects the form of name GetDisplayName returns; ShowDialog asks for SIGDN_FILESYSPATH
        /// to get a plain file-system path.
        /// </summary>
        private enum SIGDN : uint
        {
            SIGDN_NORMALDISPLAY = 0,
            SIGDN_PARENTRELATIVEPARSING = 0x80018001,
            SIGDN_DESKTOPABSOLUTEPARSING = 0x80028000,
            SIGDN_PARENTRELATIVEEDITING = 0x80031001,
            SIGDN_DESKTOPABSOLUTEEDITING = 0x8004c000,
            SIGDN_FILESYSPATH = 0x80058000,
            SIGDN_URL = 0x80068000,
            SIGDN_PARENTRELATIVEFORADDRESSBAR = 0x8007c001,
            SIGDN_PARENTRELATIVE = 0x80080001,
            SIGDN_PARENTRELATIVEFORUI = 0x80094001,
        }

        /// <summary>
        /// Methods are listed in vtable order starting at Show; removing or reordering any entry,
        /// even an unused parameterless one, shifts every later call onto the wrong native method.
        /// </summary>
        [ComImport, Guid("d57c7288-d4ad-4768-be02-9d969532d960"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IFileOpenDialog
        {
            /// <summary>
            /// PreserveSig makes Show return its HRESULT instead of throwing, so closing without a
            /// pick comes back as an ordinary non-zero value rather than an exception.
            /// </summary>
            [PreserveSig]
            int Show([In] IntPtr parent);

            void SetFileTypes();
            void SetFileTypeIndex([In] uint iFileType);
            void GetFileTypeIndex(out uint piFileType);
            void Advise();
            void Unadvise([In] uint dwCookie);
            void SetOptions([In] FILEOPENDIALOGOPTIONS fos);
            void GetOptions(out FILEOPENDIALOGOPTIONS pfos);
            void SetDefaultFolder(
                [In, MarshalAs(UnmanagedType.Interface)] IShellItem psi);

            void SetFolder(
                [In, MarshalAs(UnmanagedType.Interface)] IShellItem psi);

            void GetFolder(
                [MarshalAs(UnmanagedType.Interface)] out IShellItem ppsi);

            void GetCurrentSelection(
                [MarshalAs(UnmanagedType.Interface)] out IShellItem ppsi);

            void SetFileName(
                [In, MarshalAs(UnmanagedType.LPWStr)] string pszName);

            void GetFileName(
                [MarshalAs(UnmanagedType.LPWStr)] out string pszName);

            void SetTitle(
                [In, MarshalAs(UnmanagedType.LPWStr)] string pszTitle);

            void SetOkButtonLabel(
                [In, MarshalAs(UnmanagedType.LPWStr)] string pszText);

            void SetFileNameLabel(
                [In, MarshalAs(UnmanagedType.LPWStr)] string pszLabel);

            void GetResult(
                [MarshalAs(UnmanagedType.Interface)] out IShellItem ppsi);

            void AddPlace();
            void SetDefaultExtension(
                [In, MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);

            void Close([MarshalAs(UnmanagedType.Error)] int hr);

            void SetClientGuid([In] ref Guid guid);
            void ClearClientData();
            void SetFilter(
                [MarshalAs(UnmanagedType.Interface)] IntPtr pFilter);

            void GetResults();
            void GetSelectedItems();
        }

        #endregion

        private const uint HRESULT_ERROR_CANCELLED = 0x800704C7;
        /// <summary>
        /// Compared against Show's return; any other value, a cancel included, is treated as no
        /// selection.
        /// </summary>
        private const uint S_OK = 0;

        // public methods:

        public bool ShowDialog(Window owner)
        {
            // Stays false unless a folder path is actually read back.
            bool result = false;
            IFileOpenDialog dialog = null;
            IShellItem iShellItem = null;

            FILEOPENDIALOGOPTIONS currentOptions = 0;
            // With no owner the dialog is shown unowned.
            IntPtr hwndOwner = owner != null ? new WindowInteropHelper(owner).Handle : IntPtr.Zero;
            try
            {
                // Creating the coclass and casting it to the interface queries COM for
                // IFileOpenDialog; a failure here throws and is caught by the outer handler.
                dialog = (IFileOpenDialog)(new FileOpenDialog());
                if (!string.IsNullOrWhiteSpace(this.Title))
                {
                    dialog.SetTitle(this.Title);
                }

                // Reading the current options first keeps the shell's defaults, which setting only
                // FOS_PICKFOLDERS would clear.
                dialog.GetOptions(out currentOptions);
                currentOptions |= FILEOPENDIALOGOPTIONS.FOS_PICKFOLDERS;
                dialog.SetOptions(currentOptions);

                if (this.Folder != null && this.Folder.Trim() != string.Empty)
                {
                    // A bad or missing start folder must not abort the dialog, so it is only
                    // logged here and the dialog opens at its default location.
                    try
                    {
                        SHCreateItemFromParsingName (this.Folder, IntPtr.Zero, typeof(IShellItem).GUID, out iShellItem);
                        dialog.SetFolder(iShellItem);
                    }
                    catch (Exception e)
                    {
                        Log.d(TAG, "ShowDialog() SHCreateItemFromParsingName", e);
                    }
                }

                // Blocks until the user closes the dialog.
                int hresult = dialog.Show(hwndOwner);


                if (hresult == S_OK)
                {
                    // both of these return S_OK
                    IShellItem returnitem = null;
                    string s = null;
                    dialog.GetResult(out returnitem);
                    // GetResult and GetDisplayName throw on a failing HRESULT, which lands in the
                    // outer catch and leaves result false with Folder unchanged.
                    returnitem.GetDisplayName(SIGDN.SIGDN_FILESYSPATH, out s);
                    this.Folder = s;

                    result = true;
                }
            }
            catch (Exception e)
            {
                Log.e(TAG, "ShowDialog()", e);
            }
            finally
            {
                // Releases the start-folder item and the dialog object now instead of waiting for
                // finalization; either may be null if an earlier step failed.
                if (iShellItem != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(iShellItem);
                }
                if (dialog != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(dialog);
                }
            }

            return result;
        }
    }
}
