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
    /// The ERP here has no window; the window calls only keep its state.
    /// </summary>
    internal class CurrentAppService : ICurrentAppService
    {
        internal bool IsMainWindowVisible { get; private set; } = true;

        internal bool IsInFront { get; private set; }

        internal bool IsClosed { get; private set; }

        public void HideMainWindow()
        {
            IsMainWindowVisible = false;
        }

        public void ShowMainWindow()
        {
            IsMainWindowVisible = true;
        }

        public void BringToFront()
        {
            IsInFront = true;
        }

        public void CloseERPlusSilent()
        {
            IsMainWindowVisible = false;
            IsInFront = false;
            IsClosed = true;
        }
    }
}
