/*
 * Pairs an old and a new ClientSettings and renders only the fields that differ, for logging a
 * settings change.
 */
using System.Collections.Generic;
using System.Text;
using m360.net.settings;

namespace m360.net.ipc.settings
{
    public class ClientSettingsMessage
    {
        public ClientSettingsMessage(ClientSettings from, ClientSettings to)
        {
            From = from;
            To = to;
        }

        public ClientSettings From { get; }
        public ClientSettings To { get; }

        /// <summary>
        /// Each changed field adds "Name=old=&gt;new", and the entries are joined by commas. For
        /// example, a change of Fps from 30 to 60 with nothing else changed gives
        /// "Settings.Message(Fps=30=&gt;60)", and equal settings give "Settings.Message()". Both
        /// From and To must be non-null.
        /// </summary>
        public override string ToString()
        {
            var fields = new List<string>();
            if (From.Username != To.Username) fields.Add("Username=" + From.Username + "=>" + To.Username);
            if (From.DeviceId != To.DeviceId) fields.Add("DeviceId=" + From.DeviceId + "=>" + To.DeviceId);
            if (From.DisplayId != To.DisplayId) fields.Add($"DisplayId={From.DisplayId}=>{To.DisplayId}");
            if (From.Fps != To.Fps) fields.Add($"Fps={From.Fps}=>{To.Fps}");
            if (From.Width != To.Width) fields.Add($"Width={From.Width}=>{To.Width}");
            if (From.Height != To.Height) fields.Add($"Height={From.Height}=>{To.Height}");
            if (From.Bitrate != To.Bitrate) fields.Add($"Bitrate={From.Bitrate}=>{To.Bitrate}");
            if (From.KeyInterval != To.KeyInterval) fields.Add($"KeyInterval={From.KeyInterval}=>{To.KeyInterval}");
            if (From.BufferMode != To.BufferMode) fields.Add($"BufferMode={From.BufferMode}=>{To.BufferMode}");

            var builder = new StringBuilder();
            builder.Append("Settings.Message(").Append(string.Join(",", fields)).Append(")");

            return builder.ToString();
        }

        /// <summary>
        /// Both sides are ClientSettings.Default, so its ToString lists no fields.
        /// </summary>
        public static readonly ClientSettingsMessage Default = new ClientSettingsMessage(ClientSettings.Default, ClientSettings.Default);
    }
}
