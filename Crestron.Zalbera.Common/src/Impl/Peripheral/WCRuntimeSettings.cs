/*
 * Settings object of on/off switches and two rate values, with every property marked as a data
 * member for data-contract serialization, so renaming one changes its serialized name. ToString
 * prints each switch as On or Off and each rate as its number. For example, Framerate true with
 * FramerateRate 30 gives " Framerate: On FramerateRate: 30 Bitrate: ...".
 */
namespace Crestron.Zalbera.Common.Impl.Peripheral
{
	using System;
	using System.Runtime.Serialization.Json;
	using System.Runtime.Serialization;

	[DataContract]
	public class WCRuntimeSettings
	{
		[DataMember]
		public bool Tracing { get; set; }
		[DataMember]
		public bool Logging { get; set; }
		[DataMember]
		public bool PipelineDiagram { get; set; }
		[DataMember]
		public bool Framerate { get; set; }
		[DataMember]
		public double FramerateRate { get; set;}
		[DataMember]
		public bool Bitrate { get; set; }
		[DataMember]
		public double BitrateRate { get; set; }
		[DataMember]
		public bool Interlatency { get; set; }
		[DataMember]
		public bool Proctime { get; set; }
		[DataMember]
		public bool Scheduletime { get; set; }
		[DataMember]
		public bool Queuelevel { get; set; }
		[DataMember]
		public bool Buffer { get; set; }

		public override string ToString()
		{
			return "WCRuntimeSettings: " + 
				"Tracing: " + (Tracing ? "On" : "Off") +
				" Logging: " + (Logging ? "On" : "Off") +
				" PipelineDiagram: " + (PipelineDiagram ? "On" : "Off") +
				" Framerate: " + (Framerate ? "On" : "Off") +
				$" FramerateRate: {FramerateRate} " +
				"Bitrate: " + (Bitrate ? "On" : "Off") +
				$" BitrateRate: {BitrateRate} " +
				"Interlatency: " + (Interlatency ? "On" : "Off") +
				" Proctime: " + (Proctime ? "On" : "Off") +
				" Scheduletime: " + (Scheduletime ? "On" : "Off") +
				" Queuelevel: " + (Queuelevel ? "On" : "Off") +
				" Buffer: " + (Buffer ? "On" : "Off");
		}
	}
}
