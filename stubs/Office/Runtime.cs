// Stand-in for the add-in runtime's entry-point types (Microsoft.VisualStudio.Tools.Applications.Runtime),
// which are not served here: the attribute that marks the add-in's start class, and the calls a host
// makes to start and stop an add-in.
using System;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index) { }
    }

    /// <summary>
    /// What a host calls, in this order: Initialize, InitializeDataBindings, FinishInitialization
    /// (raises Startup), CreateRibbons (then each ribbon's Load), and OnShutdown (raises Shutdown).
    /// </summary>
    public interface IEntryPoint
    {
        void Initialize();
        void InitializeDataBindings();
        void FinishInitialization();
        Microsoft.Office.Tools.Ribbon.RibbonBase[] CreateRibbons();
        void OnShutdown();
    }
}
