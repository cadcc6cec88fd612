/*
 * Declares the peripheral operations a canvas service offers, each called with a caller-chosen
 * msgID and answered asynchronously through an onComplete or onError callback rather than a return
 * value. Status changes arrive separately through the PeripheralStatusChanged event.
 */
using System;
using Crestron.Zalbera.Common.Impl.Peripheral.messaging.data;
using Crestron.Zalbera.Common.Impl.Canvas.messaging.data;
using Crestron.Zalbera.Common.Impl.Canvas;

namespace Crestron.Zalbera.Common.Interfaces.Canvas
{
    public interface ICanvasServicePeripheralExt
    {
        #region Peripheral Service
        
        /// <summary>
        /// Register is the only call that takes a user name; its callback gets
        /// CanvasPeripheralRegisterInfo, AcquireDevices gets CanvasPeripheralConnectResult, and
        /// every other call gets a PeripheralTransactionResult.
        /// </summary>
        void Peripheral_Register(int msgID, string userName, TaskCompleted<object, CanvasPeripheralRegisterInfo> onComplete, TaskErrored<object> onError);

        void Peripheral_UnRegister(int msgID, TaskCompleted<object, PeripheralTransactionResult> onComplete, TaskErrored<object> onError);

        void Peripheral_HIDConnect(int msgID, TaskCompleted<object, PeripheralTransactionResult> onComplete, TaskErrored<object> onError);

        void Peripheral_HIDDisconnect(int msgID, TaskCompleted<object, PeripheralTransactionResult> onComplete, TaskErrored<object> onError);

        void Peripheral_AcquireDevices(int msgID, TaskCompleted<object, CanvasPeripheralConnectResult> onComplete, TaskErrored<object> onError); 

        void Peripheral_ReleaseDevices(int msgID, TaskCompleted<object, PeripheralTransactionResult> onComplete, TaskErrored<object> onError); 

        event Action<PeripheralStatusChangedEventArgs> PeripheralStatusChanged;

        #endregion Peripheral Service
    }
}
