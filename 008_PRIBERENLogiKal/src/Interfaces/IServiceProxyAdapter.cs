/*
 * Disposable contract for starting and stopping a service proxy, querying program information and
 * logging in through the client API.
 */
namespace PRIBEREN.LogiKal.Interfaces
{
    using Ofcas.Lk.Api.Client.Core;
    using Ofcas.Lk.Api.Client.Ui;
    using System;

    public interface IServiceProxyAdapter : IDisposable
    {
        void Start();

        void Stop();

        IProgramInformationResult GetProgramInformation();

        /// <summary>
        /// Leaving out synchronizeInterval passes default(TimeSpan), which is TimeSpan.Zero.
        /// </summary>
        ICoreObjectResult<ILoginScopeUi> Login(string programMode, IntPtr applicationHandle, TimeSpan synchronizeInterval = default(TimeSpan));
    }
}
