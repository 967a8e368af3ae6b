using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DeviceStandIn;
using selraRen.Model;
using Xunit;

namespace Tests
{
    /// <summary>Starts the device stand-in in this process on a free 127.0.0.1 port.</summary>
    internal static class DeviceStand
    {
        internal const string User = "admin", Password = "robot";

        static DeviceStand()
        {
            // The schema cache lives under the local application data folder; keep it in a folder of the tests,
            // and write it once here, since tests that run side by side would write the same file.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            var (device, port) = Start();
            var client = new RemoteDevice("127.0.0.1", port);
            client.ConnectSync(User, Password);
            client.ReadSchema().Wait();
            client.Disconnect();
            device.Stop();
        }

        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        internal static (Device device, int port) Start()
        {
            var port = FreePort();
            var device = new Device(Path.Combine(AppContext.BaseDirectory, "device.json"));
            device.Start(port);
            return (device, port);
        }

        /// <summary>A client connected to a fresh stand-in, with its schema and application read.</summary>
        internal static async Task<(Device device, RemoteDevice client)> Connected(bool read = true)
        {
            var (device, port) = Start();
            var client = new RemoteDevice("127.0.0.1", port);
            Assert.Equal(RemoteDevice.HandshakeResult.Authorized, await client.Connect(User, Password));
            if (read)
                Assert.True(await client.ReadSchema() && await client.ReadApplication());
            return (device, client);
        }

        internal static Element Element(this RemoteDevice client, string name)
            => System.Linq.Enumerable.Single(client.Cache.Application, element => element.Name == name);
    }
}
