namespace Obdenix.Runtime.Management
{
	using System;
	using System.Linq;
	using System.Threading.Tasks;
	using AudioSwitcher.AudioApi.CoreAudio;

	/// <summary>
	/// Provides helper methods to retrieve and set the default audio playback device via AudioSwitcher.
	/// </summary>
	internal static class AudioDeviceHelper
	{
		/// <summary>
		/// Lists the active playback audio devices.
		/// </summary>
		/// <returns>Device names string.</returns>
		public static async Task<string> GetAudioOutputDevices()
		{
			try
			{
				var devices = await controller.GetPlaybackDevicesAsync();

				if (devices == null || !devices.Any())
				{
					return string.Empty;
				}

				// Active devices only, default first, then by name; this order defines the indexes
				// accepted by the setters, so it must match theirs.
				return string.Join(
					';',
					devices
						.Where(d => d != null &&
									d.State == AudioSwitcher.AudioApi.DeviceState.Active)
						.OrderByDescending(d => d.IsDefaultDevice)
						.ThenBy(d => d.FullName)
						.Select(d => d.FullName)
				);
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Sets the default audio playback device by ID.
		/// </summary>
		/// <returns>True if device set, else false.</returns>
		public static async Task<bool> SetAudioOutputDevice(int id)
		{
			try
			{
				var devices = await controller.GetPlaybackDevicesAsync();

				if (devices == null)
				{
					return false;
				}

				// The index is the position in the same ordering as the list returned by
				// GetAudioOutputDevices, so id 0 is the current default device.
				var device = devices
							 .Where(d => d != null &&
										 d.State == AudioSwitcher.AudioApi.DeviceState.Active)
							 .OrderByDescending(d => d.IsDefaultDevice)
							 .ThenBy(d => d.FullName)
							 .Select((d, i) => new { Index = i, Device = d })
							 .ToDictionary(x => x.Index, x => x.Device);

				// An id outside the range of active devices returns false.
				if (device.TryGetValue(id, out var dev))
				{
					await dev.SetAsDefaultAsync();

					return true;
				}

				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Lists the active capture devices.
		/// </summary>
		/// <returns>Device names string.</returns>
		public static async Task<string> GetCaputreDevices()
		{
			try
			{
				var devices = await controller.GetCaptureDevicesAsync();

				if (devices == null || !devices.Any())
				{
					return string.Empty;
				}

				return string.Join(
					';',
					devices
						.Where(d => d != null &&
									d.State == AudioSwitcher.AudioApi.DeviceState.Active)
						.OrderByDescending(d => d.IsDefaultDevice)
						.ThenBy(d => d.FullName)
						.Select(d => d.FullName)
				);
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Sets the default audio capture device by ID.
		/// </summary>
		/// <returns>True if device set, else false.</returns>
		public static async Task<bool> SetCaptureDevice(int id)
		{
			try
			{
				var devices = await controller.GetCaptureDevicesAsync();

				if (devices == null)
				{
					return false;
				}

				// Same ordering as GetCaputreDevices, so the id is a position in that list.
				var device = devices
							 .Where(d => d != null &&
										 d.State == AudioSwitcher.AudioApi.DeviceState.Active)
							 .OrderByDescending(d => d.IsDefaultDevice)
							 .ThenBy(d => d.FullName)
							 .Select((d, i) => new { Index = i, Device = d })
							 .ToDictionary(x => x.Index, x => x.Device);

				if (device.TryGetValue(id, out var dev))
				{
					await dev.SetAsDefaultAsync();

					return true;
				}

				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// The <see cref="CoreAudioController"/>.
		/// </summary>
		private static CoreAudioController controller = new CoreAudioController();
	}
}
