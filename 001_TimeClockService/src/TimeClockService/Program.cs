using System.ServiceProcess;

namespace TimeClockService
{
	class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main(string[] args)
		{
			// Hands control to the service control manager and returns only when the service
			// stops.
			ServiceBase.Run(new ServiceBase[] { new TimeClockService() });
		}
	}
}
