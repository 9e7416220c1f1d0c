// Stand-in for ERPlus's running-application service (ERPlusNET.App.ICurrentAppService).
namespace ERPlusNET.App
{
    public interface ICurrentAppService
    {
        void HideMainWindow();

        void ShowMainWindow();

        void BringToFront();

        void CloseERPlusSilent();
    }

    /// <summary>
    /// The ERP here has no window; the window calls do nothing, closing ends the connection.
    /// </summary>
    internal class CurrentAppService : ICurrentAppService
    {
        internal bool IsClosed { get; private set; }

        public void HideMainWindow()
        {
        }

        public void ShowMainWindow()
        {
        }

        public void BringToFront()
        {
        }

        public void CloseERPlusSilent()
        {
            IsClosed = true;
        }
    }
}
