/*
 * Describes one floating window, with its page URI, page parameters, display names, bounds,
 * instance number and state flags, and round-trips it through a JSON string. ToJSONString writes
 * every field plus a Parameters array. LoadJSONString, which the string constructor also calls,
 * reads the same layout back and treats Enabled, Memorized and Locked as optional.
 */
using QuaviRex.Pages;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;

namespace QuaviRex.Helpers
{
    public class FloatingWindowHelper
	{
        private const string TAG = "FloatingWindowHelper";
        /// <summary>
        /// Guid.Empty means no ID has been set, and ToString then leaves the ID out.
        /// </summary>
        public System.Guid ID = System.Guid.Empty;
        public System.Uri PageUri;
        public PageParameters Parameters;
        public string PageDisplayName;
        /// <summary>
        /// Rect.Empty has negative-infinite width and height. ToJSONString writes those values as
        /// they are, and LoadJSONString turns any negative width or height back into Rect.Empty.
        /// </summary>
        public Rect WindowSize = Rect.Empty;
        public string WindowSizeName;
        public int Instance = 1;
        public bool TitleBarMiniMode;
        public bool Enabled;
        public bool Memorized;
        public bool Locked;

		public FloatingWindowHelper()
		{ }

		public FloatingWindowHelper(string sJSON)
        {
            // The bool result is dropped. On a parse failure, fields assigned before the error
            // keep their new values and the rest keep their defaults.
            LoadJSONString(sJSON);
        }

        /// <summary>
        /// PageUri and Parameters must both be set, since both are dereferenced here.
        /// </summary>
        public string ToJSONString()
        {
            JObject Json = new JObject();
            Json.Add("ID", ID.ToString());
            Json.Add("PageDisplayName", PageDisplayName);
            Json.Add("WindowSizeName", WindowSizeName);
            // Stored as "left top width height" using current-culture number formatting, so
            // Rect(10, 20, 300, 200) becomes "10 20 300 200". LoadJSONString reads the four parts
            // back by position.
            Json.Add("WindowSize", (WindowSize.Left.ToString() + " " + WindowSize.Top.ToString() + " " + WindowSize.Width.ToString() + " " + WindowSize.Height.ToString()));
            Json.Add("PageUri", PageUri.ToString());
            Json.Add("Instance", Instance);
            Json.Add("TitleBarMiniMode", TitleBarMiniMode);
            Json.Add("Enabled", Enabled);
            Json.Add("Memorized", Memorized);
            Json.Add("Locked", Locked);

            JArray Parameters = new JArray();
            JObject Param = null;
            foreach (string sKey in this.Parameters.Parameters.Keys)
            {
                Param = new JObject();
                Param.Add("Parameter", sKey);
                // Only string and long values get a Value. Any other type is written with just the
                // Parameter name, and LoadJSONString skips entries that have no Value.
                if (this.Parameters[sKey] is string)
                {
                    Param.Add("Value", this.Parameters.GetString(sKey));
                }
                else if (this.Parameters[sKey] is long)
                {
                    Param.Add("Value", this.Parameters.GetLong(sKey));
                }
                Parameters.Add(Param);
            }
            Json.Add("Parameters", Parameters);
            return Json.ToString();
        }

        /// <summary>
        /// Returns false for null or empty input and on any exception. ID, PageDisplayName,
        /// WindowSizeName, PageUri, Instance, TitleBarMiniMode, WindowSize and Parameters must all
        /// be present. A missing key indexes to null and the ToObject call on it then throws.
        /// </summary>
        public bool LoadJSONString(string sJSON)
        {
            if (string.IsNullOrEmpty(sJSON))
            {
                return false;
            }
            bool bSuccess = false;
            try
            {
                JObject Json = JObject.Parse(sJSON);
                ID = System.Guid.Parse(Json["ID"].ToObject<string>());
                PageDisplayName = Json["PageDisplayName"].ToObject<string>();
                WindowSizeName = Json["WindowSizeName"].ToObject<string>();
                PageUri = new System.Uri(Json["PageUri"].ToObject<string>(), UriKind.RelativeOrAbsolute);
                Instance = Json["Instance"].ToObject<int>();
                TitleBarMiniMode = Json["TitleBarMiniMode"].ToObject<bool>();
                // Optional keys: when a key is absent, the current value is kept.
                if (Json.ContainsKey("Enabled"))
                {
                    Enabled = Json["Enabled"].ToObject<bool>();
                }
                if (Json.ContainsKey("Memorized"))
                {
                    Memorized = Json["Memorized"].ToObject<bool>();
                }
                if (Json.ContainsKey("Locked"))
                {
                    Locked = Json["Locked"].ToObject<bool>();
                }
                string sWindowSize = Json["WindowSize"].ToObject<string>();
                if (!string.IsNullOrEmpty(sWindowSize))
                {
                    string[] sarray = Utility.StringToArray(sWindowSize, " ");
                    double dWidth = double.Parse(sarray[2]);
                    double dHeight = double.Parse(sarray[3]);
                    // A negative width or height marks a serialised Rect.Empty.
                    WindowSize = (dWidth < 0 || dHeight < 0) ? Rect.Empty : new Rect(double.Parse(sarray[0]), double.Parse(sarray[1]), dWidth, dHeight);
                }
                JArray Parameters = Json["Parameters"].ToObject<JArray>();
                JToken Value = null;
                if (Parameters != null)
                {
                    // The collection is replaced, not merged, so any earlier parameters are
                    // dropped.
                    this.Parameters = new PageParameters();
                    foreach (JObject Param in Parameters)
                    {
                        Value = Param["Value"];
                        if (Value != null)
                        {
                            if (Value.Type == JTokenType.String)
                            {
                                this.Parameters.Add(Param["Parameter"].ToObject<string>(), Value.ToObject<string>());
                            }
                            else if (Value.Type == JTokenType.Integer)
                            {
                                this.Parameters.Add(Param["Parameter"].ToObject<string>(), Value.ToObject<long>());
                            }
                        }
                    }
                }
                bSuccess = true;
			}
			catch (System.Exception exception)
			{
                Log.e(TAG, "LoadJSONString() failed\n" + sJSON, exception);
			}
            return bSuccess;
		}

        public override string ToString()
        {
            // Builds "uri id rect " with a trailing space, leaving out the URI when it is null and
            // the ID when it is Guid.Empty.
            string sValue = "";
            if (PageUri != null)
            {
                sValue += PageUri.ToString() + " ";
            }
            if (ID != System.Guid.Empty)
            {
                sValue += ID.ToString() + " ";
            }
            sValue += this.WindowSize.ToString() + " ";

            return sValue;
        }
	}
}
