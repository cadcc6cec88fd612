// Stand-in for CSharp.Toolkit's InetApi (the library is not served by any registry).
namespace CSharp.Toolkit.Common
{
    using System;
    using System.IO;
    using System.Net;

    public static class InetApi
    {
        /// <summary>
        /// Downloads the resource into memory and returns it, positioned at its start.
        /// </summary>
        public static Stream WebMemoryStream(Uri uri)
        {
            var request = WebRequest.Create(uri);
            using (var response = request.GetResponse())
            using (var source = response.GetResponseStream())
            {
                var memory = new MemoryStream();
                source.CopyTo(memory);
                memory.Position = 0;
                return memory;
            }
        }
    }
}
