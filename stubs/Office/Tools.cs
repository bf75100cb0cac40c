// Stand-in for the add-in runtime (Microsoft.Office.Tools, Microsoft.Office.Tools.Outlook), which is
// not served here: the add-in base class with its Startup/Shutdown events and start calls, the factory
// that creates the add-in and its task-pane collection, and task panes that show the add-in's WinForms
// control in a tool window of their own (dock positions are only stored).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace Microsoft.Office.Tools
{
    /// <summary>Data cache a host may offer through the service provider; none by default.</summary>
    public interface IDataHost
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object hostItem);
        void StartCaching(object hostItem, string memberName);
        void StopCaching(object hostItem, string memberName);
        bool IsCached(object hostItem, string memberName);
        bool NeedsFill(object hostItem, string memberName);
    }

    public abstract class AddInBase : IEntryPoint
    {
        public event EventHandler Startup;
        public event EventHandler Shutdown;

        public void BeginInit() { }
        public void EndInit() { }

        protected virtual void Initialize() { }
        protected virtual void InitializeDataBindings() { }
        protected virtual void FinishInitialization() { }
        protected virtual RibbonBase[] CreateRibbonObjects() { return new RibbonBase[0]; }
        protected virtual void OnStartup() { Startup?.Invoke(this, EventArgs.Empty); }
        protected virtual void OnShutdown() { Shutdown?.Invoke(this, EventArgs.Empty); }

        void IEntryPoint.Initialize() { Initialize(); }
        void IEntryPoint.InitializeDataBindings() { InitializeDataBindings(); }
        void IEntryPoint.FinishInitialization() { FinishInitialization(); }
        RibbonBase[] IEntryPoint.CreateRibbons() { return CreateRibbonObjects(); }
        void IEntryPoint.OnShutdown() { OnShutdown(); }
    }

    public class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IDisposable
    {
        private readonly List<CustomTaskPane> _Panes = new List<CustomTaskPane>();

        public CustomTaskPane Add(UserControl control, string title)
        {
            var pane = new CustomTaskPane(control, title);
            _Panes.Add(pane);
            return pane;
        }

        public void BeginInit() { }
        public void EndInit() { }

        public void Dispose()
        {
            foreach (var pane in _Panes)
                pane.Dispose();
            _Panes.Clear();
        }

        public IEnumerator<CustomTaskPane> GetEnumerator() { return _Panes.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>
    /// Shows its control in a tool window; Visible, Width and Height are the window's. Closing the
    /// window hides the pane, as closing a docked pane does.
    /// </summary>
    public class CustomTaskPane : IDisposable
    {
        private readonly Form _Window;

        internal CustomTaskPane(UserControl control, string title)
        {
            Control = control;
            Title = title;
            _Window = new Form { Text = title, ShowInTaskbar = false, FormBorderStyle = FormBorderStyle.SizableToolWindow };
            control.Dock = DockStyle.Fill;
            _Window.Controls.Add(control);
            _Window.FormClosing += (s, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    _Window.Hide();
                }
            };
        }

        public UserControl Control { get; }
        public string Title { get; }
        public MsoCTPDockPosition DockPosition { get; set; }
        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }

        public bool Visible
        {
            get { return _Window.Visible; }
            set { _Window.Visible = value; }
        }

        public int Width
        {
            get { return _Window.Width; }
            set { _Window.Width = value; }
        }

        public int Height
        {
            get { return _Window.Height; }
            set { _Window.Height = value; }
        }

        public void Dispose() { _Window.Dispose(); }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    /// <summary>
    /// Made by the host for one mail-program application; creates the add-in and what its generated
    /// code asks for.
    /// </summary>
    public class Factory
    {
        private readonly RibbonFactory _RibbonFactory = new RibbonFactory();

        public Factory(Microsoft.Office.Interop.Outlook.Application application)
        {
            HostApplication = application;
        }

        public Microsoft.Office.Interop.Outlook.Application HostApplication { get; }
        public List<CustomTaskPaneCollection> TaskPaneCollections { get; } = new List<CustomTaskPaneCollection>();

        /// <summary>Creates the add-in class through its (Factory, IServiceProvider) constructor.</summary>
        public OutlookAddInBase CreateAddIn(Type addInType, IServiceProvider serviceProvider = null)
        {
            return (OutlookAddInBase)Activator.CreateInstance(addInType, this, serviceProvider);
        }

        public RibbonFactory GetRibbonFactory() { return _RibbonFactory; }

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent)
        {
            var panes = new CustomTaskPaneCollection();
            TaskPaneCollections.Add(panes);
            return panes;
        }
    }

    public abstract class OutlookAddInBase : AddInBase
    {
        private readonly Factory _Factory;
        private readonly IServiceProvider _ServiceProvider;

        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            _Factory = factory;
            _ServiceProvider = serviceProvider;
        }

        protected IDataHost DataHost => _ServiceProvider?.GetService(typeof(IDataHost)) as IDataHost;

        /// <summary>The host's object of the given type: the application the factory was made for.</summary>
        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            if (!type.IsInstanceOfType(_Factory.HostApplication))
                throw new ArgumentException("The host has no item of type " + type);
            return (T)(object)_Factory.HostApplication;
        }
    }
}
