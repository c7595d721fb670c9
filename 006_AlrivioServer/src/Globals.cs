using System.Collections.Generic;
using System.Threading;

namespace Alrivio.Server
{
	/// <summary>
	/// This class gathers together all the common variables and objects used by the AxisServer
	/// </summary>
	abstract class Globals
	{
		public const string CONFIGPONDNAME = "ServerConfiguration.alrivio";
		public const string CONFIGPONDAXISID = "AXIS";
		public const string RELEASE_DATECODE = "20091023";
		public const string RELEASE_TEXT = "Axisbase 1, " + RELEASE_DATECODE;

		/// <summary>
		/// Null until WindowsService.OnStart builds it from the config pond file.
		/// </summary>
		public static ServedPondCollection Ponds;
		public static ConflictManager ConflictManager = new ConflictManager();
		public static BackgroundWorker BackgroundWorker;
		public static Thread BackgroundThread;
		public static bool ServingClients = false;
		/// <summary>
		/// Guarded by locking the dictionary itself, as BackgroundWorker.cleanupConnections does.
		/// </summary>
		public static Dictionary<string, AxConnection> Connections = new Dictionary<string, AxConnection>();
	}
}
