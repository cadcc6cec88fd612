/*
 * Flags enum of stream kinds exchanged by data contract; All is 1|2|4 = 7.
 */
using System;
using System.Runtime.Serialization;

namespace Crestron.Zalbera.PeripheralLib
{
    [DataContract(Name = "StreamType")]
    [Flags]
    public enum StreamType
    {
        [EnumMember]
        Invalid = 0,
        [EnumMember]
        AudioRender = 1,
        [EnumMember]
        AudioPlayback = 2,
        [EnumMember]
        VideoPlayback = 4,
        [EnumMember]
        All = 7,
        /// <summary>
        /// Aliases without EnumMember, sharing the values 0 and 1 with Invalid and AudioRender.
        /// </summary>
        None = Invalid,
        Audio = AudioRender,
    }
}
