using System.Collections.Generic;
using QuaviRex.Prefs;

namespace QuaviRex.Options
{
    /// <summary>
    /// Choice of the CRM style (AppPrefs.CRMStyle) in the settings and the setup wizard.
    /// </summary>
    public class CRMStyleOption : BaseOption<AppPrefs.CRMStyleOption>
    {
        public CRMStyleOption(string sName, AppPrefs.CRMStyleOption value)
            : base(sName, value)
        {
        }

        public static List<CRMStyleOption> All
        {
            get
            {
                return new List<CRMStyleOption>()
                {
                    new CRMStyleOption(App.GetString("CRMStyleActivityType"), AppPrefs.CRMStyleOption.ActivityType),
                    new CRMStyleOption(App.GetString("CRMStyleActivityTypeEmoji"), AppPrefs.CRMStyleOption.ActivityTypeEmoji),
                    new CRMStyleOption(App.GetString("CRMStyleAct"), AppPrefs.CRMStyleOption.Act),
                    new CRMStyleOption(App.GetString("CRMStyleGoldmine"), AppPrefs.CRMStyleOption.Goldmine),
                    new CRMStyleOption(App.GetString("CRMStylePHONESlips"), AppPrefs.CRMStyleOption.PHONESlips),
                };
            }
        }
    }
}
