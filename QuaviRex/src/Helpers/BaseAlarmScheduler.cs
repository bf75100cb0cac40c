namespace QuaviRex.Helpers
{
    /// <summary>
    /// Base of the alarm scheduler (AlarmHelper): alarm offsets and snooze lengths are kept in
    /// milliseconds.
    /// </summary>
    public abstract class BaseAlarmScheduler
    {
        public const long MS_IN_MIN = 60 * 1000;
    }
}
