/*
 * Plain holder for theme, background file, app-data path and username; ToString lists them as
 * bracketed Name=value pairs.
 */
namespace DraneBex.Helpers
{
    public class SettingsInfo
    {
        public ThemeOption Theme;
        public string BackgroundFile;
        public string AppDataPath;
        public string Username;

        public override string ToString()
        {
            return "[Theme=" + Theme.ToString() + "], [BackgroundFile=" + BackgroundFile + "], [AppDataPath=" + AppDataPath + "], [Username=" + Username + "]";
        }
    }
}
