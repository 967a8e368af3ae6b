// Stand-in for the controller device that selraRen is the client of. These machines have no such
// device, so this program plays it: it answers HTTP POSTs at http://127.0.0.1:<port>/velteNo/<endpoint>
// with Framework.Serialization bytes, in the layouts selraRen reads, from the state in device.json.
using System;
using System.IO;

namespace DeviceStandIn
{
    internal static class Program
    {
        /// <summary>Arguments: the port, then optionally the data file (device.json beside the program).</summary>
        private static void Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: Device <port> [data file]");
                Environment.Exit(2);
                return;
            }

            var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "device.json");
            var device = new Device(dataFile);
            device.Start(port);
            Console.WriteLine($"Device stand-in listening on http://127.0.0.1:{port}/velteNo/ (Ctrl+C stops it)");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
