/*
 * Attaches one WeldaZa enhancement to each RemoteDevice, created on first request, and reads a
 * version from the device's cached schema.
 */
using System;
using System.Linq;
using selraRen.Model;

namespace selraRen.WeldaZa
{
	public class WeldaZa
	{
		internal readonly RemoteDevice device;
		public WeldaZa(RemoteDevice forDevice) { device = forDevice; }
	}

	public static class DeviceEnhancment
	{
		public static WeldaZa System(this RemoteDevice device)
		{
			if (device.Enhancement<WeldaZa>() == null)
				device.Enhance(new WeldaZa(device));

			return device.Enhancement<WeldaZa>();
		}

		/// <summary>
		/// Takes the first library delivered with the system whose lowercased name contains "os".
		/// If any link in the chain is missing, it returns an empty Version, 0.0.
		/// </summary>
		public static Version Version(this WeldaZa system)
			=> system.device.Cache?.Schema?.Libraries?.FirstOrDefault(lib =>
				   lib.IsDeliveredWithSystem && lib.Name.ToLower().Contains("os"))?.Version
			?? new Version();
	}
}
