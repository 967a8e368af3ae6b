/*
 * Restarts a remote device by invoking its restart action, and can then wait for the device to
 * come back. Restart checks the connection, finds the DeviceService prototype and its element in
 * the device cache, and invokes the matching action. When both credentials are given, Reconnect
 * then polls ConnectAndRead until the schema and application are read again or time runs out.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Framework.Serialization;
using selraRen.Model;

namespace selraRen.WeldaZa
{
    /// <summary>
    /// Extension methods on WeldaZa that restart the device and, given credentials, wait for it to
    /// come back.
    /// </summary>
    public static class RestartRestart
    {
        public static async Task<bool> Restart(this WeldaZa self, string username = null, string password = null, int timeoutInSeconds = 720)
        {
            if (!self.device.Remote.IsConnected)
            {
                Log.Error("Could not restart device, as it wasn't connected");
                return false;
            }

            if (!self.device.Cache.FindPrototype(out ElementPrototype prototype, "DeviceService"))
            {
                Log.Error("Something wrong with device schema");
                return false;
            }

            if (!self.device.Cache.FindElement(out Element device, ofType: prototype))
            {
                Log.Error("Could not found Device Component");
                return false;
            }

            // ToLower makes the match case-insensitive. The first hit in Element.Actions order
            // wins, so a prototype action is chosen before an extension action.
            NeeAction restart = device.Actions().FirstOrDefault(act => act.Name.ToLower().Contains("restart"));
            if (restart == null)
            {
                Log.Error("Restart Action not found");
                return false;
            }

            Task<bool> result = InvokeRequest.InvokeRemoteAction(self.device, restart, device);

            // Without both credentials the caller gets the action's own result; with them, a
            // successful action is followed by reconnecting, which decides the outcome.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return await result;
            }

            return await result && await self.Reconnect(username, password, timeoutInSeconds);
        }

        private static async Task<bool> Reconnect(this WeldaZa self, string username, string password, int timeoutInSeconds = 720)
        {
            // The timeout counts from before the 20-second initial wait. With the default of 720
            // seconds, about 700 remain for attempts spaced 7 seconds apart. An attempt started
            // just before the deadline is still awaited to its end.
            DateTime start = DateTime.UtcNow;
            await Task.Delay(20000);
            while (DateTime.UtcNow - start < TimeSpan.FromSeconds(timeoutInSeconds))
            {
                if (await self.ConnectAndRead(username, password))
                {
                    Log.Highlight("Successfully reconnected with the device");
                    return true;
                }

                await Task.Delay(7000);
            }

            Log.Error("Failed to reconnect with device after restart");
            return false;
        }

        public static async Task<bool> ConnectAndRead(this WeldaZa self, string username, string password)
        {
            // An existing connection is reused without re-authenticating.
            if (!self.device.Remote.IsConnected)
            {
                if (await self.device.Connect(username, password) != RemoteDevice.HandshakeResult.Authorized)
                {
                    return false;
                }
            }

            // The application is read only if the schema read succeeds.
            if (!await self.device.ReadSchema() ||
                !await self.device.ReadApplication())
            {
                return false;
            }

            return true;
        }
    }
}
