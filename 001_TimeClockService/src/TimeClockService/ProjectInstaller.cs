/*
 * Lets installer tools find this class through RunInstaller(true) and register the executable as
 * the service TimeClockService, which runs under LocalSystem and starts automatically.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace TimeClockService
{
	[System.ComponentModel.RunInstaller(true)]
	public class ProjectInstaller : Installer
	{
		public ProjectInstaller()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region [ **** SERVICE INSTALLER DESIGNER CODE **** ]

		private System.ComponentModel.IContainer components = null;
		private ServiceProcessInstaller serviceProcessInstaller;
		private ServiceInstaller serviceInstaller;

		private void InitializeComponent()
		{
			this.serviceProcessInstaller = new ServiceProcessInstaller();
			this.serviceInstaller = new ServiceInstaller();

			this.serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
			this.serviceProcessInstaller.Password = null;
			this.serviceProcessInstaller.Username = null;

			this.serviceInstaller.Description = "TimeClock Service provides functionality to automatically download Attendance Logs from Devices and saves it to database.";
			this.serviceInstaller.DisplayName = "TimeClock Service";
			this.serviceInstaller.ServiceName = "TimeClockService";
			this.serviceInstaller.StartType = ServiceStartMode.Automatic;

			this.Installers.AddRange(new Installer[] { this.serviceProcessInstaller, this.serviceInstaller });

		}

		#endregion
	}
}
