// Stand-in for the Windows Service Control Manager (System.ServiceProcess): only the members that Program.cs calls.
// A service is the file services/<name> of the host state (HostState.cs); no file is a service that is not installed.
using System.IO;
using System.Threading;
using WindowsHost;

namespace System.ServiceProcess
{
    public enum ServiceStartMode { Boot, System, Automatic, Manual, Disabled }

    public enum ServiceControllerStatus { Stopped = 1, StartPending, StopPending, Running, ContinuePending, PausePending, Paused }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message) { }
    }

    public class ServiceController : IDisposable
    {
        private readonly string serviceName;

        public ServiceController(string name)
        {
            serviceName = name;
        }

        public ServiceStartMode StartType => (ServiceStartMode)Enum.Parse(typeof(ServiceStartMode), Read()[0]);

        public ServiceControllerStatus Status => (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), Read()[1]);

        // The state is read anew at each StartType and Status.
        public void Refresh() { }

        public void Start()
        {
            HostState.WriteService(serviceName, Read()[0], ServiceControllerStatus.Running.ToString());
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(100);
            }
        }

        public void Dispose() { }

        private string[] Read()
        {
            return HostState.ReadService(serviceName)
                ?? throw new InvalidOperationException("Service " + serviceName + " was not found on computer '.'.");
        }
    }
}
