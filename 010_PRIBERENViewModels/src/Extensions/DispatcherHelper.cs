/*
 * DoEvents runs a nested dispatcher loop on the calling thread until the work queued above
 * Background priority has been handled, so the UI can update in the middle of a long task.
 */
using System.Windows.Threading;

namespace PRIBEREN.ViewModels.Extensions
{
    public static class DispatcherHelper
    {
        public static void DoEvents()
        {
            var dispatcherFrame = new DispatcherFrame();
            DispatcherOperationCallback callback = new DispatcherOperationCallback(delegate (object f) {
                ((DispatcherFrame)f).Continue = false;
            return null;
            });
            // The Background-priority callback sets Continue to false, so PushFrame returns once
            // that callback has run.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, callback, dispatcherFrame);
            Dispatcher.PushFrame(dispatcherFrame);
        }


    }
}
