// Stand-in of the quoting program's application object (ProgID "QuoteWerks.Application") with its
// document and line-item functions. Every instance works on the shared QuoteProgram state; like
// attaching to the program, creating one fails while the program is not running.
using System;
using System.Runtime.InteropServices;

using QuoteWerks;

namespace QuoteWerksStandIn
{
    [ProgId("QuoteWerks.Application")]
    public class Application : QuoteWerks.Application
    {
        public Application()
        {
            if (!QuoteProgram.Running)
                throw new COMException("The program is not running", unchecked((int)0x800401E3));
        }

        public void BringToFocus()
        {
            QuoteProgram.Focus();
        }

        /// <summary>Menu actions; "" when done, else the error. Only CallMenuFileSave is
        /// known.</summary>
        public string DoAction(string sAction, string sParm1 = null, string sParm2 = null, string sParm3 = null, string sParm4 = null, string sParm5 = null)
        {
            if (string.Equals(sAction, "CallMenuFileSave", StringComparison.OrdinalIgnoreCase))
                return QuoteProgram.Save();
            return "Unknown action: " + sAction;
        }

        public QuoteWerks.DocFunctions DocFunctions
        {
            get { return new DocFunctions(); }
        }

        public QuoteWerks.ItemFunctions ItemFunctions
        {
            get { return new ItemFunctions(); }
        }

        public event __Application_AfterOpenDocumentEventHandler AfterOpenDocument
        {
            add { QuoteProgram.Connect(value, true); }
            remove { QuoteProgram.Connect(value, false); }
        }

        public event __Application_AfterSaveDocumentEventHandler AfterSaveDocument
        {
            add { QuoteProgram.Connect(value, true); }
            remove { QuoteProgram.Connect(value, false); }
        }
    }

    public class DocFunctions : QuoteWerks.DocFunctions
    {
        public short DocumentNew(string sDocType)
        {
            return QuoteProgram.NewDocument(sDocType);
        }

        public short DocumentOpen(string sFieldName, string sValue)
        {
            return QuoteProgram.OpenDocument(sFieldName, sValue);
        }

        public string GetDocumentHeaderValue(string sFieldName)
        {
            return QuoteProgram.GetHeader(sFieldName);
        }

        /// <summary>bRefresh redraws the window; there is none here.</summary>
        public short SetDocumentHeaderValue(string sFieldName, object vValue, bool bRefresh = false)
        {
            return QuoteProgram.SetHeader(sFieldName, vValue);
        }
    }

    public class ItemFunctions : QuoteWerks.ItemFunctions
    {
        public short LineItemCount
        {
            get { return QuoteProgram.LineItemCount; }
        }

        public string LineItemGetValue(short iIndex, string sFieldName)
        {
            return QuoteProgram.GetLineItem(iIndex, sFieldName);
        }
    }
}
