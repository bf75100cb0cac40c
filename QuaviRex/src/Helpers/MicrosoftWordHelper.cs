using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Drives Microsoft Word through its automation server ("Word.Application") for mail-merge
    /// document templates. Calls are late bound, so no Office assemblies are needed.
    /// </summary>
    public static class MicrosoftWordHelper
    {
        private const string TAG = "MicrosoftWordHelper";
        private const string PROGID = "Word.Application";

        /// <summary>
        /// Whether Word's automation server is registered.
        /// </summary>
        public static bool IsInstalled
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(PROGID + "\\CLSID"))
                    {
                        return key != null;
                    }
                }
                catch (Exception e)
                {
                    Log.d(TAG, "IsInstalled", e);
                    return false;
                }
            }
        }

        private static object Invoke(object target, string sMember, BindingFlags flags, params object[] args)
        {
            return target.GetType().InvokeMember(sMember, flags, null, target, args);
        }

        private static object Call(object target, string sMethod, params object[] args)
        {
            return Invoke(target, sMethod, BindingFlags.InvokeMethod, args);
        }

        private static object Get(object target, string sProperty)
        {
            return Invoke(target, sProperty, BindingFlags.GetProperty);
        }

        /// <summary>
        /// Opens the document in Word (creating it when the file does not exist yet) with the CSV
        /// file attached as its mail-merge data source, and brings Word to the front.
        /// </summary>
        public static bool LaunchWordWithMailMerge(string sDataSourceFile, string sDocumentFile)
        {
            Log.d(TAG, "LaunchWordWithMailMerge(" + sDataSourceFile + ", " + sDocumentFile + ")");
            Type wordType = Type.GetTypeFromProgID(PROGID);
            if (wordType == null)
            {
                Log.e(TAG, "LaunchWordWithMailMerge() Word is not installed");
                return false;
            }

            object word = Activator.CreateInstance(wordType);
            Invoke(word, "Visible", BindingFlags.SetProperty, true);
            object documents = Get(word, "Documents");

            object document;
            if (File.Exists(sDocumentFile))
            {
                document = Call(documents, "Open", sDocumentFile);
            }
            else
            {
                document = Call(documents, "Add");
                Call(document, "SaveAs2", sDocumentFile);
            }

            if (!string.IsNullOrEmpty(sDataSourceFile) && File.Exists(sDataSourceFile))
            {
                object mailMerge = Get(document, "MailMerge");
                Call(mailMerge, "OpenDataSource", sDataSourceFile);
            }

            Call(word, "Activate");
            return true;
        }
    }
}
