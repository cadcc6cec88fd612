namespace zalbera.services.canvas.messaging.data.Enums
{
    /// <summary>
    /// Receiver result codes with fixed numbers. There is no StringEnumConverter here, so Json.NET
    /// reads and writes the integer, and the numbers must not change.
    /// </summary>
    public enum AM22ReceiverCode
    {
        /// <summary>
        /// NA is 0, so a value that was never set reads as NA.
        /// </summary>
        NA = 0,

        // General-Errors
        OK = 1,
        /// <summary>
        /// CANVAS_ERRORS, SOURCE_ERRORS and USER_ERRORS, together with the *_MAX members, mark
        /// group bounds by number. For example, USER_ERRORS is 24 and the user results follow at 25
        /// to 28.
        /// </summary>
        CANVAS_ERRORS = 2, // Errors for presenting Canvas related Service
        CANVAS_INTERNAL_ERROR = 3, // Reference implement basis
        CANVAS_NOT_READY = 4, // Canvas is not ready to start any transaction(Application level setup not complete)
        CANVAS_BUSY = 5, // Canvas is busy finishing up other request
        CANVAS_INCORRECT_LAYOUT_SEQUENCE = 6, // Layout sequence is not correct between old and new
        CANVAS_INVALID_TRANSACTION_STATE = 7,
        // Layout operation can only starts when canvas is in certain state (transaction state machine)
        CANVAS_MORE_THAN_ONE_FULLSCREEN_REQUEST = 8,
        // Multiple user json only allow single  full screen source request (user number more than 1)
        CANVAS_SESSION_DOESNT_SUPPORT_OPERATION = 9,
        // Canvas session doesn't support the layout operation, this means receiver is still support canvas, but don't support this capability
        CANVAS_NO_SESSION_ACTIONS_REQUESTED = 10, // No actions defined for layout change
        CANVAS_SESSION_MULTIPLE_OPERATIONS_NOT_SUPPORTED = 11,
        // Receiver dont' support layout change of multiple source for mutli user canvas
        CANVAS_ERRORS_MAX = 12, // Presentation Canvas related Service failure starts here
        CANVAS_SESSION_DOESNT_EXIST = 13, // Does not has any presneation
        CANVAS_TIMED_OUT = 14, // Timed Out
        ERROR = 15, //Other Error

        // Source-Errors
        SOURCE_ERRORS = 16, // Source specific Errors start here
        SOURCE_ERRORS_MAX = 17, // Source specific Errors end here
        NOT_IMPLEMENTED = 18, // Not Implemented

        CANVAS_NO_USERS_CONNECTED = 19, // No users connected on receiver
        CANVAS_NO_USER_FOUND = 20, // No user found error
        CANVAS_NO_USER_TO_ACKNOWLEDGE_SOURCE_REQUEST = 21, // No user found to acknowledge source request
        CANVAS_USER_DENIED_REQUEST = 22, // user request denial error
        CANVAS_NO_USER_ACKNOWLEDGEMENT = 23, // User reponse to layout change request

        // user errors for Moderation layout
        USER_ERRORS = 24, // User specific errors start here
        USER_ACKNOWLEDGED = 25, // User already acknowledged reply
        USER_ACK_TIMED_OUT = 26, // Source request timed out
        USER_ACK_AUTO_DENIED = 27, // Source request auto denied
        USER_ACK_AUTO_ACCEPTED = 28, // Stop request auto accepted
    }
}
