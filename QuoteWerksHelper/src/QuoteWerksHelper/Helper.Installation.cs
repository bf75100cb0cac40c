using System;

using Microsoft.VisualBasic;

namespace QuoteWerksHelper
{
    public static partial class Helper
    {
        #region QuoteWerksBackend.Installation

        /// <summary>
        /// The default installation known to the backend, created by ProgID on each read; null
        /// when the backend cannot be created.
        /// </summary>
        public static QuoteWerksBackend.Installation Install
        {
            get
            {
                QuoteWerksBackend.Installation Install = null;
                try
                {
                    QuoteWerksBackend.Installations Installs = Interaction.CreateObject("QuoteWerksBackend.Installations") as QuoteWerksBackend.Installations;
                    if (Installs != null)
                        Install = Installs.DefaultInstallation;
                }
                catch { }
                return Install;
            }
        }

        /// <summary>
        /// True where there is no COM (not Windows): there a ProgID names a managed class with that
        /// [ProgId], which GetObject("", ProgID) and CreateObject create.
        /// </summary>
        private static bool NoCom
        {
            get { return Environment.OSVersion.Platform != PlatformID.Win32NT; }
        }

        #endregion
    }
}
