namespace DraneBex
{
    public sealed partial class ThisAddIn
    {
        /// <summary>The add-in's task panes, created in InitializeControls.</summary>
        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;

        /// <summary>The mail program's application, handed in by the host in Initialize.</summary>
        internal Microsoft.Office.Interop.Outlook.Application Application;

        /// <summary>
        /// The ribbons the mail program shows for the add-in.
        /// </summary>
        protected override Microsoft.Office.Tools.Ribbon.RibbonBase[] CreateRibbonObjects()
        {
            return new Microsoft.Office.Tools.Ribbon.RibbonBase[] { Globals.Ribbons.RibbonMain };
        }
    }

    /// <summary>
    /// The add-in's global objects: the add-in itself, the factory the host made it with, and its
    /// ribbons.
    /// </summary>
    internal sealed partial class Globals
    {
        private static ThisRibbonCollection _Ribbons;

        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn { get; set; }

        internal static Microsoft.Office.Tools.Outlook.Factory Factory { get; set; }

        internal static ThisRibbonCollection Ribbons
        {
            get
            {
                if (_Ribbons == null)
                    _Ribbons = new ThisRibbonCollection();
                return _Ribbons;
            }
        }
    }

    /// <summary>
    /// One instance of each ribbon, made on first use (after the factory is set).
    /// </summary>
    internal sealed partial class ThisRibbonCollection
    {
        private RibbonMain _RibbonMain;

        internal RibbonMain RibbonMain
        {
            get
            {
                if (_RibbonMain == null)
                    _RibbonMain = new RibbonMain();
                return _RibbonMain;
            }
        }
    }
}
