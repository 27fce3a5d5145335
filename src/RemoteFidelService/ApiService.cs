using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.ServiceProcess;

namespace RemoteFidelService
{
	// The service: serves RemoteFidelEndpoint on the TCP port named in the INI file
	internal class ApiService: ServiceBase
	{
		internal bool WriteToEventLog = true;
		private TcpChannel channel;

		// the endpoint is registered once for the process; each start opens a channel to it
		static ApiService()
		{
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemoteFidelEndpoint), StringTable.Get(575), WellKnownObjectMode.Singleton);
		}

		protected override void OnStart(string[] args)
		{
			StartService();
		}

		protected override void OnStop()
		{
			StopService();
		}

		internal void StartService()
		{
			int port = int.Parse(DbConnectionInfo.Configuration.IniReadValue(DbConnectionInfo.Section, StringTable.Get(596)));
			channel = new TcpChannel(port);
			ChannelServices.RegisterChannel(channel, false);

			if(WriteToEventLog)
			{
				EventLog.WriteEntry(StringTable.Get(618) + port);
			}
		}

		internal void StopService()
		{
			ChannelServices.UnregisterChannel(channel);
		}
	}
}
