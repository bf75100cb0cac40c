/*
 * Sends Firebase Cloud Messaging push messages that ask a device to place a phone call.
 * SendCallPhoneMessage builds the data payload and notification text, then SendMessage validates
 * the input and sends synchronously through FirebaseMessaging.DefaultInstance. DefaultInstance
 * depends on AppInstance having created the default FirebaseApp. AppInstance builds that app
 * lazily from service-account JSON, which CredentialStream decrypts from the three hex constants
 * through AesEncryptionHelper. CreateEncryptedCredentialDataForCode produces constants in that
 * same form from a JSON file.
 */
using FirebaseAdmin;
using FirebaseAdmin.Messaging;
using Google.Apis.Auth.OAuth2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace QuaviRex.Helpers
{
	static class FirebaseCloudMessagingHelper
	{
        // Define TAG for logging
        private const string TAG = "FirebaseCloudMessagingHelper";

        // Constants for message data keys
        private const string MESSAGE_DATA_NAME = "DPC.FCM.Name";
        private const string MESSAGE_DATA_PHONE = "DPC.FCM.Phone";
        private const string MESSAGE_DATA_ACTION = "DPC.FCM.Action";
        private const string MESSAGE_DATA_MESSAGE = "DPC.FCM.Message";
        private const string MESSAGE_DATA_ID = "DPC.FCM.ID";
        /// <summary>
        /// Values stored under MESSAGE_DATA_ACTION to tell the receiving app which action to take.
        /// </summary>
        private const string ACTION_CALL = "Action.Call";
        private const string ACTION_TEXT_MESSAGE = "Action.TextMessage";

        /// <summary>
        /// Hex strings that CredentialStream decodes with FromHexString into the AES ciphertext,
        /// key and IV. CreateEncryptedCredentialDataForCode prints declarations in exactly this
        /// form.
        /// </summary>
        private const string CredentialEncryptedData = @"ENCRYPTED_CREDENTIAL_DATA_PLACEHOLDER";
        private const string CredentialEncryptedKey = @"ENCRYPTED_CREDENTIAL_KEY_PLACEHOLDER";
        private const string CredentialEncryptedIV = @"ENCRYPTED_CREDENTIAL_IV_PLACEHOLDER";

		/// <summary>
		/// Cached default app; it stays null until creation succeeds.
		/// </summary>
		static FirebaseApp _AppInstance = null;

        // Lazy initialization of FirebaseApp instance
        static FirebaseApp AppInstance {
            get {
                // If creation fails the field stays null, so every later access repeats the
                // decrypt-and-create attempt. Callers get null until one attempt succeeds.
                if (_AppInstance == null)
                {
                    try
                    {
                        GoogleCredential credential = null;
                        // The stream is disposed once the credential has been read. A null stream
                        // is allowed by using and just leaves credential null.
                        using (Stream serviceAccountStream = CredentialStream)
                        {
                            if (serviceAccountStream != null)
                            {
                                // Load the credentials from the stream
                                credential = GoogleCredential.FromStream(serviceAccountStream);
                            }
                        }
                        // Initialize FirebaseApp with the loaded credentials
                        if (credential != null)
                        {
                            // No app name is given, so this creates the default app that
                            // FirebaseMessaging.DefaultInstance in SendMessage relies on.
                            _AppInstance = FirebaseApp.Create(new AppOptions
                            {
                                Credential = credential,
                            });
                        }
                        else
                        {
                            Log.e(TAG, "AppInstance failed to be created");
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.e(TAG, "AppInstance [get] failed", exception);
                    }
                }
                return _AppInstance;
            }
        }

        // Property to access the credential stream
        static Stream CredentialStream {
            get {
                // Decrypts again on each access and returns a new stream each time. Blank or
                // whitespace JSON yields null, which AppInstance then logs as a failed creation.
                var json = AesEncryptionHelper.DecryptString(AesEncryptionHelper.FromHexString(CredentialEncryptedData), AesEncryptionHelper.FromHexString(CredentialEncryptedKey), AesEncryptionHelper.FromHexString(CredentialEncryptedIV));
                if (!string.IsNullOrWhiteSpace(json))
                {
                    return new MemoryStream(Encoding.UTF8.GetBytes(json));
                }
                return null;
            }
        }

        // Method to send a message to a specific token
        static bool SendMessage(string sToken, Dictionary<string, string> values, string sNotificationText, out string sError)
        {
            sError = null;
            // Checked first because reading AppInstance also triggers the lazy app creation that
            // DefaultInstance below needs. Each of these validation failures returns false with
            // sError left null.
            if (AppInstance == null)
            {
                Log.d(TAG, "SendMessage() failed to load AppInstance (" + sNotificationText + ")");
                return false;
            }
            if (string.IsNullOrWhiteSpace(sToken))
            {
                Log.d(TAG, "SendMessage() failed, invalid token (" + sNotificationText + ")");
                return false;
            }
            if (values == null)
            {
                Log.d(TAG, "SendMessage() failed, invalid data (" + sNotificationText + ")");
                return false;
            }

            // Send the FCM message
            bool bSuccess = false;
            Log.d(TAG, "SendMessage(" + sNotificationText + ")");
            try
            {
				var message = new Message
                {
                    Token = sToken.Trim(),
                    Data = values,
                    Notification = new Notification
					{
                        Title = App.GetString("AppName"),
						Body = sNotificationText
					}
				};
                // Wait blocks until the send completes. On success, Result is the message ID
                // string the send returns; on failure the error comes out as an AggregateException
                // wrapping the original exception.
                var task = FirebaseMessaging.DefaultInstance.SendAsync(message);

				task.Wait();
                Log.d(TAG, "SendMessage() Result: " + task.Result);
                bSuccess = true;
			}
            catch(Exception exception)
            {
                // Firebase errors are unwrapped into sError for the caller to show and are not
                // logged. NotFound becomes the localised InvalidFCMID text and any other code
                // becomes its enum name. Every other exception is only logged, leaving sError
                // null.
                bool bShowError = false;
                if (exception is AggregateException)
                {
                    if ((exception as AggregateException).InnerException is FirebaseMessagingException firebaseException)
                    {
                        if (firebaseException.ErrorCode == ErrorCode.NotFound)
                        {
                            sError = App.GetString("InvalidFCMID");
                        }
                        else
                        {
                            sError = firebaseException.ErrorCode.ToString();
                        }
                        bShowError = true;
                    }
                }
                if (!bShowError)
                {
                    Log.e(TAG, "SendMessage() failed (" + sNotificationText + ")", exception);
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Returns false with sError null when the token or phone is blank; otherwise it returns
        /// SendMessage's result and error.
        /// </summary>
        public static bool SendCallPhoneMessage(string sToken, string sPhone, string sName, out string sError)
        {
            sError = null;
            if (string.IsNullOrWhiteSpace(sToken))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(sPhone))
            {
                return false;
            }

            // Build values
            Dictionary<string, string> Values = new Dictionary<string, string>();
            // The notification names the contact when a non-blank name is given and falls back to
            // the phone number otherwise.
            string sNotificationText = App.GetString("CallPhone", !string.IsNullOrWhiteSpace(sName) ? sName : sPhone);
            // The name is stored as passed even when blank or null.
            Values[MESSAGE_DATA_NAME] = sName;
            Values[MESSAGE_DATA_PHONE] = sPhone;
            Values[MESSAGE_DATA_ACTION] = ACTION_CALL;
            // A new GUID per message gives each request its own ID in the payload.
            Values[MESSAGE_DATA_ID] = System.Guid.NewGuid().ToString();

            // Send the FCM message
            return SendMessage(sToken, Values, sNotificationText, out sError);
        }

        /// <summary>
        /// Reads google-server-key.json from App.AppDataPath and encrypts it with a randomly
        /// generated key and IV. It then logs the three constant declarations, in hex, in the same
        /// form as the ones above. Nothing is logged if any of the three byte arrays is null.
        /// </summary>
        static void CreateEncryptedCredentialDataForCode()
        {
            string googleServerKeyJsonString = File.ReadAllText(Path.Combine(App.AppDataPath, "google-server-key.json"));
            byte[] ivBytes = null;
            byte[] keyBytes = null;
            byte[] encodedBytes = null;
            var sb = new StringBuilder();
            encodedBytes = AesEncryptionHelper.EncryptStringRandom(googleServerKeyJsonString, out keyBytes, out ivBytes);
            if (encodedBytes != null && ivBytes != null && keyBytes != null)
            {
                sb.Append("private const string CredentialEncryptedData = \"" + AesEncryptionHelper.ToHexString(encodedBytes) + "\";\n");
                sb.Append("private const string CredentialEncryptedKey = \"" + AesEncryptionHelper.ToHexString(keyBytes) + "\";\n");
                sb.Append("private const string CredentialEncryptedIV = \"" + AesEncryptionHelper.ToHexString(ivBytes) + "\";\n");
                Log.d(TAG, "CreateEncryptedCredentialDataForCode()\n" + sb.ToString());
            }
        }
    }
}
