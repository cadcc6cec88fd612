using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace zalbera.services.canvas.messaging.data.Enums
{
    /// <summary>
    /// Serialized by name, so text such as E1017 is the wire value. Ordinals do not follow the
    /// numbers: E1000 is 0, E1020 is 20, E1060 is 21 and E10001 is 31.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ZalbeRaStatusCode
    {
        /// <summary>
        /// Names must match the codes exactly. Renaming a member stops that code from being read,
        /// and casting a numeric code to this enum gives the wrong member.
        /// </summary>
        E1000, //	String buffer was invalid or incomplete
        E1001, //	Error in parsing command/response arguments
        E1002, //	Command/Response/Callback name was not found
        E1003, //  Argument value(s) in command were not valid
        E1004, //  Failed to execute the command
        E1005, //	Could not get query value from command request
        E1006, //	Execution of the command/query/set was in error
        E1007, //	Failed to join ZalbeRa Group (ports or other App failed to bind ports)
        E1008, //	Application server failed to load for ZalbeRa service
        E1009, //	Receiver IP address are invalid
        E1010, //	Failed to load and connect to configuration gateway db
        E1011, //	Failed to load ZalbeRa Group Service
        E1012, //	Failed to load ZalbeRa Core Service
        E1013, //	Failed to load ZalbeRa Cert Service
        E1014, //	Failed to load Screen Set Layout Service
        E1015, //	Failed to Set File Paths
        E1016, //	Failed to Set App to non-primary module
        E1017, //	Failure to authentication, due to username/password mismatch
        E1018, //	Check for invalid certificate
        E1019, //  Check for invalid subject in certificate
        E1020, //	Verify if received Server Certificate is Trusted/Valid root
        E1060, //	Cert Service is not alive
        E1061, //	Failed to Validate Cert
        E1062, //	Failed to Load Cert for Download
        E1063, //	Failed to verify Cert
        E1064, //	Cert Service module did not get primary module ID
        E1070, //	Screen Set Service is not alive
        E1071, //	Failed to set layout because of unexpected layout id, etc
        E1072, //	Failed to set topleftx, topleftY, etc
        E1073, //	Failed to set transition type, etc
        E1074, //	The new screen/layout are not supported
        E10001, // Invalid Layout Settings?
        E10002, // Device is busy; try again later.
        E10003, // Cannot accept authentication from private clients
        E10004, // Cannot apply the layout
        E10005, // Cannot find the specified position
        E10006, // No position is available
        E10007, // The buffer size is too small
        E10008, // Cannot accept another request while doing the previous transition
    }
}
