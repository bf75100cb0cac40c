/*
 * Extends a font option with a custom font name, so two options are equal only when both the base
 * option and that name match.
 */
using QuaviRex.Options;
using QuaviRex.Prefs;
using System;

namespace QuaviRex.Converters
{
    public class FontOptionInfo : BaseOption<GeneralPrefs.FontOption>
    {
        public string FontNameOther { get; set; }

        public FontOptionInfo( string sName, GeneralPrefs.FontOption oValue, string sFontNameOther ) : base( sName, oValue )
        {
            FontNameOther = sFontNameOther;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (!(obj is FontOptionInfo))
                return false;

            FontOptionInfo compare = obj as FontOptionInfo;

            return base.Equals(compare) && string.Equals(FontNameOther, compare.FontNameOther);
        }

        /// <summary>
        /// Equal options share the same name, so adding its hash keeps equal objects on equal
        /// hashes; a null or empty name adds nothing.
        /// </summary>
        public override int GetHashCode()
        {
            int iHash = base.GetHashCode();

            if (!string.IsNullOrEmpty(FontNameOther))
                iHash += FontNameOther.GetHashCode();

            return iHash;
        }
    }
}
