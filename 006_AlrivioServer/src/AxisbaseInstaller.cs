/*
 * Registers the database server as a Windows service; installer tooling finds this class through
 * its RunInstaller attribute, and the constructor adds a process installer and a service installer
 * to Installers.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.Runtime.Remoting.Channels.Http;
using System.ServiceProcess;

namespace Alrivio.Server
{
	/// <summary>
	/// Installs the database server as a Windows service
	/// </summary>
	[System.ComponentModel.RunInstaller(true)] 
	public class AxisbaseInstaller : System.Configuration.Install.Installer
	{
		public AxisbaseInstaller()
		{
 			ServiceProcessInstaller processInstaller   
				= new ServiceProcessInstaller();
			// LocalSystem means no account name or password is asked for at install time.
			processInstaller.Account = ServiceAccount.LocalSystem;
 
			ServiceInstaller serviceInstaller   = new ServiceInstaller();
			serviceInstaller.Description = "Axisbase1 database server";
			serviceInstaller.DisplayName = WindowsService.SERVICENAME;
			serviceInstaller.ServiceName = WindowsService.SERVICENAME;
			serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic; 
 
			this.Installers.Add(processInstaller);
			this.Installers.Add(serviceInstaller);
		}
	}
}
