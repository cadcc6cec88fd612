/*
 * Translates the status code of a TaskResult into a receiver code and a user-facing message
 * through one static lookup table. Both extension methods index the same dictionary by
 * result.StatusCode and take one item of the tuple, so the two answers for a result always come
 * from the same entry. Several status codes share a message and several share a receiver code, so
 * neither value alone identifies the original status.
 */
using System;
using System.Collections.Generic;
using Crestron.Zalbera.Common.Impl.Canvas;
using Crestron.Zalbera.Common.Interfaces.Canvas;
using Crestron.Zalbera.Presentation.Core.Enums;
using zalbera.Properties;

namespace zalbera.app
{
    /// <summary>
    /// Declared static so that the lookups work as extension methods on any TaskResult, for example
    /// result.UserMessage().
    /// </summary>
    public static class ZalbeRaStatus
    {
        public static AM22ReceiverCode ReceiverCode(this TaskResult result)
        {
	        // Returns Item1 of the entry. SenderBusy gives SenderNameAlreadyInUse and
	        // PresentationInProgress gives TheReceiverIsBusy, although both carry the same busy
	        // message. ByodUserStatusNotDetected, ConnectionNotEstablished and ConnectionClosed
	        // all give UserCanvas. A status code with no entry makes the indexer throw
	        // KeyNotFoundException; no default is returned.
	        return StatusCodeToStatusInformationRegistry[result.StatusCode].Item1;
        }

        public static string UserMessage(this TaskResult result)
        {
	        // Returns Item2 of the entry, a string read from Resources. ReadyToPresent returns the
	        // receiver-busy text even though its receiver code is
	        // TheReceiverIsReadyForPresentation. As with ReceiverCode, a status code with no entry
	        // throws KeyNotFoundException.
	        return StatusCodeToStatusInformationRegistry[result.StatusCode].Item2;
        }

        /// <summary>
        /// Built once, when the class is first used: each Resources property is read at that moment
        /// and its string stored in the tuple, so later changes to Resources or to the culture do
        /// not alter the stored messages. The initializer calls Add for each entry, so a repeated
        /// key would throw and make the class fail to initialize. The field is public and not
        /// readonly, so entries added or replaced elsewhere change what both lookups return. Every
        /// entry after FailedAcrobatWorkerMethod uses InternalError as its receiver code, and these
        /// entries differ only in their message.
        /// </summary>
        public static Dictionary<ZalbeRaStatusCode, Tuple<AM22ReceiverCode, string>> StatusCodeToStatusInformationRegistry = new Dictionary<ZalbeRaStatusCode, Tuple<AM22ReceiverCode, string>>
        {
	        //OperationComplete = 0 
	        { ZalbeRaStatusCode.OperationComplete, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.Ok, Resources.AM22_Ok) },

	        //OperationFailedInternalError = 1
	        { ZalbeRaStatusCode.OperationFailedInternalError, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.OperationFailed, Resources.AM22_Internal_Error) },
	        
