/*
 * Publishes the process id to log4net's global context, then configures log4net from application
 * config.
 */
using System.Diagnostics;
using log4net;
using log4net.Config;

namespace OrionInstaller
{
	public class LogConfiguration
	{
		public static void LoadLogConfig()
		{
			GlobalContext.Properties["pid"] = Process.GetCurrentProcess().Id;
			XmlConfigurator.Configure();
		}
	}
}
