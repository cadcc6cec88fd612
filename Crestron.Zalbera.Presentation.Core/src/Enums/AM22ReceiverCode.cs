namespace Crestron.Zalbera.Presentation.Core.Enums
{
    /// <summary>
    /// The receiver codes that the app's app/ZalbeRaStatus.cs pairs with each ZalbeRaStatusCode.
    /// The values are only carried along with the user message.
    /// </summary>
    public enum AM22ReceiverCode
    {
        Ok,
        OperationFailed,
        FailedInternalError,
        FailedEstablishingCrypto,
        SenderNameAlreadyInUse,
        TheReceiverIsBusy,
        TheReceiverIsReadyForPresentation,
        FailedReleasingInstance,
        NotSupported,
        HandleInstanceMismatch,
        PresentationAlreadyInProgress,
        FailedMemoryAllocation,
        ByodUserProfileDoesNotExist,
        InvalidHandle,
        UserCanvas,
        InternalError,
        CableCanvasFailed,
        PasswordNotEnforced,
        NotConnected,
        UserIdNotFound,
        InvalidPassword,
        UserDeniedToStartPresentation,
        AckTimedOut,
        CableCanvasStopFailed,
        UserAcceptedToStartPresentation,
        AckRequestTimedOut,
        AckRequestDeniedByPolicy,
        AckRequestAcceptedByPolicy,
    }
}
