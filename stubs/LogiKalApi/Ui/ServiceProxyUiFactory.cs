// Stand-in for the window-construction program's client API: the factory of its service proxy (Ofcas.Lk.Api.Client.Ui).
using System;
using System.IO;
using Ofcas.Lk.Api.Client.Core;
using Ofcas.Lk.Api.Client.Local;

namespace Ofcas.Lk.Api.Client.Ui
{
    public static class ServiceProxyUiFactory
    {
        /// <summary>
        /// The proxy of the program whose starter is at launcherPath; the program's data is the
        /// folder of the starter. FailedWithException when the starter does not exist.
        /// </summary>
        public static IServiceProxyUiResult CreateServiceProxy(string launcherPath, string arguments)
        {
            if (string.IsNullOrEmpty(launcherPath) || !File.Exists(launcherPath))
                return new ServiceProxyUiResult(OperationCode.FailedWithException, null);

            return new ServiceProxyUiResult(OperationCode.Success, new ServiceProxyUi(launcherPath));
        }
    }
}
