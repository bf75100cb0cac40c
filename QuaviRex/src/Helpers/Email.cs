using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Builds mailto URLs and opens them with the default mail handler, splitting long recipient
    /// lists into several drafts.
    /// </summary>
    public class Email
    {
        const string TAG = "Email";

        public enum EmailSendType { To, CC, BCC };

        public const int MAX_MAILTO_LENGTH = 2000;

        public class EmailBatch
        {
            public string To = null;
            public string BCC = null;
            public string Subject = null;
            public string Body = null;

            public EmailBatch(string sTo, string sBCC, string sSubject, string sBody)
            {
                To = sTo;
                BCC = sBCC;
                Subject = sSubject;
                Body = sBody;
            }

            /// <summary>
            /// Recipients are added without encoding, unlike subject and body.
            /// </summary>
            public override string ToString()
            {
                string sUrl = "mailto:";
                List<string> mailtoParams = new List<string>();
                int count = 0;
                int max = 0;
                if (!string.IsNullOrEmpty(To))
                {
                    mailtoParams.Add("to=" + To);
                }
                if (!string.IsNullOrEmpty(BCC))
                {
                    mailtoParams.Add("bcc=" + BCC);
                }
                if (!string.IsNullOrEmpty(Subject))
                {
                    mailtoParams.Add("subject=" + EncodeForMailto(Subject));
                }
                if (!string.IsNullOrEmpty(Body))
                {
                    mailtoParams.Add("body=" + Uri.EscapeDataString(Body));
                }
                count = mailtoParams.Count;
                max = count;
                for (int i = 0; i < max; i++)
                {
                    if (i == 0)
                    {
                        sUrl += "?";
                    }
                    else
                    {
                        sUrl += "&";
                    }
                    sUrl += mailtoParams[i];
                }

                return sUrl;
            }
        }

        public static void LaunchEmail(string sEmail, string sSubject = null, string sBody = null)
        {
            LaunchEmail(sEmail, null, null, sSubject, sBody);
        }

        /// <summary>
        /// The To address goes in the mailto path and the other fields as query parameters, joined
        /// with "?" for the first and "&amp;" after.
        /// </summary>
        public static void LaunchEmail(string sTo, string sCC, string sBCC, string sSubject, string sBody)
        {
            try
            {
                string sUrl = "mailto:";
                if (!string.IsNullOrWhiteSpace(sTo))
                {
                    sUrl += EncodeForMailto(sTo);
                }
                List<string> mailtoParams = new List<string>();
                int count = 0;
                int max = 0;
                if (!string.IsNullOrEmpty(sCC))
                {
                    mailtoParams.Add("cc=" + EncodeForMailto(sCC));
                }
                if (!string.IsNullOrEmpty(sBCC))
                {
                    mailtoParams.Add("bcc=" + EncodeForMailto(sBCC));
                }
                if (!string.IsNullOrEmpty(sSubject))
                {
                    mailtoParams.Add("subject=" + EncodeForMailto(sSubject));
                }
                if (!string.IsNullOrEmpty(sBody))
                {
                    mailtoParams.Add("body=" + Uri.EscapeDataString(sBody));
                }
                count = mailtoParams.Count;
                max = count;
                for (int i = 0; i < max; i++)
                {
                    if (i == 0)
                    {
                        sUrl += "?";
                    }
                    else
                    {
                        sUrl += "&";
                    }
                    sUrl += mailtoParams[i];
                }
                Log.d(TAG, "LaunchEmail() " + sUrl);
                Process.Start(sUrl);
            }
            catch (Exception e)
            {
                Log.e(TAG, "LaunchEmail()", e);
            }
        }

        public static void LaunchEmail(List<string> listEmails, string sSubject = null, string sBody = null, EmailSendType sendType = EmailSendType.BCC)
        {
            LaunchEmail(CreateEmailBatches(listEmails, sSubject, sBody, sendType));
        }

        public static List<EmailBatch> CreateEmailBatches(List<string> listEmails, string sSubject = null, string sBody = null, EmailSendType sendType = EmailSendType.BCC)
        {
            List<EmailBatch> listBatches = new List<EmailBatch>();
            // Nothing to send gives an empty list; no recipients but a subject or body gives one
            // batch without recipients.
            if ((listEmails == null || listEmails.Count == 0) && string.IsNullOrWhiteSpace(sSubject) && string.IsNullOrWhiteSpace(sBody))
            {
                return listBatches;
            }

            if (listEmails == null || listEmails.Count == 0)
            {
                listBatches.Add(new EmailBatch(null, null, sSubject, sBody));
                return listBatches;
            }

            string sEmails = "";
            int emailBatchTextLength = 0;
            int totalTextLength = 0;


            if (!string.IsNullOrWhiteSpace(sSubject))
            {
                // The length estimate escapes the body with Uri.EscapeDataString, as the URL does.
                emailBatchTextLength += "&subject=".Length + EncodeForMailto(sSubject).Length;
            }
            if (!string.IsNullOrWhiteSpace(sBody))
            {
                emailBatchTextLength += "&body=".Length + Uri.EscapeDataString(sBody).Length;
            }

            // load the ending url (e.g. "mailto:some@email.com?subject=every+time+you+do&body=muddle+the+keys+same+time+you+do"
            totalTextLength = "mailto:?bcc=".Length + emailBatchTextLength;
            foreach (string sEmail in listEmails)
            {
                if (!Utility.IsEmail(sEmail))
                {
                    Log.d(TAG, "CreateEmailBatches() invalid email, skipping: " + sEmail);
                    continue;
                }
                // A batch is closed once adding this address would reach 2080 characters, checked
                // before the address is added; MAX_MAILTO_LENGTH is not used here. If the first
                // address alone exceeds it, an empty batch is emitted and later skipped by
                // LaunchEmail.
                if (sEmail.Length + totalTextLength + ";".Length >= 2080)
                {
                    EmailBatch newBatch = null;
                    if (sendType == EmailSendType.BCC)
                    {
                        newBatch = new EmailBatch(null, sEmails, sSubject, sBody);
                    }
                    else
                    {
                        newBatch = new EmailBatch(sEmails, null, sSubject, sBody);
                    }
                    listBatches.Add(newBatch);
                    newBatch = null;
                    sEmails = "";
                    totalTextLength = "mailto:?bcc=".Length + emailBatchTextLength;
                }
                // Addresses are joined with ";", leaving a trailing ";" on each batch.
                sEmails += sEmail + ";";
                totalTextLength += sEmail.Length + ";".Length;
            }
            if (sEmails.Length > 0)
            {
                EmailBatch newBatch = null;
                if (sendType == EmailSendType.BCC)
                {
                    newBatch = new EmailBatch(null, sEmails, sSubject, sBody);
                }
                else
                {
                    newBatch = new EmailBatch(sEmails, null, sSubject, sBody);
                }
                listBatches.Add(newBatch);
            }

            return listBatches;
        }

        public static void LaunchEmail(List<EmailBatch> listEmails)
        {
            if (listEmails == null || listEmails.Count == 0)
            {
                return;
            }
            try
            {
                Log.d(TAG, "LaunchEmail() (batch of " + listEmails.Count + " emails)");

                foreach (EmailBatch aEmail in listEmails)
                {
                    // Batches without recipients are never opened, so a subject-only batch from
                    // CreateEmailBatches is skipped here.
                    if (!string.IsNullOrEmpty(aEmail.To) || !string.IsNullOrWhiteSpace(aEmail.BCC))
                    {
                        Log.d(TAG, "LaunchEmail() " + aEmail.ToString());
                        Process.Start(aEmail.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Log.e(TAG, "LaunchEmail() (batch)", e);
            }
        }

        /// <summary>
        /// Only "%", spaces, colons, backslashes, CR, LF, "=", "&amp;" and "#" are escaped; "%"
        /// goes first, so the escapes added after it are kept.
        /// </summary>
        public static string EncodeForMailto(string sText)
        {
            sText = sText.Replace("%", "%25");
            sText = sText.Replace(" ", "%20");
            sText = sText.Replace(":", "%3a");
            sText = sText.Replace("\\", "%5c");
            sText = sText.Replace("\r", "%0d");
            sText = sText.Replace("\n", "%0a");
            sText = sText.Replace("=", "%3d");
            sText = sText.Replace("&", "%26");
            sText = sText.Replace("#", "%23");
            return sText;
        }
    }
}
