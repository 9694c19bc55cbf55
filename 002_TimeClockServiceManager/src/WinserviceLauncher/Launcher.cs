/*
 * Controls a Windows service by name. The async methods run the blocking ServiceController calls
 * on the thread pool, so the caller's thread does not wait, and any exception surfaces when the
 * returned task is awaited. RestartAsync stops and then starts the service within one task, and
 * each step gets its own full timeout.
 */
using System;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace WinserviceLauncher
{
    public interface ILauncher
    {
        Task StartAsync(int timeoutSeconds);
        Task StopAsync(int timeoutSeconds);
        Task RestartAsync(int timeoutSeconds);
        ServiceControllerStatus GetStatus();
    }

    /// <summary>
    /// Starts and stops a Windows service through ServiceController; each call waits for the new
    /// status at most the given seconds and throws past that.
    /// </summary>
    public class Launcher : ILauncher
    {
        private readonly string _ServiceName;

        public Launcher(string serviceName)
        {
            _ServiceName = serviceName;
        }

        public Task StartAsync(int timeoutSeconds)
        {
            return Task.Run(() => Start(timeoutSeconds));
        }

        public Task StopAsync(int timeoutSeconds)
        {
            return Task.Run(() => Stop(timeoutSeconds));
        }

        public Task RestartAsync(int timeoutSeconds)
        {
            return Task.Run(() =>
            {
                // Stop throws InvalidOperationException when the service is not running, so
                // restarting a stopped service fails before Start is reached.
                Stop(timeoutSeconds);
                Start(timeoutSeconds);
            });
        }

        /// <summary>
        /// A service that is not installed counts as stopped.
        /// </summary>
        public ServiceControllerStatus GetStatus()
        {
            using (var controller = new ServiceController(_ServiceName))
            {
                try
                {
                    return controller.Status;
                }
                catch (InvalidOperationException)
                {
                    return ServiceControllerStatus.Stopped;
                }
            }
        }

        private void Start(int timeoutSeconds)
        {
            using (var controller = new ServiceController(_ServiceName))
            {
                // Start throws InvalidOperationException when the service is already running or
                // cannot be started.
                controller.Start();
                // WaitForStatus throws System.ServiceProcess.TimeoutException once the seconds
                // have passed, and the service may still reach Running later.
                controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(timeoutSeconds));
            }
        }

        private void Stop(int timeoutSeconds)
        {
            using (var controller = new ServiceController(_ServiceName))
            {
                controller.Stop();
                controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(timeoutSeconds));
            }
        }
    }
}
