// Stand-in for ERPlus's application manager (ERPlusNET.App.ApplicationManager), the entry point ERPlus2Impl creates by reflection.
using System;
using ERPlusNET.App.Commands;

namespace ERPlusNET.App
{
    /// <summary>
    /// Connects to the ERP, which here runs in-process: it counts as running until the manager is
    /// disposed or the application is closed.
    /// </summary>
    public class ApplicationManager : IDisposable
    {
        private readonly CurrentAppService _CurrentApp = new CurrentAppService();
        private readonly DataCommands _DataCommands = new DataCommands();
        private readonly MainCommands _MainCommands = new MainCommands();
        private bool _IsDisposed;

        public bool IsERPlusRunning()
        {
            return !_IsDisposed && !_CurrentApp.IsClosed;
        }

        public ICurrentAppService CurrentApp
        {
            get { return IsERPlusRunning() ? _CurrentApp : null; }
        }

        public IDataCommands DataCommands
        {
            get { return IsERPlusRunning() ? _DataCommands : null; }
        }

        public IMainCommands MainCommands
        {
            get { return IsERPlusRunning() ? _MainCommands : null; }
        }

        /// <summary>
        /// The manager attaches to the user's ERP, not to one it started itself.
        /// </summary>
        public bool IsSpecialProcess
        {
            get { return false; }
        }

        public void Dispose()
        {
            _IsDisposed = true;
        }
    }
}
