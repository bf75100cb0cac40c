/*
 * Bridges the add-in and a separate DPC process. Most outgoing OutlookMessage requests go to the
 * in-process OutlookMessageHelper. They go to a named pipe pair instead when UsePipes is set or
 * the message is Refresh or QuerySettingsInfo, and the DPC executable is started first if no
 * process with its file name is running. A second pipe pair is read by a self-restarting
 * background task that decodes DJOWMessage notifications and dispatches them on the
 * synchronization context captured when listening started. All pipe names come from one per-user
 * base name kept in the registry. Request/response calls lock PipeHelper, read the reply, then
 * reconnect; replies are newline-separated fields parsed by position into ContactInfo or
 * SettingsInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using QuaviRex.Database;
using QuaviRex.Helpers;

namespace DraneBex
{
    public class DPCHelper
    {
        private const string TAG = "DPCHelper";

        /// <summary>
        /// Recomputed on every read by scanning the process list through DPCProcess, so it reflects
        /// a DPC started or closed since the last check.
        /// </summary>
        public static bool IsDPCRunning
        {
            get { return DPCProcess != null; }
        }

        /// <summary>
        /// Chooses the transport in SendPipeMessage and the query methods; false keeps most
        /// messages in-process. QueryContactInfo overwrites it from the
        /// OutlookAddinUseDPCAppForPopups preference on every call, which changes the path for all
        /// later callers too.
        /// </summary>
        public static bool UsePipes { get; set; } = false;

        /// <summary>
        /// Values travel over the pipe as ints and are cast back in WaitForPipeMessage, so the
        /// member order is the wire format; reordering or inserting members changes what each
        /// received number means.
        /// </summary>
        public enum DJOWMessage
        {
            SyncStart,
            SyncEnd,
            LaunchedMultipleInstance,
            Exit,
            OutlookData,
            OutlookCommand,
            QueryEncryptionPassword,
            SyncProgress,
            OpenEmail,
            OpenSyncSettings,
            DatabaseChanged,
            SyncError,
            RecordChanged,
            Logout,
            CloseDB,
            PreferencesChanged
        };

        /// <summary>
        /// Written to the pipe as an int and cast by number to and from
        /// OutlookMessageHelper.OutlookMessage in SendPipeMessage and the static constructor, so
        /// its member order must stay aligned with that enum.
        /// </summary>
        public enum OutlookMessage
        {
            None,
            EmailToContact,
            EmailToEvent,
            EmailToTask,
            EmailToMemo,
            EmailToHistory,
            Contact,
            Event,
            Task,
            Memo,
            History,
            Deal,
            Expense,
            QueryContactInfo,
            QuerySettingsInfo,
            OpenFollowup,
            FollowupAddEvent,
            FollowupAddTask,
            FollowupAddCall,
            EditContact,
            Refresh,
            EmailToDeal
        };

        private static string RegistryAppPath = @"Software\BradaVex\DejaOffice PC CRM";

        /// <summary>
        /// Request side, opened with OpenPipes and ConnectPipes on the _OutlookAddin name; it is
        /// also the lock object that keeps each request together with its reply.
        /// </summary>
        private static SellazaPipeHelper PipeHelper = new SellazaPipeHelper();
        /// <summary>
        /// Notification side, created with CreatePipes on the _OutlookAddinListener name and read
        /// only by the WaitForPipeMessage task.
        /// </summary>
        private static SellazaPipeHelper PipeListener = new SellazaPipeHelper();

        public class OpenEmailArgs
        {
            public string EmailID;
            public OpenEmailArgs(string sEmailID)
            {
                EmailID = sEmailID;
            }
        };
        public delegate void OpenEmailHandler(object soure, OpenEmailArgs e);
        /// <summary>
        /// Raised by OnOpenEmail on the context captured by WaitForPipeMessage when an OpenEmail
        /// notification arrives; the sender argument is always null.
        /// </summary>
        public static event OpenEmailHandler OpenEmailCommand = null;

        static DPCHelper()
        {
            // Every message completed by the in-process helper leads to a RefreshDPCWindow call,
            // so a running DPC window is refreshed even when the message did not go through the
            // pipes.
            QuaviRex.Helpers.OutlookMessageHelper.OutlookMessageCompleted += OutlookMessageHelper_OutlookMessageCompleted;
        }

        private static void OutlookMessageHelper_OutlookMessageCompleted(object source, QuaviRex.Helpers.OutlookMessageHelper.OutlookMessageCompletedArgs e)
        {
            RefreshDPCWindow((OutlookMessage)e.Message);
        }

        public static void LaunchDPC()
        {
            if (!IsDPCRunning)
            {
                // Starts with -tray only when no matching process exists; Process.Start returns
                // without waiting for the new process to be ready.
                System.Diagnostics.Process.Start(App.DPCExeFileAndPath, "-tray");
            }
        }

        public static void OpenDPCMainWindow()
        {
            // Starts the executable without -tray and without checking whether it is already
            // running.
            System.Diagnostics.Process.Start(App.DPCExeFileAndPath);
        }

        public static bool SendPipeMessage(OutlookMessage message)
        {
            return SendPipeMessage(message, null);
        }

        public static bool SendPipeMessage(OutlookMessage message, string sMessage)
        {
            if (message != OutlookMessage.QuerySettingsInfo) // Querying settings is ok before creating the database, necessary when we are in onboarding
            {
                App.VerifyDatabaseIsCorrect();
            }

            // In-process path, taken when pipes are off except for Refresh and QuerySettingsInfo,
            // which always go through the pipe path. It reports true without looking at the
            // handler's result.
            if (DPCHelper.UsePipes == false && message != OutlookMessage.Refresh && message != OutlookMessage.QuerySettingsInfo)
            {
                QuaviRex.Helpers.OutlookMessageHelper.OnOutlookMessage((QuaviRex.Helpers.OutlookMessageHelper.OutlookMessage)message, sMessage);
                return true;
            }
            else
            {
                bool bSent = false;
                try
                {
                    // Launch DPC if not running
                    if (!IsDPCRunning)
                    {
                        Log.d(TAG, "SendPipeMessage() launching DPC");
                        LaunchDPC();
                        // Re-checks the process list right after starting; if no process with the
                        // executable's name is found yet, the message is dropped and false
                        // returned.
                        if (!IsDPCRunning)
                        {
                            Log.d(TAG, "SendPipeMessage() failed, unable to launch DPC");
                            return false;
                        }
                    }

                    SellazaPipeHelper.SellazaPipeParameters parameters = new SellazaPipeHelper.SellazaPipeParameters();
                    if (!string.IsNullOrEmpty(sMessage))
                    {
                        Log.d(TAG, "SendPipeMessage(" + message.ToString() + ")\n" + sMessage);
                    }
                    else
                    {
                        Log.d(TAG, "SendPipeMessage(" + message.ToString() + ")");
                    }

                    // Connects lazily on first use or after a lost connection; if OpenPipeHelper
                    // fails, IsConnected stays false and nothing is written, so the method returns
                    // false.
                    if (!PipeHelper.IsConnected)
                    {
                        OpenPipeHelper();
                    }
                    if (PipeHelper.IsConnected)
                    {
                        // Framing: a message with text writes DataType.OutlookData, the message
                        // number, then the string; with null or empty text it writes
                        // DataType.OutlookCommand and the number only. For example Refresh with
                        // "tasks" writes OutlookData, the Refresh value and "tasks".
                        if (!string.IsNullOrEmpty(sMessage))
                        {
                            parameters.WriteParameterInt((int)SellazaPipeHelper.DataType.OutlookData);
                            parameters.WriteParameterInt((int)message);
                            parameters.WriteParameterString(sMessage);
                        }
                        else
                        {
                            parameters.WriteParameterInt((int)SellazaPipeHelper.DataType.OutlookCommand);
                            parameters.WriteParameterInt((int)message);
                        }
                        if (PipeHelper.WriteToPipe(parameters))
                        {
                            bSent = true;
                            Log.d(TAG, "SendPipeMessage() succeeded");
                        }
                        else
                        {
                            Log.d(TAG, "SendPipeMessage() failed to WriteToPipe");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including one from launching DPC, is logged and reported as
                    // false rather than thrown.
                    Log.e(TAG, "SendPipeMessage(" + message.ToString() + ", " + sMessage + ")", ex);
                }

                return bSent;
            }
        }

        /// <summary>
        /// Opens both directions on the single name PipeNameOutlookAddin and passes 1000 as the
        /// ConnectPipes timeout; failures are only logged, so callers check IsConnected afterwards.
        /// </summary>
        private static void OpenPipeHelper()
        {
            if (!PipeHelper.IsConnected)
            {
                Log.d(TAG, "OpenPipeHelper() Connecting to pipes");
                if (PipeHelper.OpenPipes(PipeNameOutlookAddinInput, PipeNameOutlookAddinOutput))
                {
                    if (PipeHelper.ConnectPipes(1000))
                    {
                        Log.d(TAG, "OpenPipeHelper() connected to pipes");
                    }
                    else
                    {
                        Log.d(TAG, "OpenPipeHelper() failed to ConnectPipes()");
                    }
                }
                else
                {
                    Log.d(TAG, "OpenPipeHelper() failed to OpenPipes()");
                }
            }
        }

        /// <summary>
        /// Creates the listener pipes without connecting them; WaitForPipeMessage connects them
        /// afterwards with ConnectPipes.
        /// </summary>
        private static void OpenPipeListener()
        {
            if (!PipeListener.IsConnected)
            {
                Log.d(TAG, "OpenPipeListener() Creating to pipes");
                if (PipeListener.CreatePipes(PipeNameOutlookAddinListenerInput, PipeNameOutlookAddinListenerOutput))
                {
                    Log.d(TAG, "OpenPipeListener() Created pipes");
                }
                else
                {
                    Log.d(TAG, "OpenPipeListener() failed to OpenPipes()");
                }
            }
        }

        /// <summary>
        /// Holds the current listen iteration so StopPipeListener can wait for it; replaced on each
        /// restart.
        /// </summary>
        private static Task<List<object>> PipeListenerTask = null;
        /// <summary>
        /// Set only by StopPipeListener and checked before the retry, before reading and in the
        /// continuation to end the listen loop.
        /// </summary>
        private static bool PipeListenerCancel = false;

        /// <summary>
        /// Must be called from a thread with a synchronization context, because the continuation
        /// uses TaskScheduler.FromCurrentSynchronizationContext, which throws otherwise. Each call
        /// reads at most one message in a background task, and the continuation calls this method
        /// again, which forms a loop until cancelled.
        /// </summary>
        public static void WaitForPipeMessage()
        {
            PipeListenerTask = Task.Run(() =>
            {
                SellazaPipeHelper.SellazaPipeParameters parameters = null;
                int iDataType = -1;
                List<object> message = new List<object>();

                try
                {
                    if (!PipeListener.IsConnected)
                    {
                        OpenPipeListener();
                    }
                    if (!PipeListener.IsConnected)
                    {
                        // A failed 10000 wait is retried once after RecreatePipes; the retry's
                        // result is not checked, because the IsConnected test below decides
                        // whether to read.
                        if (!PipeListener.ConnectPipes(10000))
                        {
                            if (!PipeListenerCancel)
                            {
                                PipeListener.RecreatePipes();
                                PipeListener.ConnectPipes(10000);
                            }
                            else
                            {
                                return message;
                            }
                        }
                    }
                    // Checked again after connecting, since StopPipeListener can set it while
                    // ConnectPipes is waiting.
                    if (PipeListenerCancel) return message;
                    if (PipeListener.IsConnected)
                    {
                        // Blocks until the other side writes. The resulting list holds the boxed
                        // DJOWMessage first and, for some types, one payload item.
                        parameters = PipeListener.ReadParametersFromPipe();
                        if (parameters != null)
                        {
                            // The first int is the message type. For example, RecordChanged yields
                            // [RecordChanged, (long)recordType] and OpenEmail yields [OpenEmail,
                            // email id]; types with no case here give a one-item list.
                            parameters.ReadParameterInt(out iDataType);
                            message.Add((DJOWMessage)iDataType);
                            Log.d(TAG, "WaitForPipeMessage() " + ((DJOWMessage)iDataType).ToString());
                            switch ((DJOWMessage)iDataType)
                            {
                                case DJOWMessage.OpenEmail:
                                    {
                                        string sEmailID = null;
                                        parameters.ReadParameterString(out sEmailID);
                                        message.Add(sEmailID);
                                        break;
                                    }
                                case DJOWMessage.DatabaseChanged:
                                    {
                                        string database = null;
                                        parameters.ReadParameterString(out database);
                                        message.Add(database);
                                        break;
                                    }
                                case DJOWMessage.RecordChanged:
                                    {
                                        int recordType = 0;
                                        parameters.ReadParameterInt(out recordType);
                                        // Boxed as Int64 so the continuation can convert it with
                                        // Enum.ToObject.
                                        message.Add((Int64)recordType);
                                        break;
                                    }
                                case DJOWMessage.PreferencesChanged:
                                    // Handled here on the background task rather than in the
                                    // continuation, unlike the other message types.
                                    OnPreferencesChanged();
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.e(TAG, "WaitForPipeMessage()", ex);
                    // On any failure the listener pipes are closed and recreated under PipeName so
                    // the next iteration starts on a fresh pipe; the returned list may be empty or
                    // partly filled.
                    string sPipeName = PipeName;
                    PipeListener.ClosePipes();
                    PipeListener.CreatePipes(sPipeName, sPipeName);
                }

                return message;
            });
            // Restarts listening before dispatching, so the next read is already pending while
            // this message is handled on the captured context.
            PipeListenerTask.ContinueWith((message) =>
            {
                if (!PipeListenerCancel)
                {
                    WaitForPipeMessage();
                }
                else
                {
                    Log.d(TAG, "WaitForPipeMessage() closing");
                }
                List<object> result = message.Result;
                // An empty list maps to -1 and dispatches nothing; the (int) cast unboxes the
                // stored DJOWMessage through its underlying int type.
                int iMessageType = result != null && result.Count() > 0 ? (int)result[0] : -1;
                if (iMessageType != -1)
                {
                    switch ((DJOWMessage)iMessageType)
                    {
                        case DJOWMessage.OpenEmail:
                            OnOpenEmail(result[1] as string);
                            break;
                        // OpenSyncSettings, SyncError and Logout are received but have no handler
                        // here.
                        case DJOWMessage.OpenSyncSettings:
                            break;
                        case DJOWMessage.DatabaseChanged:
                            OnDatabaseChanged(result[1] as string);
                            break;
                        case DJOWMessage.SyncError:
                            break;
                        case DJOWMessage.RecordChanged:
                            // The boxed Int64 from the listener is converted back to a RecordType
                            // by value.
                            OnRecordChanged((BaseTable.RecordType)Enum.ToObject(typeof(BaseTable.RecordType), result[1]));
                            break;
                        case DJOWMessage.Logout:
                            break;
                        case DJOWMessage.CloseDB:
                            OnCloseDB();
                            break;
                    }
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Maps a record kind to a section name sent as a Refresh payload; for example Task or
        /// FollowupAddTask sends Refresh with "tasks". Returns false without launching DPC when it
        /// is not running, and for kinds with no section such as Deal or Expense.
        /// </summary>
        public static bool RefreshDPCWindow(OutlookMessage message)
        {
            bool bSuccess = false;

            App.VerifyDatabaseIsCorrect();

            if (!IsDPCRunning) return false;

            switch (message)
            {
                case OutlookMessage.EmailToContact:
                case OutlookMessage.Contact:
                    bSuccess = SendPipeMessage(OutlookMessage.Refresh, "contacts");
                    break;
                case OutlookMessage.EmailToEvent:
                case OutlookMessage.Event:
                case OutlookMessage.FollowupAddEvent:
                case OutlookMessage.FollowupAddCall:
                    bSuccess = SendPipeMessage(OutlookMessage.Refresh, "calendar");
                    break;
                case OutlookMessage.EmailToTask:
                case OutlookMessage.Task:
                case OutlookMessage.FollowupAddTask:
                    bSuccess = SendPipeMessage(OutlookMessage.Refresh, "tasks");
                    break;
                case OutlookMessage.EmailToMemo:
                case OutlookMessage.Memo:
                    bSuccess = SendPipeMessage(OutlookMessage.Refresh, "memos");
                    break;
                case OutlookMessage.EmailToHistory:
                case OutlookMessage.History:
                    bSuccess = SendPipeMessage(OutlookMessage.Refresh, "history");
                    break;
            }

            return bSuccess;
        }

        public static void ClosePipes()
        {
            PipeHelper.ClosePipes();
            PipeListener.ClosePipes();
        }

        /// <summary>
        /// Finds the DPC process by executable name without extension: a path ending in Foo.exe
        /// gives "Foo.exe", extension ".exe", so the search is for "Foo". Returns the first match,
        /// or null if the path is empty or nothing matches.
        /// </summary>
        private static System.Diagnostics.Process DPCProcess
        {
            get
            {
                string sFilename = System.IO.Path.GetFileName(App.DPCExeFileAndPath);
                string sExtension = System.IO.Path.GetExtension(App.DPCExeFileAndPath);
                if (!string.IsNullOrEmpty(sFilename))
                {
                    if (!string.IsNullOrEmpty(sExtension))
                    {
                        sFilename = sFilename.Substring(0, sFilename.Length - sExtension.Length);
                    }
                    System.Diagnostics.Process[] p = System.Diagnostics.Process.GetProcessesByName(sFilename);
                    if (p != null && p.Length > 0)
                    {
                        return p[0];
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Reads a per-user registry value. On first use it creates "QuaviRex_" plus a new GUID and
        /// stores it, so later reads return the same base name.
        /// </summary>
        private static string PipeName
        {
            get
            {
                string sPipeName = null;
                sPipeName = QuaviRex.Helpers.RegistryHelper.GetString(Microsoft.Win32.Registry.CurrentUser, RegistryAppPath, "PipeName", null);
                if (sPipeName == null)
                {
                    sPipeName = "QuaviRex_" + System.Guid.NewGuid().ToString();
                    QuaviRex.Helpers.RegistryHelper.SetString(Microsoft.Win32.Registry.CurrentUser, RegistryAppPath, "PipeName", sPipeName);
                }
                return sPipeName;
            }
        }
        /// <summary>
        /// Both directions of a pair share one name: for a base name P the request pipes are
        /// P_OutlookAddin and the listener pipes P_OutlookAddinListener.
        /// </summary>
        private static string PipeNameOutlookAddin
        {
            get { return PipeName + "_OutlookAddin"; }
        }
        private static string PipeNameOutlookAddinInput
        {
            get { return PipeNameOutlookAddin; }
        }
        private static string PipeNameOutlookAddinOutput
        {
            get { return PipeNameOutlookAddin; }
        }
        private static string PipeNameOutlookAddinListener
        {
            get { return PipeName + "_OutlookAddinListener"; }
        }
        private static string PipeNameOutlookAddinListenerInput
        {
            get { return PipeNameOutlookAddinListener; }
        }
        private static string PipeNameOutlookAddinListenerOutput
        {
            get { return PipeNameOutlookAddinListener; }
        }

        /// <summary>
        /// Returns null when both name and email are empty. The payload is name and email with
        /// embedded newlines removed, trimmed, and joined by one newline; for example (" Ann ",
        /// null) gives "Ann\n".
        /// </summary>
        public static ContactInfo QueryContactInfo(string sName, string sEmail)
        {
            App.VerifyDatabaseIsCorrect();

            Log.d(TAG, "QueryContactInfo(" + sName + ", " + sEmail + ")");
            if (string.IsNullOrEmpty(sName) && string.IsNullOrEmpty(sEmail))
            {
                Log.d(TAG, "QueryContactInfo() no data, skipping");
                return null;
            }
            DPCHelper.UsePipes = QuaviRex.App.Prefs.General.OutlookAddinUseDPCAppForPopups;

            string sData = null;
            if (sName != null) sName = sName.Replace("\n", "");
            if (sEmail != null) sEmail = sEmail.Replace("\n", "");
            sData = !string.IsNullOrWhiteSpace(sName) ? sName.Trim() : "";
            sData += "\n";
            sData += !string.IsNullOrWhiteSpace(sEmail) ? sEmail.Trim() : "";

            if (!DPCHelper.UsePipes)
            {
                // In-process path: the helper's returned string is parsed the same way as a pipe
                // reply.
                return QueryContactInfoResultToContactInfo(QuaviRex.Helpers.OutlookMessageHelper.OnOutlookMessage(QuaviRex.Helpers.OutlookMessageHelper.OutlookMessage.QueryContactInfo, sData));
            }

            ContactInfo infoResult = null;
            // The lock keeps another caller from sending or reading between this request and its
            // ReadParametersFromPipe, so the reply is not taken by someone else.
            lock (PipeHelper)
            {
                string sResult = null;
                Log.d(TAG, "QueryContactInfo(" + sName + ", " + sEmail + ")");
                if (SendPipeMessage(OutlookMessage.QueryContactInfo, sData))
                {
                    Log.d(TAG, "Waiting for response from pipes");
                    SellazaPipeHelper.SellazaPipeParameters parameters = PipeHelper.ReadParametersFromPipe();
                    if (parameters != null)
                    {
                        Log.d(TAG, "Received response");
                        if (parameters.ReadParameterString(out sResult))
                        {
                            Log.d(TAG, "Response: " + sResult);
                            infoResult = QueryContactInfoResultToContactInfo(sResult);
                        }
                    }
                    Log.d(TAG, "ReconnectPipes()");
                    // After each exchange the pipes are reconnected with a 10000 timeout before
                    // the lock is released; this runs only when the send succeeded.
                    PipeHelper.ReconnectPipes(10000);
                    Log.d(TAG, "Reconnected pipes");
                }
                Log.d(TAG, "QueryContactInfo() returning (" + (infoResult != null ? infoResult.ToString() : "null") + ")");
            }
            return infoResult;
        }

        /// <summary>
        /// Fields are newline-separated and read in a fixed order with a running index. A missing
        /// trailing field becomes null, and a numeric field that is missing or unparsable stays 0.
        /// Contact text fields pass through Decode; the next-action text fields do not.
        /// </summary>
        private static ContactInfo QueryContactInfoResultToContactInfo(string sResult)
        {
            ContactInfo infoResult = null;
            if (!string.IsNullOrWhiteSpace(sResult))
            {
                List<string> lsResult = Utility.StringToList(sResult, "\n");
                int index = 0;
                long iID = 0;
                long.TryParse(lsResult.Count > index ? lsResult[index++] : "0", out iID);
                infoResult = new ContactInfo();
                infoResult.ID = iID;
                infoResult.Name = Decode(lsResult.Count > index ? lsResult[index++] : null);
                infoResult.Company = Decode(lsResult.Count > index ? lsResult[index++] : null);
                infoResult.Phone = Decode(lsResult.Count > index ? lsResult[index++] : null);
                infoResult.TimeZone = Decode(lsResult.Count > index ? lsResult[index++] : null);
                infoResult.Address = Decode(lsResult.Count > index ? lsResult[index++] : null);
                infoResult.Email = Decode(lsResult.Count > index ? lsResult[index++] : null);
                infoResult.Note = Decode(lsResult.Count > index ? lsResult[index++] : null);
                WPF.FollowupItem item = new WPF.FollowupItem();
                long iNumbers = 0;
                List<string> lsColors = null;
                item.Colors = new List<System.Windows.Media.Color>();
                // Next-action block, in order: ID, internal ID, record type, semicolon-separated
                // colors, subject, location, emoji, start time, priority, priority text, status,
                // history type and note line.
                if (long.TryParse(lsResult.Count > index ? lsResult[index++] : "0", out iNumbers)) item.ID = iNumbers;
                if (long.TryParse(lsResult.Count > index ? lsResult[index++] : "0", out iNumbers)) item.InternalID = iNumbers;
                if (long.TryParse(lsResult.Count > index ? lsResult[index++] : "0", out iNumbers)) item.RecordType = (BaseTable.RecordType)iNumbers;
                lsColors = Utility.StringToList(lsResult.Count > index ? lsResult[index++] : null, ";");
                if (lsColors != null)
                {
                    foreach (string sColor in lsColors)
                    {
                        item.Colors.Add(Categories.ToColor(sColor));
                    }
                }
                item.Subject = lsResult.Count > index ? lsResult[index++] : null;
                item.Location = lsResult.Count > index ? lsResult[index++] : null;
                item.Emoji = lsResult.Count > index ? lsResult[index++] : null;
                if (long.TryParse(lsResult.Count > index ? lsResult[index++] : "0", out iNumbers)) item.StartTime = BaseTable.ToDateTime(iNumbers);
                if (long.TryParse(lsResult.Count > index ? lsResult[index++] : "0", out iNumbers)) item.Priority = iNumbers;
                item.PriorityString = lsResult.Count > index ? lsResult[index++] : null;
                item.Status = lsResult.Count > index ? lsResult[index++] : null;
                if (long.TryParse(lsResult.Count > index ? lsResult[index++] : "0", out iNumbers)) item.HistoryType = (Histories.HistoryType)iNumbers;
                item.NoteLine = lsResult.Count > index ? lsResult[index++] : null;
                // Example: a reply of just "12\nAnn" gives ID 12 and Name "Ann" with everything
                // else null, and no NextAction because its Subject is empty and its ID is 0.
                if (!string.IsNullOrWhiteSpace(item.Subject) || item.ID != 0)
                {
                    infoResult.NextAction = item;
                }
            }
            return infoResult;
        }

        /// <summary>
        /// Uses the in-process helper when pipes are off, unless the host is UWP and DPC is
        /// running. In that case, as when pipes are on, the request goes over the pipe and its
        /// reply is read under the PipeHelper lock.
        /// </summary>
        public static DraneBex.Helpers.SettingsInfo QuerySettingsInfo()
        {
            if (!DPCHelper.UsePipes)
            {
                // UWP doesn't support SendNotificationMessage, must use pipes when DPC is running
                if (!UWPHelper.IsUWP || !IsDPCRunning)
                {
                    if (!UWPHelper.IsUWP)
                    {
                        App.VerifyDatabaseIsCorrect();
                    }
                    return QuerySettingsInfoResultToSettingsInfo(QuaviRex.Helpers.OutlookMessageHelper.OnOutlookMessage(QuaviRex.Helpers.OutlookMessageHelper.OutlookMessage.QuerySettingsInfo, null));
                }
            }

            DraneBex.Helpers.SettingsInfo infoResult = null;
            lock (PipeHelper)
            {
                string sResult = null;
                Log.d(TAG, "QuerySettingsInfo()");
                // With no text this is sent as an OutlookCommand; QuerySettingsInfo never takes
                // the in-process branch in SendPipeMessage, so it always reaches the pipe path.
                if (SendPipeMessage(OutlookMessage.QuerySettingsInfo))
                {
                    Log.d(TAG, "Waiting for response from pipes");
                    SellazaPipeHelper.SellazaPipeParameters parameters = PipeHelper.ReadParametersFromPipe();
                    if (parameters != null)
                    {
                        Log.d(TAG, "Received response");
                        if (parameters.ReadParameterString(out sResult) && !string.IsNullOrWhiteSpace(sResult))
                        {
                            infoResult = QuerySettingsInfoResultToSettingsInfo(sResult);
                        }
                    }
                    Log.d(TAG, "ReconnectPipes()");
                    PipeHelper.ReconnectPipes(10000);
                    Log.d(TAG, "Reconnected pipes");
                }
                Log.d(TAG, "QuerySettingsInfo() returning (" + (infoResult != null ? infoResult.ToString() : "null") + ")");
            }
            return infoResult;
        }

        /// <summary>
        /// The first field is the theme number (Decode applied, 0 if unparsable), followed by
        /// background file, app data path and username; for example "2\nbg.png" gives theme 2, that
        /// file, and null for the rest.
        /// </summary>
        private static DraneBex.Helpers.SettingsInfo QuerySettingsInfoResultToSettingsInfo(string sResult)
        {
            DraneBex.Helpers.SettingsInfo infoResult = null;
            if (!string.IsNullOrWhiteSpace(sResult))
            {
                List<string> lsResult = Utility.StringToList(sResult, "\n");
                long iTheme = 0;
                long.TryParse(Decode(lsResult.Count > 0 ? lsResult[0] : null), out iTheme);
                infoResult = new DraneBex.Helpers.SettingsInfo();
                infoResult.Theme = (DraneBex.Helpers.ThemeOption)iTheme;
                infoResult.BackgroundFile = lsResult.Count > 1 ? lsResult[1] : null;
                infoResult.AppDataPath = lsResult.Count > 2 ? lsResult[2] : null;
                infoResult.Username = lsResult.Count > 3 ? lsResult[3] : null;
            }
            return infoResult;
        }

        /// <summary>
        /// Turns the two-character sequences backslash-n and backslash-t back into a newline and a
        /// tab, so a field can carry them inside the newline-separated reply. Null and empty pass
        /// through.
        /// </summary>
        private static string Decode(string sValue)
        {
            if (!string.IsNullOrEmpty(sValue))
            {
                sValue = sValue.Replace("\\n", "\n");
                sValue = sValue.Replace("\\t", "\t");
            }
            return sValue;
        }

        /// <summary>
        /// Inverse of Decode: escapes newline and tab as backslash-n and backslash-t. Null and
        /// empty pass through.
        /// </summary>
        private static string Encode(string sValue)
        {
            if (!string.IsNullOrEmpty(sValue))
            {
                sValue = sValue.Replace("\n", "\\n");
                sValue = sValue.Replace("\t", "\\t");
            }
            return sValue;
        }

        /// <summary>
        /// Sends under the PipeHelper lock but reads no reply and does not reconnect; the result is
        /// only logged.
        /// </summary>
        public static void OpenFollowup(DraneBex.WPF.FollowupItem followup)
        {
            App.VerifyDatabaseIsCorrect();

            lock (PipeHelper)
            {
                bool bResult = false;
                string sData = null;
                // Payload is id, internal id and record type as a number, one per line, for example
                // "12\n0\n3".
                sData = followup.ID.ToString();
                sData += "\n" + followup.InternalID.ToString();
                sData += "\n" + ((long)followup.RecordType).ToString();
                Log.d(TAG, "OpenFollowup()");
                if (SendPipeMessage(OutlookMessage.OpenFollowup, sData))
                {
                    bResult = true;
                }
                Log.d(TAG, "OpenFollowup() returning " + bResult.ToString());
            }
        }

        public static void AddFollowupEvent(long lContactID)
        {
            AddFollowup(OutlookMessage.FollowupAddEvent, lContactID);
        }

        public static void AddFollowupTask(long lContactID)
        {
            AddFollowup(OutlookMessage.FollowupAddTask, lContactID);
        }

        public static void AddFollowupCall(long lContactID)
        {
            AddFollowup(OutlookMessage.FollowupAddCall, lContactID);
        }

        /// <summary>
        /// Ignores any message except the three follow-up kinds. The payload is the contact id as
        /// decimal text, for example 42 sends "42"; no reply is read.
        /// </summary>
        private static void AddFollowup(OutlookMessage message, long lContactID)
        {
            App.VerifyDatabaseIsCorrect();

            if (message != OutlookMessage.FollowupAddCall && message != OutlookMessage.FollowupAddEvent && message != OutlookMessage.FollowupAddTask) return;

            lock (PipeHelper)
            {
                bool bResult = false;
                string sData = null;
                sData = lContactID.ToString();
                Log.d(TAG, "AddFollowup(" + message.ToString() + ")");
                if (SendPipeMessage(message, sData))
                {
                    bResult = true;
                }
                Log.d(TAG, "AddFollowup() returning " + bResult.ToString());
            }
        }

        /// <summary>
        /// Builds the same name and email payload as QueryContactInfo. No reply is read, but after
        /// a successful send the pipes are reconnected inside the lock.
        /// </summary>
        public static void EditContact(string sName, string sEmail)
        {
            App.VerifyDatabaseIsCorrect();

            if (string.IsNullOrEmpty(sName) && string.IsNullOrEmpty(sEmail))
            {
                Log.d(TAG, "EditContact() no data, skipping");
                return;
            }

            lock (PipeHelper)
            {
                string sData = null;
                if (sName != null) sName = sName.Replace("\n", "");
                if (sEmail != null) sEmail = sEmail.Replace("\n", "");
                sData = !string.IsNullOrWhiteSpace(sName) ? sName.Trim() : "";
                sData += "\n";
                sData += !string.IsNullOrWhiteSpace(sEmail) ? sEmail.Trim() : "";

                Log.d(TAG, "EditContact(" + sName + ", " + sEmail + ")");
                if (SendPipeMessage(OutlookMessage.EditContact, sData))
                {
                    Log.d(TAG, "ReconnectPipes()");
                    PipeHelper.ReconnectPipes(10000);
                    Log.d(TAG, "Reconnected pipes");
                }
                Log.d(TAG, "EditContact() returning");
            }

        }
        private static void OnOpenEmail(string sEmailID)
        {
            if (OpenEmailCommand != null)
            {
                OpenEmailCommand.Invoke(null, new OpenEmailArgs(sEmailID));
            }
        }

        /// <summary>
        /// Runs on the listener's captured context and uses only the directory of the given file.
        /// When no database is open, the database is encrypted and no password is stored, the user
        /// is prompted instead of the database being opened.
        /// </summary>
        private static void OnDatabaseChanged(string sDatabaseFile)
        {
            Log.d(TAG, "OnDatabaseChanged(" + sDatabaseFile + ")");
            string sPath = System.IO.Path.GetDirectoryName(sDatabaseFile);

            if (QuaviRex.App.DB == null && QuaviRex.App.IsEncryptedDB && QuaviRex.App.IsEncryptionPasswordStored == false)
            {
                QuaviRex.App.CurrentApp.ShowOpenEncryptedDatabasePrompt();
            }
            else
            {
                QuaviRex.App.OpenOrCreateDatabase(sPath, QuaviRex.App.DatabaseOperation.Ignore, true);
            }
        }

        private static void OnRecordChanged(BaseTable.RecordType recordType)
        {
            Log.d(TAG, "OnRecordChanged(" + recordType.ToString() + ")");
            // Only these record kinds trigger a refresh of the add-in (companies are contact records);
            // other kinds are logged and ignored.
            if (recordType == BaseTable.RecordType.Contact ||
                recordType == BaseTable.RecordType.Event || recordType == BaseTable.RecordType.Task ||
                recordType == BaseTable.RecordType.History || recordType == BaseTable.RecordType.Deal)
            {
                Globals.ThisAddIn.Refresh();
            }
        }

        /// <summary>
        /// Sets the flag before cancelling so the unblocked task and its continuation see it and do
        /// not restart. Wait blocks only until the current listen task ends, not until its
        /// continuation runs.
        /// </summary>
        public static void StopPipeListener()
        {
            Log.d(TAG, "StopPipeListener()");
            if (PipeListenerTask != null)
            {
                PipeListenerCancel = true;
                PipeListener.Cancel();
                PipeListenerTask.Wait();
                PipeListenerTask.Dispose();
                PipeListenerTask = null;
            }
        }

        /// <summary>
        /// Closes and clears the shared database so later code finds none open.
        /// </summary>
        private static void OnCloseDB()
        {
            Log.d(TAG, "OnCloseDB()");
            if (QuaviRex.App.DB != null)
            {
                QuaviRex.App.DB.CloseDatabase();
                QuaviRex.App.DB = null;
            }
        }

        /// <summary>
        /// Runs on the listener's background task. Reloads preferences, then copies QuaviRex.Log's
        /// enabled flag to the Log used here.
        /// </summary>
        private static void OnPreferencesChanged()
        {
            Log.d(TAG, "OnPreferencesChanged()");
            QuaviRex.App.CurrentApp.LoadPreferences();
            Log.Enabled = QuaviRex.Log.Enabled;
            if (Log.Enabled)
            {
                Log.d(TAG, "OnPreferencesChanged() Logging Enabled");
            }
        }
    }
}
