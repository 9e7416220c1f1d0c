using System;
using System.Threading;
using System.Threading.Tasks;

namespace PRIBEREN.ViewModels.Tasks
{
    /// <summary>
    /// Runs one background task at a time: a new task cancels the running one through its token
    /// source and starts once it has ended. A cancelled task yields default(T).
    /// </summary>
    public class OneTaskProcessor : IDisposable
    {
        private readonly object _Lock = new object();
        private CancellationTokenSource _Current;
        private Task _Running = Task.FromResult(0);
        private bool _Disposed;

        public async Task<T> ExecuteOneTask<T>(Func<T> function, CancellationTokenSource tokenSource)
        {
            Task<T> task;
            lock (_Lock)
            {
                if (_Disposed)
                    throw new ObjectDisposedException(nameof(OneTaskProcessor));
                _Current?.Cancel();
                _Current = tokenSource;
                task = Run(_Running, function, tokenSource.Token);
                _Running = task;
            }
            try
            {
                return await task;
            }
            catch (OperationCanceledException)
            {
                return default(T);
            }
        }

        private static async Task<T> Run<T>(Task previous, Func<T> function, CancellationToken token)
        {
            try
            {
                await previous.ConfigureAwait(false);
            }
            catch
            {
                // the earlier task reported its own failure to its caller
            }
            token.ThrowIfCancellationRequested();
            return await Task.Run(function, token).ConfigureAwait(false);
        }

        public void Dispose()
        {
            lock (_Lock)
            {
                _Disposed = true;
                _Current?.Cancel();
                _Current = null;
            }
        }
    }
}
