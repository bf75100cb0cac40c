using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace QuoteWerks
{
    /// <summary>
    /// The application object as clients see it (ProgID "QuoteWerks.Application"): the
    /// _Application members plus the events of its source interface. Like _Application it is
    /// matched by the GUID of the program's default interface.
    /// </summary>
    [ComImport, Guid("F9645556-065C-457E-86BE-6FB4328DDCA8")]
    public interface Application : _Application, __Application_Event
    {
    }

    /// <summary>
    /// The source interface the program calls back on. Its IID and DispIds must match the
    /// program's type library; the values here are placeholders until they are taken from it.
    /// </summary>
    [ComImport, Guid("f75baa3b-4879-47d5-9148-836829d2107d"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface __Application
    {
        [DispId(1)]
        void AfterOpenDocument();

        [DispId(2)]
        void AfterSaveDocument([In] short iResult);
    }

    /// <summary>
    /// Events of the application object. On a COM object the runtime hands += and -= to
    /// __Application_EventProvider; an object written in .NET implements the events itself.
    /// </summary>
    [ComEventInterface(typeof(__Application), typeof(__Application_EventProvider)), ComVisible(false)]
    public interface __Application_Event
    {
        event __Application_AfterOpenDocumentEventHandler AfterOpenDocument;

        event __Application_AfterSaveDocumentEventHandler AfterSaveDocument;
    }

    /// <summary>
    /// Connects handlers to the COM object's connection point for __Application, one sink per
    /// DispId, through ComEventsHelper.
    /// </summary>
    internal sealed class __Application_EventProvider : __Application_Event
    {
        private static readonly Guid IID = typeof(__Application).GUID;

        private readonly object m_source;

        public __Application_EventProvider(object source)
        {
            m_source = source;
        }

        public event __Application_AfterOpenDocumentEventHandler AfterOpenDocument
        {
            add { ComEventsHelper.Combine(m_source, IID, 1, value); }
            remove { ComEventsHelper.Remove(m_source, IID, 1, value); }
        }

        public event __Application_AfterSaveDocumentEventHandler AfterSaveDocument
        {
            add { ComEventsHelper.Combine(m_source, IID, 2, value); }
            remove { ComEventsHelper.Remove(m_source, IID, 2, value); }
        }
    }
}
