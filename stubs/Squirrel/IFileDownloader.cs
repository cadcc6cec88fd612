// Stand-in for Squirrel's IFileDownloader: what fetches the feed's files when the update manager is
// given one (the app's updater hands in an FTP downloader).
using System;
using System.Threading.Tasks;

namespace Squirrel
{
    public interface IFileDownloader
    {
        Task DownloadFile(string url, string targetFile, Action<int> progress);

        Task<byte[]> DownloadUrl(string url);
    }
}
