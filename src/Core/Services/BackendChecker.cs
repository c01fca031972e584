/*
 * Checks whether the GML backend answers and stores the result in a shared global flag. The
 * constructor uses the given client manager, or resolves one from the Splat locator, and throws if
 * neither exists. BackendIsActive probes the manager's host URI; UpdateBackendStatus stores the
 * inverse of that result, and IsOffline reads it back.
 */
using Gml.Client;
using Gml.Client.Interfaces;
using Gml.Launcher.Core.Exceptions;
using Splat;
using Sentry;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Gml.Launcher.Core.Services
{
    public class BackendChecker : IBackendChecker
    {
        private readonly IGmlClientManager _manager;
        public IGmlClientManager Manager => _manager;

        /// <summary>
        /// Reads the shared global flag, so it shows the last UpdateBackendStatus result from any
        /// instance rather than running a fresh check.
        /// </summary>
        public bool IsOffline => GlobalVariables.BackendInactive;

        /// <summary>
        /// Создаёт экземпляр BackendChecker.
        /// </summary>
        /// <param name="manager">Менеджер клиента GML; если не передан, берётся из DI.</param>
        public BackendChecker(IGmlClientManager? manager = null)
        {
            _manager = manager ?? Locator.Current.GetService<IGmlClientManager>()
                ?? throw new ServiceNotFoundException(typeof(IGmlClientManager));
        }

        /// <summary>
        /// Обновляет состояние доступности сервера
        /// </summary>
        public async Task UpdateBackendStatus() => GlobalVariables.BackendInactive = !await BackendIsActive();

        /// <summary>
        /// Определяет доступность сервера
        /// </summary>
        public async Task<bool> BackendIsActive()
        {
            try
            {
                return await GmlClientManager.CheckApiAsync(_manager.HostUri.ToString());
            }
            catch (TaskCanceledException ex)
            {
                // A timeout or cancellation counts as the server being unavailable; it is reported
                // to Sentry and the console instead of being thrown.
                SentrySdk.CaptureException(ex);
                Console.WriteLine(ex);
                return false;
            }
            catch (HttpRequestException ex)
            {
                SentrySdk.CaptureException(ex);
                Console.WriteLine(ex);
                return false;
            }
            catch (Exception ex)
            {
                // Any other failure also yields false, so callers never see an exception from this
                // method.
                SentrySdk.CaptureException(ex);
                Console.WriteLine(ex);
                return false;
            }
        }
    }
}