	        //AllocateTxFailedInternalError = 2
	        { ZalbeRaStatusCode.AllocateTxFailedInternalError, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.FailedInternalError, Resources.AM22_Internal_Error) },
	        
	        //EstablishCryptoFailedInternalError = 3
	        { ZalbeRaStatusCode.EstablishCryptoFailedInternalError, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.FailedEstablishingCrypto, Resources.AM22_Internal_Error) },
	        
	        //SenderBusy = 4
	        { ZalbeRaStatusCode.SenderBusy,  new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.SenderNameAlreadyInUse, Resources.AM22_Receiver_Busy) },
	        
	        //PresentationInProgress = 5
	        { ZalbeRaStatusCode.PresentationInProgress, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.TheReceiverIsBusy, Resources.AM22_Receiver_Busy)},
	        
	        //ReadyToPresent = 6
	        { ZalbeRaStatusCode.ReadyToPresent, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.TheReceiverIsReadyForPresentation,Resources.AM22_Receiver_Busy) },
	        
	        //FailedDuringRelease = 7
	        { ZalbeRaStatusCode.FailedDuringRelease, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.FailedReleasingInstance, Resources.AM22_Internal_Error) },
	        
	        //InvalidSourceString = 8
	        { ZalbeRaStatusCode.InvalidSourceString, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.NotSupported, Resources.AM22_Feature_Not_Supported)},
	        
	        //FailedHandleInstanceMismatch = 9
	        { ZalbeRaStatusCode.FailedHandleInstanceMismatch, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.HandleInstanceMismatch, Resources.AM22_Internal_Error) },
	        
	        // Reserved = 10
	        { ZalbeRaStatusCode.Reserved, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.PresentationAlreadyInProgress, Resources.AM22_Receiver_Busy) },
	        
	        //FailedMemoryAllocation = 11
	        { ZalbeRaStatusCode.FailedMemoryAllocation, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.FailedMemoryAllocation, Resources.AM22_Internal_Error) },
	        
	        //UserNotFound = 12
	        { ZalbeRaStatusCode.UserNotFound, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.ByodUserProfileDoesNotExist, Resources.AM22_User_Not_Found)},
	        
	        //InvalidHandle = 13
	        { ZalbeRaStatusCode.InvalidHandle, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.InvalidHandle, Resources.AM22_Receiver_Busy) },

	        //ByodUserStatusNotDetected = 14
	        { ZalbeRaStatusCode.ByodUserStatusNotDetected, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.UserCanvas, Resources.AM22_No_Network_Detected) },

	        //ConnectionNotEstablished = 15
		    { ZalbeRaStatusCode.ConnectionNotEstablished, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.UserCanvas, Resources.AM22_Device_Not_available)},
		    
	        //ConnectionClosed = 16
	        { ZalbeRaStatusCode.ConnectionClosed, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.UserCanvas, Resources.AM22_Projection_Failed ) },

	        //SenderNameNotInUse = 17
	        { ZalbeRaStatusCode.SenderNameNotInUse, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.InternalError, Resources.AM22_Internal_Error) },

	        //FailedDueToFaultyProjectionState = 18
	        { ZalbeRaStatusCode.FailedDueToFaultyProjectionState, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.CableCanvasFailed, Resources.AM22_Internal_Error) },

	        //SessionPasswordNotEnforced = 20
	        { ZalbeRaStatusCode.SessionPasswordNotEnforced, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.PasswordNotEnforced, Resources.AM22_Feature_Not_Supported) },
	        
	        //SessionUninitialized = 21
	        { ZalbeRaStatusCode.SessionUninitialized, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.NotConnected, Resources.AM22_No_Users_Connected)},
	        
	        //FailedSessionUserNotFound = 22
	        { ZalbeRaStatusCode.FailedSessionUserNotFound, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.UserIdNotFound, Resources.AM22_User_Not_Found) },
	        
	        //FailedSessionUserHandleInstanceMismatch = 23
	        { ZalbeRaStatusCode.FailedSessionUserHandleInstanceMismatch, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.InvalidPassword, Resources.AM22_User_Not_Found) },

	        //FailedSessionUserAccessDenied = 24
	        { ZalbeRaStatusCode.FailedSessionUserAccessDenied, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.UserDeniedToStartPresentation, Resources.AM22_User_Denied_Request) },
	        
	        //FailedSessionUserAcknowledgementTimedOut = 25
	        { ZalbeRaStatusCode.FailedSessionUserAcknowledgementTimedOut, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.AckTimedOut, Resources.AM22_User_Not_Ack_Request) },

	        //FailedSessionEvent = 26
	        { ZalbeRaStatusCode.FailedSessionEvent, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.CableCanvasStopFailed, Resources.AM22_Internal_Error) },
	        
	        //SessionUserAccessGranted = 27
	        { ZalbeRaStatusCode.SessionUserAccessGranted, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.UserAcceptedToStartPresentation, Resources.AM22_User_Ack_Request) },

	        //SessionUserAcknowledgementTimedOut = 28
	        { ZalbeRaStatusCode.SessionUserAcknowledgementTimedOut, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.AckRequestTimedOut, Resources.AM22_User_Ack_Timed_Out) },

	        //SessionUserAcknowledgementAccessDenied = 29
	        { ZalbeRaStatusCode.SessionUserAcknowledgementAccessDenied, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.AckRequestDeniedByPolicy, Resources.AM22_User_Ack_Request_Auto_Denied) },

	        //SessionUserAcknowledgementAccessGranted = 30
	        { ZalbeRaStatusCode.SessionUserAcknowledgementAccessGranted, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.AckRequestAcceptedByPolicy, Resources.AM22_User_Ack_Auto_Accepted) },

	        //FailedAcrobatWorkerMethod = 31
	        { ZalbeRaStatusCode.FailedAcrobatWorkerMethod, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.InternalError, Resources.AM22_Failed_Execute_Method) },

	        { ZalbeRaStatusCode.UserClientConnectionfailed, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.InternalError, Resources.AM22_Failed_Connect) },

	        { ZalbeRaStatusCode.UserClientLoginRequired, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.InternalError, Resources.AM22_Login_Required) },

	        { ZalbeRaStatusCode.UserClientLoginRejected, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.InternalError, Resources.AM22_Login_Rejected) },

	        { ZalbeRaStatusCode.UserClientInvalidConnectState, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.InternalError, Resources.AM22_Invalid_Connect_State) },

	        { ZalbeRaStatusCode.UserClientInvalidDisconnectState, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.InternalError, Resources.AM22_Invalid_Disconnect_State) },

	        { ZalbeRaStatusCode.UserClientDisconnectfailed, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.InternalError, Resources.AM22_Disconnect_Failed) },

	        { ZalbeRaStatusCode.UserClientRegisterFailed, new Tuple<AM22ReceiverCode, string>(AM22ReceiverCode.InternalError, Resources.AM22_Canvas_Register_Failed) }

        };
    }
}
