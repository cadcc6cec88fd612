/*
 * JSON description of a sender: its video sources, its surface type, and whether it is aware of
 * auto-present. Each type has a null-safe ToPropertiesString, and these nest: SenderProperties
 * prints its video, the video prints its sources joined with " | ", and each source prints its
 * Size fields as WxH.
 */
using System.Collections.Generic;
using System.Text;
using m360.net.messaging.data;
using Newtonsoft.Json;

namespace m360.net.messaging.sender
{
    public class SenderProperties
    {
        public override string ToString() { return $"SenderProperties{ToPropertiesString(this)}"; }

        public static string ToPropertiesString(SenderProperties self)
        {
            if (self == null)
                return "[ null ]";

            // IsAutoPresentAware prints as True or False, using bool.ToString.
            return $"[ video= {SenderVideo.ToPropertiesString(self.Video)} - isautopresentaware= {self.IsAutoPresentAware.ToString()}]";
        }

        [JsonProperty("video")] public SenderVideo Video { get; set; }
        [JsonProperty("is-auto-present-aware")]public bool IsAutoPresentAware { get; set; }
    }

    public class SenderVideo
    {
        public override string ToString() { return $"SenderVideo{ToPropertiesString(this)}"; }
        
        public static string ToPropertiesString(SenderVideo self)
        {
            if (self == null)
                return "[ null ]";
            
            // A null Sources array prints as an empty string rather than "[ null ]".
            return $"[ sources= {SenderVideoSource.ToString(self.Sources)} · surface= {self.Surface} ]";
        }

        [JsonProperty("sources")] public SenderVideoSource[] Sources { get; set; }
        [JsonProperty("surface")] public VideoSurfaceType Surface { get; set; }
    }

    public class SenderVideoSource
    {
        public override string ToString() { return $"SenderVideoSource{ToPropertiesString(this)}"; }
        
        public static string ToPropertiesString(SenderVideoSource self)
        {
            if (self == null)
                return "[ null ]";
            
            return $"[ id= {self.Id} · name= {self.Name} · is-primary= {self.IsPrimary} · is-virtual= {self.IsVirtual} · resolution= {self.Resolution} · aspect-ratio= {self.AspectRatio} · dpi= {self.Dpi} ]";
        }

        /// <summary>
        /// Returns an empty string for null or empty input. Otherwise each source becomes one
        /// bracketed entry with " | " between entries, and a null entry prints "[ null ]".
        /// </summary>
        public static string ToString(IEnumerable<SenderVideoSource> sources)
        {
            if (sources == null)
                return string.Empty;

            var builder = new StringBuilder();
            var delimiter = false;
            foreach (var source in sources)
            {
                if (delimiter)
                    builder.Append(" | ");
                delimiter = true;

                builder.Append(ToPropertiesString(source));
            }

            return builder.ToString();
        }

        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("is-primary")] public bool IsPrimary { get; set; }
        [JsonProperty("is-virtual")] public bool IsVirtual { get; set; }
        /// <summary>
        /// Resolution, AspectRatio and Dpi all reuse Size, so each is a width and height pair
        /// printed as WxH.
        /// </summary>
        [JsonProperty("resolution")] public Size Resolution { get; set; }
        [JsonProperty("aspect-ratio")] public Size AspectRatio { get; set; }
        [JsonProperty("dpi")] public Size Dpi { get; set; }
    }
}
