using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Alrivio.Data;
using Alrivio.Util;

namespace Alrivio.Server
{
	/// <summary>
	/// Build step: makes the server's configuration database from its XML source (axisbase1 XML format):
	/// a new pond with the AxisID AXIS, the record types of the XML added to the system types that every
	/// new pond has, and the records of the XML imported through AxXmlLoader.
	/// Usage: MakeServerConfiguration source.xml ServerConfiguration.alrivio
	/// </summary>
	static class MakeServerConfiguration
	{
		static int Main(string[] args)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(args[0]);
			AxXmlLoader loader = new AxXmlLoader(doc);

			string temp = args[1] + ".new";
			File.Delete(temp);
			AxLocalPond pond = new AxLocalPond(temp, false);
			pond.AxisID = "AXIS";
			foreach (XmlNode n in loader.TypeNodes)
				pond.AddType(new AxProposedCompoundType(n));
			List<string> errors = new List<string>();
			foreach (string typeName in loader.UniqueTypeNames)
				loader.SaveFish(pond, typeName, typeName, errors);
			pond.Close();

			if (errors.Count > 0)
			{
				foreach (string e in errors)
					Console.Error.WriteLine(args[0] + ": " + e);
				File.Delete(temp);
				return 1;
			}
			File.Copy(temp, args[1], true);
			File.Delete(temp);
			return 0;
		}
	}
}
