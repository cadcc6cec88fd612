/*
 * Adds JSON-RPC helpers to Newtonsoft's JToken: a presence test for fields, a classifier that
 * names a message kind from which fields exist, and node-removal helpers.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Crestron.Zalbera.Canvas.serialization
{
    static class JsonRpcExtension
    {
        public enum TypeOfMessage
        {
            Unknown,
            Notification,
            Request,
            Response,
        }

        /// <summary>
        /// A field holding JSON null still counts as present, because the indexer returns a JValue
        /// of type Null rather than a C# null; false comes only from a null token, a blank name or
        /// a missing field.
        /// </summary>
        public static bool Has(this JToken token, string field)
        {
            return (token != null) && (!string.IsNullOrWhiteSpace(field)) && (token[field] != null);
        }

        /// <summary>
        /// method with id gives Request, method alone gives Notification, and id with result or
        /// error gives Response; anything else, such as {"id":3} by itself, stays Unknown.
        /// </summary>
        public static JsonRpcExtension.TypeOfMessage MessageType(this JObject token)
        {
            var result = JsonRpcExtension.TypeOfMessage.Unknown;

            if (Has(token, "method"))
            { // notification or request
                if (Has(token, "id"))
                {
                    result = JsonRpcExtension.TypeOfMessage.Request;
                }
                else
                {
                    result = JsonRpcExtension.TypeOfMessage.Notification;
                }
            }
            else if (Has(token, "id"))
            {// response
                if (Has(token, "result") || Has(token, "error"))
                {
                    result = JsonRpcExtension.TypeOfMessage.Response;
                }
            }

            return result;
        }

        public static void Remove<TJToken>(this IEnumerable<TJToken> nodes) where TJToken : JToken
        {
            foreach (var node in nodes.ToList()) // casting to list so we can modify the collection while iterating
            {
                node.Remove();
            }
        }

        public static void Remove<TJToken>(this TJToken node) where TJToken : JToken
        {
            node?.Remove();
        }
    }
}
