/*
 * Holds a task's outcome: its transaction id, the requesting and target UUIDs, status codes from
 * three separate sources, and a message for the user. Every member is public and settable.
 */
using System.Collections.Concurrent;
using Castr.Net.Services.MessageBus.Mina;
using mirrorOp.Test.Helpers.Canvas;
using zalbera.utilities;
using zalbera.services.canvas.messaging.data;
using zalbera.services.canvas.messaging.data.Enums;

namespace zalbera.services.definitions {
    public class TaskResult {
        public string TransactionId { get; set; }
        public string RequestByUuid { get; set; }
        public string RequestForUuid { get; set; }

        public ZalbeRaCanvasStatusCode CanvasStatusCode { get; set; }
        public ZalbeRaStatusCode StatusCode { get; set; }
        public AM22ReceiverCode ReceiverCode { get; set; }
        public string UserMessage { get; set; }

        public override string ToString() {
            // Builds one line of "name: value" pairs separated by commas; the ReceiverCode pair
            // ends with a space instead of a comma before UserMessage.
            return
                string.Format("TransactionId: {0}, ", TransactionId) +
                string.Format("RequestByUuid: {0}, ", RequestByUuid) +
                string.Format("RequestForUuid: {0}, ", RequestForUuid) +
                string.Format("{0}: {1}, ", nameof(CanvasStatusCode), CanvasStatusCode) +
                string.Format("{0}: {1}, ", nameof(StatusCode), StatusCode) +
                string.Format("{0}: {1} ", nameof(ReceiverCode), ReceiverCode) +
                string.Format("UserMessage: {0}", UserMessage)
                ;
        }

    }
}
