/*
 * Translates each internal status code into a pair of values: a receiver code and a localized
 * message string taken from the project's resources. A single static dictionary holds the whole
 * mapping, built once the first time the class is touched. Callers look up a status code and read
 * Item1 for the receiver code and Item2 for the message. There are no methods. Keeping the mapping
 * correct means keeping the entries in step with the status enum.
 */
namespace zalbera.services
{
    using zalbera.services.canvas.messaging.data.Enums;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Static lookup from an ZalbeRaStatusCode to the receiver code and the user-facing message
    /// for it. There is no fallback here, so a status code with no entry throws
    /// KeyNotFoundException on the indexer and returns false from TryGetValue, and any code added
    /// to the enum needs an entry to be reported.
    /// </summary>
    public static class ZalbeRaStatus
    {
        /// <summary>
        /// Several keys share a message, so the message alone does not identify the status. For
        /// example, E1001, E1002 and E1003 all show the internal-error text and differ only in
        /// Item1. E1014 to E1016 all use NA, and E1017 and E10001 to E10008 all use ERROR, so for
        /// those entries only Item2 tells them apart. Each resource string is read once, when the
        /// static initializer runs, and keeps the UI culture that was current at that moment.
        /// Adding a key that is already listed makes the initializer throw. The class then fails to
        /// initialize, and every later access to it fails too.
        /// </summary>
        public static Dictionary<ZalbeRaStatusCode, Tuple<AM22ReceiverCode, string>> StatusCodeToStatusInformationRegistry
            = new Dictionary<ZalbeRaStatusCode, Tuple<AM22ReceiverCode, string>>()
        {
            { ZalbeRaStatusCode.E1000, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.OK, Properties.Resources.AM22_Ok) },
            { ZalbeRaStatusCode.E1001, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.CANVAS_ERRORS, Properties.Resources.AM22_Internal_Error) },
            { ZalbeRaStatusCode.E1002, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.CANVAS_INTERNAL_ERROR, Properties.Resources.AM22_Internal_Error) },
            { ZalbeRaStatusCode.E1003, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.CANVAS_NOT_READY, Properties.Resources.AM22_Internal_Error) },
            { ZalbeRaStatusCode.E1004, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.CANVAS_BUSY, Properties.Resources.AM22_Receiver_Busy) },
            { ZalbeRaStatusCode.E1005, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.CANVAS_INCORRECT_LAYOUT_SEQUENCE, Properties.Resources.AM22_Receiver_Busy) },
            { ZalbeRaStatusCode.E1006, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.CANVAS_INVALID_TRANSACTION_STATE, Properties.Resources.AM22_Receiver_Busy) },
            { ZalbeRaStatusCode.E1007, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.CANVAS_MORE_THAN_ONE_FULLSCREEN_REQUEST, Properties.Resources.AM22_Internal_Error) },
            { ZalbeRaStatusCode.E1008, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.CANVAS_SESSION_DOESNT_SUPPORT_OPERATION, Properties.Resources.AM22_Feature_Not_Supported) },
            { ZalbeRaStatusCode.E1009, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.CANVAS_NO_SESSION_ACTIONS_REQUESTED, Properties.Resources.AM22_Internal_Error) },
            { ZalbeRaStatusCode.E1010, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.CANVAS_SESSION_MULTIPLE_OPERATIONS_NOT_SUPPORTED, Properties.Resources.AM22_Receiver_Busy) },
            { ZalbeRaStatusCode.E1011, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.CANVAS_ERRORS_MAX, Properties.Resources.AM22_Internal_Error) },
            { ZalbeRaStatusCode.E1012, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.CANVAS_SESSION_DOESNT_EXIST, Properties.Resources.AM22_User_Not_Found) },
            { ZalbeRaStatusCode.E1013, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.CANVAS_TIMED_OUT, Properties.Resources.AM22_Receiver_Busy) },
            { ZalbeRaStatusCode.E1014, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.NA, Properties.Resources.AM22_No_Network_Detected) },
            { ZalbeRaStatusCode.E1015, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.NA, Properties.Resources.AM22_Device_Not_available) },
            { ZalbeRaStatusCode.E1016, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.NA, Properties.Resources.AM22_Projection_Failed) },
            { ZalbeRaStatusCode.E1017, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.ERROR, Properties.Resources.AM22_Internal_Error) },
            { ZalbeRaStatusCode.E1018, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.SOURCE_ERRORS, Properties.Resources.AM22_Internal_Error) },
            { ZalbeRaStatusCode.E1020, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.NOT_IMPLEMENTED, Properties.Resources.AM22_Feature_Not_Supported) },
            { ZalbeRaStatusCode.E1060, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.CANVAS_NO_USERS_CONNECTED, Properties.Resources.AM22_No_Users_Connected) },
            { ZalbeRaStatusCode.E1061, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.CANVAS_NO_USER_FOUND, Properties.Resources.AM22_User_Not_Found) },
            { ZalbeRaStatusCode.E1062, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.CANVAS_NO_USER_TO_ACKNOWLEDGE_SOURCE_REQUEST, Properties.Resources.AM22_User_Not_Found) },
            { ZalbeRaStatusCode.E1063, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.CANVAS_USER_DENIED_REQUEST, Properties.Resources.AM22_User_Denied_Request) },
            { ZalbeRaStatusCode.E1064, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.CANVAS_NO_USER_ACKNOWLEDGEMENT, Properties.Resources.AM22_User_Not_Ack_Request) },
            { ZalbeRaStatusCode.E1070, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.USER_ERRORS, Properties.Resources.AM22_Internal_Error) },
            { ZalbeRaStatusCode.E1071, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.USER_ACKNOWLEDGED, Properties.Resources.AM22_User_Ack_Request) },
            { ZalbeRaStatusCode.E1072, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.USER_ACK_TIMED_OUT, Properties.Resources.AM22_User_Ack_Timed_Out) },
            { ZalbeRaStatusCode.E1073, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.USER_ACK_AUTO_DENIED, Properties.Resources.AM22_User_Ack_Request_Auto_Denied) },
            { ZalbeRaStatusCode.E1074, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.USER_ACK_AUTO_ACCEPTED, Properties.Resources.AM22_User_Ack_Auto_Accepted) },
            { ZalbeRaStatusCode.E10001, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.ERROR, Properties.Resources.AM22_Failed_Execute_Method) },
            { ZalbeRaStatusCode.E10002, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.ERROR, Properties.Resources.AM22_Failed_Connect) },
            { ZalbeRaStatusCode.E10003, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.ERROR, Properties.Resources.AM22_Login_Required) },
            { ZalbeRaStatusCode.E10004, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.ERROR, Properties.Resources.AM22_Login_Rejected) },
            { ZalbeRaStatusCode.E10005, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.ERROR, Properties.Resources.AM22_Invalid_Connect_State) },
            { ZalbeRaStatusCode.E10006, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.ERROR, Properties.Resources.AM22_Invalid_Disconnect_State) },
            { ZalbeRaStatusCode.E10007, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.ERROR, Properties.Resources.AM22_Disconnect_Failed) },
            { ZalbeRaStatusCode.E10008, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.ERROR, Properties.Resources.AM22_Canvas_Register_Failed) },
        };
    }
}
