using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace zalbera.controllers.canvas.messaging
{
    /// JSON-RPC Extension to JToken. This class extends most
    /// of Json.NET functionality available to JSON-RPC operations.
    internal static class JsonRpcExtension
    {
        /// Indicates whether current JToken has the field specified.
        public static bool Has(this JToken token, String field)
        {
            // A null token, a blank field name or a missing or null field all give false.
            return token != null &&
                   !string.IsNullOrWhiteSpace(field) &&
                   token[field] != null;
        }

        /// Indicates what kind of message type the origin token resembles.
        /// This doesn't guarantee correctness about a given message but
        /// presents a strong hint about it.
        public enum TypeOfMessage
        {
            /// The origin JToken isn't structured as a
            /// request nor a response, nor a notification.
            Unknown,

            /// The current JToken resembles a notification. This type
            /// contains both method and params fields but the id field
            /// is null/missing. When the origin token is in fact a 
            /// notification result is that: a notification.
            Notification,

            /// The current JToken resembles a request. This type contains
            /// a method field, a params field, and an id field. If the origin
            /// JToken isn't one of the former three it isn't a request.
            Request,

            /// The current JToken resembles a response. This type contains
            /// an id field and either a result or error field. If 'id' is
            /// missing or neither 'result' nor 'error' is present then this
            /// isn't a response. 
            Response
        }

        /// Indicates what kind of Message the JSON-RPC structure suggests.
        public static TypeOfMessage MessageType(this JObject token)
        {
            // When "method" is present the message counts as a request or a notification, whatever
            // "result" or "error" it also holds.
            if (token.Has("method"))
            {
                return token.Has("id")
                    ? TypeOfMessage.Request
                    : TypeOfMessage.Notification;
            }
            // A response needs "id" together with at least one of "result" or "error", and "id"
            // alone gives Unknown.
            if (token.Has("id") && 
                (token.Has("result") || token.Has("error")))
            {
                    return TypeOfMessage.Response;
            }
            return TypeOfMessage.Unknown;
        }

        /// <summary>
        /// Copies the nodes into a list first, because removing them while enumerating the live
        /// sequence would change the collection during the loop.
        /// </summary>
        public static void Remove<TJToken>(this IEnumerable<TJToken> nodes)
            where TJToken : JToken
        {
            foreach (var jtoken in nodes.ToList())
            {
                jtoken.Remove();
            }
        }

        /// <summary>
        /// A null node is ignored and no error is raised.
        /// </summary>
        public static void Remove<TJToken>(this TJToken node)
            where TJToken : JToken
        {
            node?.Remove();
        }
    }
}
