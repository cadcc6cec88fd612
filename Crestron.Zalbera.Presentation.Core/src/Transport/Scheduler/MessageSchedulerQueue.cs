/*
 * Separates the callers that send messages from the thread that frames and writes them. Callers
 * add items through QueueDataPacket. A background thread started by StartDispatcher takes them one
 * at a time and hands each to the framer's FrameAndSend. StopDispatcher marks the queue complete,
 * so the loop ends once the remaining items are drained. Queued items are sent only after
 * StartDispatcher has run, and each call starts another dispatcher thread on the same queue.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

using CSharp.Toolkit.Logging;
using Crestron.Zalbera.Presentation.Core.Transport.Framing;

namespace Crestron.Zalbera.Presentation.Core.Transport.Scheduler
{
    internal class MessageSchedulerQueue
    {
        private bool _dispatcherExited;
        private const string Tag = "zalbera.comm.message.scheduler";

        /// <summary>
        /// A BlockingCollection created with no backing collection uses a FIFO queue, so items
        /// leave in arrival order and Priority is not consulted here.
        /// </summary>
        private BlockingCollection<MessageQueueItem> _messageQueue =
                                                        new BlockingCollection<MessageQueueItem>();

        private CancellationTokenSource _cancelToken = new CancellationTokenSource();
        
        public MessageSchedulerQueue()
        {
        }

        public bool StartDispatcher(AmMessageFramer messageFramer)
        {
            var tMessageDispatcher = new Thread(FrameDispatcher) { IsBackground = true };
            tMessageDispatcher.Start(messageFramer);

            return true;
        }

        public bool StopDispatcher()
        {
            if (_messageQueue != null)
                _messageQueue.CompleteAdding();

            return true;
        }

        public bool QueueDataPacket(MessageQueueItem _messageFrame)
        {
            bool messageQueued = false;
            try
            {
                // Adding after StopDispatcher has completed the queue throws
                // InvalidOperationException. It is caught below, so the caller simply gets false.
                messageQueued = _messageQueue.TryAdd(_messageFrame, 10, _cancelToken.Token);
            }
            catch (InvalidOperationException e)
            {
                Log.Error(Tag, "AddFrame - IOException: " + e.Message);
            }
            catch (Exception e)
            {
                Log.Error(Tag, "AddFrame - Exception: " + e.Message);
            }

            return messageQueued;
        }

        private void FrameDispatcher(object messageFramer)
        {
            var framer = (AmMessageFramer)messageFramer;

            MessageQueueItem message = null;
            
            while (_messageQueue.IsCompleted == false)
            {
                try
                {
                    bool success;
                    // Blocks with no timeout until an item arrives or the queue is marked
                    // complete.
                    success = _messageQueue.TryTake(out message, -1, _cancelToken.Token);
                    
                    if (success)
                    {
                        Log.Info(Tag, string.Format(
                                "FrameDispatcher - Retrieved message frame from queue with a msg ID of '{0}' and a msg type of '{1}'. ", 
                                message.Id, message.MessageType));

                        framer.FrameAndSend(message);
                    }
                    else
                    {
                        Log.Error(Tag, "FrameDispatcher - ERROR - TryTake returned false...  did not retrieve an element");
                    }
                }
                catch (InvalidOperationException err)
                {
                    Log.Error(Tag, "FrameDispatcher - IOException on sending frame: " + err.Message);
                    // An InvalidOperationException, including one thrown from FrameAndSend, ends
                    // the dispatcher thread. Other exceptions are logged, and the loop goes on to
                    // the next item.
                    break;
                }
                catch (Exception err)
                {
                    Log.Error(Tag, "FrameDispatcher - Exception on sending frame: " + err.Message);
                }
            }
            Log.Info(Tag, "FrameDispatcher - Exiting...");
            _dispatcherExited = true;
        }

        /// <summary>
        /// Does the same as StopDispatcher.
        /// </summary>
        public void Dispose()
        {
            StopDispatcher();
        }
    }
}
