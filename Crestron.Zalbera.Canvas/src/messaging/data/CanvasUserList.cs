/*
 * Holds the CanvasUsers array read from JSON; its log text gives only the count, so three users
 * print as "CanvasUserList [ Total Users Retrieved = 3]".
 */
using Newtonsoft.Json;
using System;

namespace Crestron.Zalbera.Canvas.messaging.data
{
    public class CanvasUserList
    {
        [JsonProperty("CanvasUsers")]
        public CanvasUser[] CanvasUsers { get; set; }

        override public String ToString()
        {
            return "CanvasUserList " + ToPropertiesString(this);
        }
        public static String ToPropertiesString(CanvasUserList self)
        {
            if (self == null)
            {
                return "[ null ]";
            }
            return "[ Total Users Retrieved = " + self.CanvasUsers.Length + "]";
        }
    }
}
