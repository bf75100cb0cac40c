namespace QuaviRex.Controls
{
    /// <summary>
    /// Callback signatures raised when a date or a date and time is chosen.
    /// </summary>
    public delegate void DateSelectedHandler(object source, DateSelectedArgs e);
    public delegate void DateTimeSelectedHandler(object source, DateTimeSelectedArgs e);
}
