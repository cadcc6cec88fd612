using Newtonsoft.Json;

namespace zalbera.controllers.canvas.messaging
{
    /// <summary>
    /// List of canvas users returned by the receiver.
    /// </summary>
    public class CanvasUserList
    {
        #region Properties

        [JsonProperty("CanvasUsers")]
        public CanvasUser[] CanvasUsers { get; set; }

        #endregion

        #region Methods

        public override string ToString()
        {
            return "CanvasUserList " + ToPropertiesString(this);
        }

        public static string ToPropertiesString(CanvasUserList self)
        {
            if (self == null)
            {
                return "[ null ]";
            }
            // Reports null when CanvasUsers is null, for example when the key is
            // missing from the JSON.
            return "[ Total Users Retrieved = " + (self.CanvasUsers == null ? "null" : self.CanvasUsers.Length.ToString()) + "]";
        }

        #endregion
    }
}
