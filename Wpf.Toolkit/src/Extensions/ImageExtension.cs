/*
 * Loads icons and frozen bitmaps from a URI by choosing a stream loader from a table keyed by URI
 * scheme. LoadIcon and LoadBitmap both get the loader through GetImageLoader, open the stream,
 * build the image and dispose the stream on return. A scheme with no loader, or a loader that
 * returns null, gives null. http and https go through InetApi, file opens the local path, ftp
 * downloads with WebClient and pack reads application resources.
 */
using CSharp.Toolkit.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace Wpf.Toolkit.Extensions
{
    public static class ImageExtension
    {
        /// <summary>
        /// Load Icon for sure
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static Icon LoadIcon(this Uri uri)
        {
            string scheme = uri.Scheme;
            var loader = GetImageLoader(scheme);
            if (loader == null) return null;
            using (var stream = loader(uri))
            {
                // The using block disposes the stream as soon as the Icon has been constructed
                // from it.
                return stream != null ? new Icon(stream) : null;
            }
        }

        /// <summary>
        /// Load Bitmap
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static BitmapSource LoadBitmap(this Uri uri)
        {
            string scheme = uri.Scheme;
            var loader = GetImageLoader(scheme);
            if (loader == null) return null;
            using (var stream = loader(uri))
            {
                return stream != null ? LoadBitmap(uri, stream) : null;
            }
        }
        private static BitmapSource LoadBitmap(this Uri uri, Stream stream)
        {
            if (stream == null) return null;
            var image = new BitmapImage();
            image.BeginInit();
            image.BaseUri = uri;
            image.StreamSource = stream;
            // Bypassing and ignoring the caches makes each call decode the stream's current bytes
            // instead of reusing an earlier image with the same BaseUri.
            image.UriCachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);
            image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile | BitmapCreateOptions.IgnoreImageCache;
            // OnLoad decodes the whole image during EndInit, so the caller's using block can
            // dispose the stream as soon as this returns.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            // Freezing makes the image read-only, so it can be used from threads other than the
            // one that created it.
            image.Freeze();
            return image;
        }

        /// <summary>
        /// Lookup is an exact string match on Uri.Scheme. For example, "file" maps to LoadFromFile,
        /// while "data" or any other unlisted scheme yields no loader.
        /// </summary>
        private static readonly Dictionary<string, Func<Uri, Stream>> ImageLoaderTable =
            new Dictionary<string, Func<Uri, Stream>>
            {
                { Uri.UriSchemeHttp, LoadFromHttp },
                { Uri.UriSchemeHttps, LoadFromHttp },
                { Uri.UriSchemeFile, LoadFromFile },
                { Uri.UriSchemeFtp, LoadFromWeb },
                { UriSchemePack, LoadFromPack },
            };

        public static Func<Uri, Stream> GetImageLoader(this Uri url)
        {
            return GetImageLoader(url.Scheme);
        }

        public static Func<Uri, Stream> GetImageLoader(this string scheme)
        {
            Func<Uri, Stream> loader;
            return ImageLoaderTable.TryGetValue(scheme, out loader) ? loader : null;
        }

        private static BitmapSource ConvertTo96Dpi(BitmapSource image)
        {
            int width = image.PixelWidth;
            int height = image.PixelHeight;
            int stride = width * 4;
            var pixelData = new byte[stride * height];
            image.CopyPixels(pixelData, stride, 0);
            return BitmapSource.Create(width, height, 96.0, 96.0, PixelFormats.Bgra32, null, pixelData, stride);
        }

        private static readonly object ResourceStreamLock = new object();

        private const string UriSchemePack = "pack";

        private static Stream LoadFromPack(Uri url)
        {
            StreamResourceInfo info = null;
            // Only the application and siteoforigin pack authorities are handled. Resource reads
            // are serialized under ResourceStreamLock, and any other authority returns null.
            if (url.Host.Contains("application:,,,"))
                lock (ResourceStreamLock) { info = System.Windows.Application.GetResourceStream(url); }
            else if (url.Host.Contains("siteoforigin:,,,"))
                info = System.Windows.Application.GetRemoteStream(url);
            return (info != null) ? info.Stream : null;
        }

        private static Stream LoadFromFile(Uri url)
        {
            string path = url.LocalPath;
            // FileMode.Open throws if the file is missing, and FileShare.Read lets other readers
            // keep the file open meanwhile.
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        private static Stream LoadFromWeb(Uri url)
        {
            using (WebClient client = new WebClient())
            {
                byte[] data = client.DownloadData(url);
                // An empty download is reported as null rather than as an empty stream.
                return ((data != null) && data.Any()) ? new MemoryStream(data) : null;
            }
        }

        private static Stream LoadFromHttp(Uri url)
        {
            return InetApi.WebMemoryStream(url);
        }
    }
}
