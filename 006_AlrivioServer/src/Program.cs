using System.ServiceProcess;

namespace Alrivio.Server
{
	/// <summary>
	/// Entry point of Axisbase1Server.exe; the service control manager (or mono-service) runs the service
	/// </summary>
	static class Program
	{
		static void Main()
		{
			ServiceBase.Run(new WindowsService());
		}
	}
}
