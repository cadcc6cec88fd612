/*
 * Serializable data contract with three integer video members: FramesPerSecond, VHeight and
 * VWidth.
 */
using System.Runtime.Serialization;

namespace Crestron.Zalbera.PeripheralLib
{
    [DataContract]
    public class VideoInfo
    {
        [DataMember]
        public int FramesPerSecond { get; set; }

        [DataMember]
        public int VHeight { get; set; }

        [DataMember]
        public int VWidth { get; set; }
    }
}
