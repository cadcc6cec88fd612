// Stand-in for CSharp.Toolkit's FtpApi (the library is not served by any registry): lists and
// downloads the files of one FTP folder with FtpWebRequest. User and password may stand in the
// ServerUri ("ftp://user:password@host/folder/").
namespace CSharp.Toolkit.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;

    public class FtpApi
    {
        public class FtpFileInfo
        {
            public string Name { get; set; }

            public long Size { get; set; }
        }

        public string ServerUri { get; set; }

        /// <summary>
        /// The files of the folder with their sizes.
        /// </summary>
        public IList<FtpFileInfo> GetFiles()
        {
            var names = new List<string>();
            using (var response = Request(string.Empty, WebRequestMethods.Ftp.ListDirectory))
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (!string.IsNullOrWhiteSpace(line))
                        names.Add(Path.GetFileName(line.Trim()));
                }
            }
            var files = new List<FtpFileInfo>();
            foreach (var name in names)
                files.Add(new FtpFileInfo { Name = name, Size = GetSize(name) });
            return files;
        }

        /// <summary>
        /// Copies the file into the stream; progress (may be null) gets bytes received and total.
        /// </summary>
        public void DownloadFile(string name, Stream stream, Action<double, double> progress)
        {
            double total = progress != null ? GetSize(name) : 0;
            using (var response = Request(name, WebRequestMethods.Ftp.DownloadFile))
            using (var source = response.GetResponseStream())
            {
                var buffer = new byte[81920];
                double received = 0;
                int count;
                while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    stream.Write(buffer, 0, count);
                    received += count;
                    progress?.Invoke(received, total);
                }
            }
        }

        /// <summary>
        /// Downloads the file to the local path, replacing it.
        /// </summary>
        public void DownloadFile(string name, string file, Action<double, double> progress)
        {
            using (var stream = File.Create(file))
                DownloadFile(name, stream, progress);
        }

        private long GetSize(string name)
        {
            using (var response = Request(name, WebRequestMethods.Ftp.GetFileSize))
                return response.ContentLength;
        }

        private FtpWebResponse Request(string name, string method)
        {
            var folder = ServerUri.EndsWith("/") ? ServerUri : ServerUri + "/";
            var uri = new Uri(new Uri(folder), name);
            var request = (FtpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            if (!string.IsNullOrEmpty(uri.UserInfo))
            {
                var user = uri.UserInfo.Split(new[] { ':' }, 2);
                request.Credentials = new NetworkCredential(Uri.UnescapeDataString(user[0]), user.Length > 1 ? Uri.UnescapeDataString(user[1]) : string.Empty);
            }
            return (FtpWebResponse)request.GetResponse();
        }
    }
}
