/*
 * Lists the phone call options: None, FCM, or WindowsDialer.
 */
namespace QuaviRex.Options
{
    public enum PhoneCallType
    {
        None,
        FCM,
        WindowsDialer
    }
}
