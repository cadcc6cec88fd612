// Stand-in for CSharp.Toolkit's XML file extensions (the library is not served by any registry):
// a type registers its XmlSerializer once, and the file helpers use it for that type.
namespace CSharp.Toolkit.Extensions
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.Serialization;

    public static class XmlExtensions
    {
        private static readonly ConcurrentDictionary<Type, XmlSerializer> Serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        /// <summary>
        /// Registers the serializer used for this type from now on.
        /// </summary>
        public static void Register(this Type type, XmlSerializer serializer)
        {
            Serializers[type] = serializer;
        }

        /// <summary>
        /// Writes the object to the file, replacing it.
        /// </summary>
        public static void Serialize<T>(this T value, Uri uri)
        {
            using (var stream = File.Create(uri.LocalPath))
                GetSerializer(value.GetType()).Serialize(stream, value);
        }

        /// <summary>
        /// Reads the whole file as one T.
        /// </summary>
        public static T Deserialize<T>(this Uri uri)
        {
            using (var stream = File.OpenRead(uri.LocalPath))
                return (T)GetSerializer(typeof(T)).Deserialize(stream);
        }

        /// <summary>
        /// Reads each element of the given name in the file (the root included) as a T.
        /// </summary>
        public static IEnumerable<T> Deserialize<T>(this Uri uri, string element)
        {
            var serializer = GetSerializer(typeof(T));
            var document = XDocument.Load(uri.LocalPath);
            return document.Root.DescendantsAndSelf(element)
                .Select(x =>
                {
                    using (var reader = x.CreateReader())
                        return (T)serializer.Deserialize(reader);
                })
                .ToList();
        }

        /// <summary>
        /// The name of the file's root element.
        /// </summary>
        public static string Root(this Uri uri)
        {
            return XDocument.Load(uri.LocalPath).Root.Name.LocalName;
        }

        private static XmlSerializer GetSerializer(Type type)
        {
            return Serializers.GetOrAdd(type, t => new XmlSerializer(t));
        }
    }
}
