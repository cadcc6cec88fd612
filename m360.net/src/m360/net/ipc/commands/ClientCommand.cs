/*
 * Defines the JSON payloads sent to the client, serialized with Newtonsoft.Json, where the
 * "command" string names the action. Commands aimed at a device share a base that carries the
 * address and pincode. The login command carries the user name, build version and a system-info
 * object.
 */
using Newtonsoft.Json;

using static Crestron.Zalbera.Presentation.Core.Utilities.SystemInfo;

namespace m360.net.ipc.commands
{
    public abstract class ClientCommand
    {
        /// <summary>
        /// Each subclass overrides this with a fixed literal, so the serialized "command" field
        /// tells the reader which action the JSON holds.
        /// </summary>
        [JsonProperty("command")]
        public abstract string Command { get; }
    }

    public class InitializeClientCommand : ClientCommand
    {
        [JsonProperty("command")]
        public override string Command => "initialize";
    }

    public class ShutdownClientCommand : ClientCommand
    {
        [JsonProperty("command")]
        public override string Command => "shutdown";
    }

    public abstract class DeviceParametersClientCommand : ClientCommand
    {
        /// <summary>
        /// Protected, so only the device-targeting commands call it. The values are stored as
        /// given, null included, and written under "address" and "pincode".
        /// </summary>
        protected DeviceParametersClientCommand (string address, string pincode)
        {
            Address = address;
            Pincode = pincode;
        }
        [JsonProperty("address")]
        public string Address { get; }
        [JsonProperty("pincode")]
        public string Pincode { get; }
        /// <summary>
        /// Fixed at 65535, the largest ushort, and marked JsonIgnore, so it never appears in the
        /// serialized command.
        /// </summary>
        [JsonIgnore]
        public ushort Display => 65535;
    }

    // parameters: address, pincode            
    public class ConnectClientCommand : DeviceParametersClientCommand
    {
        [JsonProperty("command")]
        public override string Command => "connect";
        public ConnectClientCommand (string address, string pincode)
               : base(address, pincode)
        {
        }
    }

    public class LoginClientCommand : ClientCommand
    {
        [JsonProperty("command")]
        public override string Command => "login";
        [JsonProperty("pincode")]
        public string Pincode { get; }
        [JsonProperty("username")]
        public string UserName { get; }
        [JsonProperty("buildversion")]
        public string BuildVersion { get; }

        /// <summary>
        /// Serialized as a nested object under "systeminfo".
        /// </summary>
        [JsonProperty("systeminfo")]
        public SystemInfoSerialize SysInfo { get; }
        public LoginClientCommand (string pincode, string userName, string buildVersion, SystemInfoSerialize sysInfo)
        {
            Pincode = pincode;
            SysInfo = sysInfo;
            UserName = userName;
            BuildVersion = buildVersion;
        }

    }

    // parameters -- none

    public class DisconnectClientCommand : ClientCommand
    {
        /// <summary>
        /// Carries no field besides "command".
        /// </summary>
        [JsonProperty("command")]
        public override string Command => "disconnect";
    }

    // parameters: address, pincode
    public class StartClientCommand : DeviceParametersClientCommand
    {
        [JsonProperty("command")]
        public override string Command => "start";
        public StartClientCommand (string address, string pincode)
               : base(address, pincode)
        {
        }
    }

    // parameters -- none
    public class StopClientCommand : ClientCommand
    {
        [JsonProperty("command")]
        public override string Command => "stop";
    }
}
