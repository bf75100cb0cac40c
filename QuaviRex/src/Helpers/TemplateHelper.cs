using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using QuaviRex.Database;
using QuaviRex.Dialogs;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Document templates kept as files in the templates folder: text templates (.txt, a
    /// "Subject: ..." first line, a blank line, then the body) whose "[field]" tokens are filled
    /// from a contact, and Word documents (.docx) merged with contact data in Word.
    /// </summary>
    public static class TemplateHelper
    {
        private const string TAG = "TemplateHelper";

        private const string SUBJECT_PREFIX = "Subject: ";
        private static readonly Regex FieldRegex = new Regex(@"\[([A-Za-z0-9_]+)\]", RegexOptions.Compiled);

        /// <summary>
        /// A contact field that can be put into a template as "[Field]".
        /// </summary>
        public class TemplateField
        {
            public string Field { get; }
            public string DisplayName { get; }

            public TemplateField(string sField, string sDisplayName)
            {
                Field = sField;
                DisplayName = sDisplayName;
            }

            public override string ToString()
            {
                return DisplayName;
            }
        }

        /// <summary>
        /// The merged subject and body of a text template.
        /// </summary>
        public class TemplateResult
        {
            public string Subject { get; set; }
            public string Body { get; set; }
        }

        /// <summary>
        /// One template file. A new one has no FileName until it is saved.
        /// </summary>
        public class TemplateFile : INotifyPropertyChanged
        {
            private string _FileName;
            private string _Subject;
            private string _Body;

            public TemplateFile()
            {
            }

            public TemplateFile(string sFileName)
            {
                _FileName = sFileName;
            }

            public string FileName
            {
                get { return _FileName; }
                set { _FileName = value; OnPropertyChanged("FileName"); OnPropertyChanged("Name"); }
            }

            public string Name
            {
                get { return string.IsNullOrEmpty(FileName) ? "" : Path.GetFileNameWithoutExtension(FileName); }
            }

            public bool IsWordDocument
            {
                get { return !string.IsNullOrEmpty(FileName) && Path.GetExtension(FileName).Equals(".docx", StringComparison.InvariantCultureIgnoreCase); }
            }

            public string Subject
            {
                get { return _Subject; }
                set { _Subject = value; OnPropertyChanged("Subject"); }
            }

            public string Body
            {
                get { return _Body; }
                set { _Body = value; OnPropertyChanged("Body"); }
            }

            /// <summary>
            /// Reads subject and body of a text template; Word documents keep both empty.
            /// </summary>
            public void Load()
            {
                if (IsWordDocument || string.IsNullOrEmpty(FileName) || !File.Exists(FileName))
                    return;

                string sText = Utility.FileToString(FileName) ?? "";
                sText = sText.Replace("\r\n", "\n");
                string sSubject = null;
                if (sText.StartsWith(SUBJECT_PREFIX))
                {
                    int iEnd = sText.IndexOf('\n');
                    sSubject = (iEnd >= 0 ? sText.Substring(SUBJECT_PREFIX.Length, iEnd - SUBJECT_PREFIX.Length) : sText.Substring(SUBJECT_PREFIX.Length)).Trim();
                    sText = iEnd >= 0 ? sText.Substring(iEnd + 1) : "";
                    if (sText.StartsWith("\n"))
                        sText = sText.Substring(1);
                }
                Subject = sSubject;
                Body = sText.Replace("\n", "\r\n");
            }

            public bool Save()
            {
                if (IsWordDocument || string.IsNullOrEmpty(FileName))
                    return false;
                string sText = "";
                if (!string.IsNullOrEmpty(Subject))
                    sText = SUBJECT_PREFIX + Subject.Replace("\r", " ").Replace("\n", " ") + "\r\n\r\n";
                sText += Body ?? "";
                return Utility.StringToFileUTF8(FileName, sText);
            }

            public void Delete()
            {
                try
                {
                    if (!string.IsNullOrEmpty(FileName) && File.Exists(FileName))
                        File.Delete(FileName);
                }
                catch (Exception e)
                {
                    Log.e(TAG, "Delete(" + FileName + ")", e);
                }
            }

            public override string ToString()
            {
                return Name;
            }

            public event PropertyChangedEventHandler PropertyChanged;
            private void OnPropertyChanged(string sProperty)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(sProperty));
            }
        }

        /// <summary>
        /// The text (.txt) and Word (.docx) templates of the templates folder, by name.
        /// </summary>
        public static List<TemplateFile> AllTemplateFiles
        {
            get
            {
                List<TemplateFile> list = new List<TemplateFile>();
                try
                {
                    if (Directory.Exists(App.TemplatesPath))
                    {
                        foreach (string sFile in Directory.GetFiles(App.TemplatesPath))
                        {
                            string sExtension = Path.GetExtension(sFile);
                            if (sExtension.Equals(".txt", StringComparison.InvariantCultureIgnoreCase) ||
                                sExtension.Equals(".docx", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Word's lock files ("~$name.docx") are no templates.
                                if (!Path.GetFileName(sFile).StartsWith("~$"))
                                    list.Add(new TemplateFile(sFile));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.e(TAG, "AllTemplateFiles", e);
                }
                return list.OrderBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
            }
        }

        private static List<TemplateField> _ContactFields;
        /// <summary>
        /// Contact fields offered for templates, by their column names (label-based phone and
        /// address columns come from Contacts.AddConvertedFields).
        /// </summary>
        public static List<TemplateField> ContactFields
        {
            get
            {
                if (_ContactFields == null)
                {
                    _ContactFields = new List<TemplateField>()
                    {
                        new TemplateField(Contacts.Fields.FULLNAME, App.GetString("Name")),
                        new TemplateField(Contacts.Fields.PREFIX, App.GetString("Prefix")),
                        new TemplateField(Contacts.Fields.FIRSTNAME, App.GetString("FirstName")),
                        new TemplateField(Contacts.Fields.MIDDLENAME, App.GetString("MiddleName")),
                        new TemplateField(Contacts.Fields.LASTNAME, App.GetString("LastName")),
                        new TemplateField(Contacts.Fields.SUFFIX, App.GetString("Suffix")),
                        new TemplateField(Contacts.Fields.NICKNAME, App.GetString("Nickname")),
                        new TemplateField(Contacts.Fields.COMPANYNAME, App.GetString("Company")),
                        new TemplateField(Contacts.Fields.JOBTITLE, App.GetString("JobTitle")),
                        new TemplateField(Contacts.Fields.DEPARTMENT, App.GetString("Department")),
                        new TemplateField(Contacts.Fields.EMAILVALUE1, App.GetString("Email")),
                        new TemplateField(Contacts.ConvertedFields.PhoneWork, App.GetString("PhoneWork")),
                        new TemplateField(Contacts.ConvertedFields.PhoneHome, App.GetString("PhoneHome")),
                        new TemplateField(Contacts.ConvertedFields.PhoneMobile, App.GetString("PhoneMobile")),
                        new TemplateField(Contacts.ConvertedFields.PhoneWorkFax, App.GetString("PhoneWorkFax")),
                        new TemplateField(Contacts.ConvertedFields.PhoneMain, App.GetString("PhoneMain")),
                        new TemplateField(Contacts.ConvertedFields.AddressStreetWork, App.GetString("AddressStreetWork")),
                        new TemplateField(Contacts.ConvertedFields.AddressCityWork, App.GetString("AddressCityWork")),
                        new TemplateField(Contacts.ConvertedFields.AddressStateWork, App.GetString("AddressStateWork")),
                        new TemplateField(Contacts.ConvertedFields.AddressZipCodeWork, App.GetString("AddressZipCodeWork")),
                        new TemplateField(Contacts.ConvertedFields.AddressCountryWork, App.GetString("AddressCountryWork")),
                        new TemplateField(Contacts.ConvertedFields.AddressStreetHome, App.GetString("AddressStreetHome")),
                        new TemplateField(Contacts.ConvertedFields.AddressCityHome, App.GetString("AddressCityHome")),
                        new TemplateField(Contacts.ConvertedFields.AddressStateHome, App.GetString("AddressStateHome")),
                        new TemplateField(Contacts.ConvertedFields.AddressZipCodeHome, App.GetString("AddressZipCodeHome")),
                        new TemplateField(Contacts.ConvertedFields.AddressCountryHome, App.GetString("AddressCountryHome")),
                        new TemplateField(Contacts.Fields.URLURL1, App.GetString("Website")),
                        new TemplateField(Contacts.Fields.BIRTHDAY, App.GetString("Birthday")),
                        new TemplateField(Contacts.Fields.ANNIVERSARY, App.GetString("Anniversary")),
                        new TemplateField(Contacts.Fields.SPOUSE, App.GetString("Spouse")),
                        new TemplateField(Contacts.Fields.NOTES, App.GetString("Notes")),
                    };
                }
                return _ContactFields;
            }
        }

        /// <summary>
        /// Export columns for the fields, headed by their field names (the names the templates and
        /// Word's merge fields use).
        /// </summary>
        public static List<ImportExportHelper.FieldInfo> ToImportExportFieldList(IEnumerable<TemplateField> fields)
        {
            List<ImportExportHelper.FieldInfo> list = new List<ImportExportHelper.FieldInfo>();
            foreach (TemplateField field in fields)
            {
                bool bDate = field.Field == Contacts.Fields.BIRTHDAY || field.Field == Contacts.Fields.ANNIVERSARY;
                list.Add(new ImportExportHelper.FieldInfo(field.Field, bDate ? ImportExportHelper.FieldFormatType.DateNoonUtc : ImportExportHelper.FieldFormatType.String, field.Field));
            }
            return list;
        }

        private static DataTable GetContacts(IEnumerable<long> contactIds)
        {
            DataTable result = null;
            foreach (long lID in contactIds)
            {
                DataTable table = App.DB.Contacts.GetRecord(lID);
                if (table == null || table.Rows.Count == 0)
                    continue;
                if (result == null)
                    result = table;
                else
                    result.ImportRow(table.Rows[0]);
            }
            if (result != null)
                App.DB.Contacts.AddConvertedFields(result);
            return result;
        }

        private static string FieldValue(DataRow row, string sField)
        {
            object value = row[sField];
            if (value == null || value is DBNull)
                return "";
            if ((sField == Contacts.Fields.BIRTHDAY || sField == Contacts.Fields.ANNIVERSARY) && value is long)
            {
                long lDate = (long)value;
                return lDate == 0 ? "" : DateTimeFormatter.LongDate(BaseTable.ToDateTime(lDate));
            }
            string sValue = Convert.ToString(value);
            if (sField == Contacts.Fields.NOTES && HtmlHelper.IsHTML(sValue))
                sValue = HtmlHelper.StripHTML(sValue);
            return sValue;
        }

        private static string Merge(string sText, DataRow row)
        {
            if (string.IsNullOrEmpty(sText))
                return sText;
            // Tokens naming no contact column are left as they are.
            return FieldRegex.Replace(sText, match =>
                row.Table.Columns.Contains(match.Groups[1].Value) ? FieldValue(row, match.Groups[1].Value) : match.Value);
        }

        /// <summary>
        /// The template's subject and body filled from the contact; null when the contact does not
        /// exist or the template is a Word document.
        /// </summary>
        public static TemplateResult Process(TemplateFile templateFile, long lContactID)
        {
            if (templateFile == null || templateFile.IsWordDocument || App.DB == null)
                return null;

            using (DataTable contacts = GetContacts(new long[] { lContactID }))
            {
                if (contacts == null || contacts.Rows.Count == 0)
                    return null;
                DataRow row = contacts.Rows[0];
                return new TemplateResult()
                {
                    Subject = Merge(templateFile.Subject, row),
                    Body = Merge(templateFile.Body, row),
                };
            }
        }

        /// <summary>
        /// Lets the user pick a template for the contacts. A text template opens one mail per
        /// contact with an email address, filled from that contact; a Word document opens in Word
        /// merged with the contacts' data.
        /// </summary>
        public static void ShowUseTemplateDialog(Window owner, List<long> contactIds)
        {
            if (contactIds == null || contactIds.Count == 0 || App.DB == null)
                return;

            List<TemplateFile> templates = AllTemplateFiles;
            if (templates.Count == 0)
            {
                DialogPrompt.Show(App.GetString("NoTemplatesFound"), DialogPrompt.PromptType.OK);
                return;
            }

            DialogPrompt.ShowParameters parameters = new DialogPrompt.ShowParameters();
            parameters.Message = App.GetString("UseDocumentTemplate");
            parameters.Title = App.GetString("Templates");
            parameters.Prompt = DialogPrompt.PromptType.Custom;
            parameters.ComboOptions = templates;
            parameters.ComboOptionSelected = templates[0];
            parameters.ParentWindow = owner;
            parameters.CustomButtonText3 = App.GetString("OK");
            parameters.CustomButtonText2 = App.GetString("Cancel");
            if (DialogPrompt.Show(parameters) != DialogPrompt.PromptResult.CustomButton3)
                return;

            TemplateFile template = parameters.ComboOptionSelected as TemplateFile;
            if (template == null)
                return;
            Log.d(TAG, "ShowUseTemplateDialog() " + template.FileName + " for " + contactIds.Count + " contacts");

            if (template.IsWordDocument)
            {
                string sDataFile = Path.Combine(App.AppDataPath, "TemplateData.csv");
                using (DataTable contacts = GetContacts(contactIds))
                {
                    if (contacts == null)
                        return;
                    File.WriteAllText(sDataFile, ImportExportHelper.Export(contacts, ToImportExportFieldList(ContactFields)));
                }
                System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        MicrosoftWordHelper.LaunchWordWithMailMerge(sDataFile, template.FileName);
                    }
                    catch (Exception e)
                    {
                        Log.e(TAG, "ShowUseTemplateDialog() Word", e);
                    }
                });
                return;
            }

            template.Load();
            foreach (long lContactID in contactIds)
            {
                DataTable table = App.DB.Contacts.GetRecord(lContactID);
                string sEmail = (table != null && table.Rows.Count > 0) ? table.Rows[0][Contacts.Fields.EMAILVALUE1] as string : null;
                if (string.IsNullOrWhiteSpace(sEmail))
                {
                    Log.d(TAG, "ShowUseTemplateDialog() no email for contact " + lContactID);
                    continue;
                }
                TemplateResult result = Process(template, lContactID);
                if (result != null)
                    Email.LaunchEmail(sEmail, result.Subject, result.Body);
            }
        }
    }
}
