/*
 * Holds the client's stream settings, serialized with hyphenated JSON names. Default is built once
 * per process with an empty username, a random device id and 1920x1080 at 2 fps and bitrate 850.
 * Only the color can change after construction. Equality compares every property except Username.
 */
using System;

using Newtonsoft.Json;

namespace m360.net.settings
{
	public class ClientSettings
	{
		/// <summary>
		/// Guid.ToString() gives 36 characters, so Substring(24) keeps the final 12 hex digits as
		/// the device id.
		/// </summary>
		public static readonly ClientSettings Default = new ClientSettings("", Guid.NewGuid().ToString().Substring(24), width: 1920, height: 1080, fps: 2, bitrate: 850);

		public ClientSettings(string username, string deviceId, uint width, uint height, uint fps, uint bitrate, int color = 0)
		{
			Username = username;
			DeviceId = deviceId;
			// DisplayId, KeyInterval and BufferMode are fixed at -1, 0 and -1 and cannot be set
			// through the constructor.
			DisplayId = -1;
			Fps = fps;
			Width = width;
			Height = height;
			Bitrate = bitrate;
			KeyInterval = 0;
			BufferMode = -1;
			ClientColor = color;
		}

		[JsonProperty("username")]
		public string Username { get; }
		[JsonProperty("device-id")]
		public string DeviceId { get; }
		[JsonProperty("display-id")]
		public int DisplayId { get; }
		[JsonProperty("width")]
		public uint Width { get; }
		[JsonProperty("height")]
		public uint Height { get; }
		[JsonProperty("fps")]
		public uint Fps { get; }
		[JsonProperty("bitrate")]
		public uint Bitrate { get; }
		[JsonProperty("key-interval")]
		public uint KeyInterval { get; }
		[JsonProperty("buffer-mode")]
		public int BufferMode { get; }
		[JsonProperty("color")]
		public int ClientColor { get; set; }

		/// <summary>
		/// For an object that is not a ClientSettings, the comparison falls back to object
		/// equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			var rhs = obj as ClientSettings;
			if (rhs == null)
				return base.Equals(obj);

			return Equals(rhs);
		}

		/// <summary>
		/// Username is not compared, so two settings that differ only by username are equal.
		/// </summary>
		public bool Equals(ClientSettings rhs)
		{
			return DeviceId == rhs.DeviceId &&
			       DisplayId == rhs.DisplayId &&
			       Width == rhs.Width &&
			       Height == rhs.Height &&
			       Fps == rhs.Fps &&
			       Bitrate == rhs.Bitrate &&
			       KeyInterval == rhs.KeyInterval &&
			       BufferMode == rhs.BufferMode &&
			       ClientColor == rhs.ClientColor;
		}

		public override string ToString()
		{
			return
				string.Format(
					"Settings(Username={0},DeviceId={1},DisplayId={2},Width={3},Height={4},Fps={5},Bitrate={6},KeyInterval={7},BufferMode={8},Color={9})",
					new object[] {Username, DeviceId, DisplayId, Width, Height, Fps, Bitrate, KeyInterval, BufferMode, ClientColor});
		}
	}
}
