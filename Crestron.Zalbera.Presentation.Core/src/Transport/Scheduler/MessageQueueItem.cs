/*
 * Holds one outgoing message waiting in the scheduler queue: its type, size, ID, payload and a
 * priority that defaults to Standard.
 */
namespace Crestron.Zalbera.Presentation.Core.Transport.Scheduler
{
    internal class MessageQueueItem
    {
        /// <summary>
        /// The numeric values do not follow priority order: High is 1 and Low is 2.
        /// </summary>
        internal enum MessagePriority
        {
            Standard    = 0,
            High        = 1,
            Low         = 2
        }
        
        public MessageQueueItem()
        {
            Priority = MessagePriority.Standard;
        }
        public ushort MessageType { get; set; }
        public ulong MessageSize { get; set; }
        public uint Id { get; set; }
        public MessagePriority Priority { get; set; }
        public byte[] Data { get; set; }
    }
}
