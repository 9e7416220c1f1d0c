using Ofcas.Lk.Api.Client.Core;
using Ofcas.Lk.Api.Client.Ui;
using PRIBEREN.LogiKal.Interfaces;
using System;
using System.Collections.Generic;

namespace PRIBEREN.LogiKal.ApiV3 {

  /// <summary>
  /// Adapter over the internal IServiceProxyUi, so that unit tests can replace it (API V3.6.0).
  /// </summary>
  internal class ServiceProxyAdapter : IServiceProxyAdapter {

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceProxyAdapter"/> class.
    /// </summary>
    /// <param name="serviceProxy">The service proxy.</param>
    public ServiceProxyAdapter(IServiceProxyUi serviceProxy) {
      // All members forward to this proxy, so the adapter holds no state of its own and can be
      // swapped for a test double through IServiceProxyAdapter.
      _serviceProxy = serviceProxy;
    }

    /// <summary>
    /// Starts this instance.
    /// </summary>
    public void Start() {
      _serviceProxy.Start();
    }

    /// <summary>
    /// Stops this instance.
    /// </summary>
    public void Stop() {
      _serviceProxy.Stop();
    }

    /// <summary>
    /// Gets information about LogiKal.
    /// </summary>
    /// <returns>All information about LogiKal</returns>
    public IProgramInformationResult GetProgramInformation() {
      return _serviceProxy.GetProgramInformation();
    }

    /// <summary>
    /// Logins the specified program mode.
    /// </summary>
    /// <param name="programMode">The program mode.</param>
    /// <param name="applicationHandle">The application handle.</param>
    /// <param name="synchronizeInterval">The synchronize interval.</param>
    /// <returns></returns>
    public ICoreObjectResult<ILoginScopeUi> Login(string programMode, IntPtr applicationHandle, TimeSpan synchronizeInterval = default(TimeSpan)) {
      // Event synchronisation is always requested, whatever the caller passes; phase
      // synchronisation containers are read later, after login.
      IDictionary<string, object> loginParameters = new Dictionary<string, object>() {
        { "PROGRAM_MODE", programMode },
        { "APPLICATION_HANDLE", applicationHandle },
        { "ENABLE_EVENT_SYNCHRONIZATION", true }
      };

      // synchronizeInterval is accepted but never put into the login parameters, so its value has
      // no effect on the login.
      return _serviceProxy.Login(loginParameters);
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose() {
      // Disposing the adapter disposes the wrapped proxy too, so the proxy must not be used after
      // this call.
      _serviceProxy.Dispose();
    }
    private IServiceProxyUi _serviceProxy;
  }
}
