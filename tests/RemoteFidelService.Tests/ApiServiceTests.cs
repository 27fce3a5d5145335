/*
 * Tests the endpoint over a real TCP channel. RunningService starts an ApiService and builds a
 * client proxy to the URI that ApiService's static constructor registers, on the port from the
 * same INI key. EndpointTests share one running service through the class fixture, while
 * StartStopTests starts and stops its own. Parallel runs are disabled because every RunningService
 * opens the same port and InstallTests swaps the process-wide Console.Out.
 */
using System;
using System.IO;
using LordaRex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RemoteFidelService.Tests
{
    // An ApiService started as -probe starts it, and a proxy to its endpoint as a client gets one.
    public class RunningService : IDisposable
    {
        internal readonly ApiService Service = new ApiService();
        internal readonly IRemoteFidel Proxy;

        public RunningService()
        {
            // Set before StartService, since that is where the event-log write happens.
            Service.WriteToEventLog = false;
            Service.StartService();
            string port = DbConnectionInfo.Configuration.IniReadValue(DbConnectionInfo.Section, StringTable.Get(596));
            // Activator.GetObject only builds a proxy and contacts nothing, so a wrong port or URI
            // shows up at the first call.
            Proxy = (IRemoteFidel)Activator.GetObject(typeof(IRemoteFidel), "tcp://localhost:" + port + "/" + StringTable.Get(575));
        }

        public void Dispose()
        {
            Service.StopService();
        }
    }

    public class EndpointTests : IClassFixture<RunningService>
    {
        private readonly IRemoteFidel proxy;

        public EndpointTests(RunningService running)
        {
            proxy = running.Proxy;
        }

        [Fact]
        public void GetServerVersionAnswersTheVersion()
        {
            Assert.Equal(StringTable.Get(1201), proxy.GetServerVersion());
        }

        [Fact]
        public void ReadDataRefusesEmptyAndUnencryptedRequests()
        {
            Assert.Equal(StringTable.Get(1208), proxy.ReadData(""));
            Assert.Equal(StringTable.Get(1457), proxy.ReadData(Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 })));
        }

        [Fact]
        public void WriteDataRefusesEmptyAndUnencryptedRequests()
        {
            Assert.Equal(StringTable.Get(1839), proxy.WriteData(""));
            // For non-encrypted input WriteData gives the same answer as ReadData, though its
            // answer to an empty request differs.
            Assert.Equal(StringTable.Get(1457), proxy.WriteData(Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 })));
        }
    }

    public class StartStopTests
    {
        [Fact]
        public void StopServiceClosesTheEndpoint()
        {
            RunningService running = new RunningService();
            Assert.Equal(StringTable.Get(1201), running.Proxy.GetServerVersion());

            running.Dispose();
            // Once the channel is unregistered, the next call through the same proxy must fail
            // with any exception type.
            Assert.ThrowsAny<Exception>(() => running.Proxy.GetServerVersion());
        }
    }

    public class InstallTests
    {
        // Mono can't install a Windows service, so -install and -uninstall fail and must not print their success messages.
        [Fact]
        public void FailedInstallAndUninstallPrintNoSuccess()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // The argument list is wrapped in an object array because Invoke passes that
                // array's items as Main's parameters.
                typeof(ApiService).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "-install" } });
                typeof(ApiService).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "-uninstall" } });
            }
            finally
            {
                // Restored in finally, so a throwing entry point can't leave later tests writing
                // into this buffer.
                Console.SetOut(console);
            }
            Assert.DoesNotContain(FenvoToApi.ServiceInstalledMessage, output.ToString());
            Assert.DoesNotContain(FenvoToApi.ServiceUninstalledMessage, output.ToString());
        }
    }
}
