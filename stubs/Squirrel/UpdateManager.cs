// Stand-in for Squirrel's UpdateManager (with the machine-wide fork's members): checks a RELEASES feed in
// a folder, at an http(s) URL or through the given downloader, downloads the chosen packages into
// <root>\packages and unpacks a full package into <root>\app-<version>. Delta packages are never chosen:
// only full packages are applied. The install root is the folder above the running "app-<version>"
// folder, else %LocalAppData%\<app name>; an install outside the user's profile is machine-wide.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using NuGet;

namespace Squirrel
{
    public sealed class UpdateManager : IDisposable
    {
        private const string ReleasesFile = "RELEASES";
        private const string AppFolderPrefix = "app-";
        private const string ShortcutOptionFile = "ShortcutOption";
        private const string PackageLibFolder = "lib/net45/";

        private readonly string _updateUrlOrPath;
        private readonly string _applicationName;
        private readonly IFileDownloader _urlDownloader;

        public UpdateManager(string urlOrPath, string applicationName = null, string rootDirectory = null, IFileDownloader urlDownloader = null)
        {
            _updateUrlOrPath = urlOrPath;
            _applicationName = applicationName ?? Path.GetFileNameWithoutExtension(RunningExecutable);
            _urlDownloader = urlDownloader;
            RootAppDirectory = rootDirectory ?? DefaultRootDirectory(_applicationName);
        }

        public string RootAppDirectory { get; }

        public bool IsMachineWideInstall
        {
            get
            {
                var profile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return !IsUnder(RootAppDirectory, profile);
            }
        }

        /// <summary>
        /// The option the machine-wide installer left in <root>\ShortcutOption (a name or a number);
        /// without that file, both common locations.
        /// </summary>
        public ShortcutOption MachineWideShortCutOption
        {
            get
            {
                var file = Path.Combine(RootAppDirectory, ShortcutOptionFile);
                ShortcutOption option;
                if (File.Exists(file) && Enum.TryParse(File.ReadAllText(file).Trim(), true, out option))
                    return option;
                return ShortcutOption.CommonDesktopShortcut | ShortcutOption.CommonStartMenuShortcut;
            }
        }

        private string PackageDirectory
        {
            get { return Path.Combine(RootAppDirectory, "packages"); }
        }

        /// <summary>
        /// The version of the "app-<version>" folder the executable (by default the running one) lies
        /// in under the install root; null when it lies elsewhere.
        /// </summary>
        public SemanticVersion CurrentlyInstalledVersion(string executable = null)
        {
            var path = Path.GetFullPath(executable ?? RunningExecutable);
            if (!IsUnder(path, RootAppDirectory))
                return null;

            var relative = path.Substring(Path.GetFullPath(RootAppDirectory).TrimEnd(Path.DirectorySeparatorChar).Length + 1);
            var folder = relative.Split(Path.DirectorySeparatorChar).First();
            SemanticVersion version;
            if (folder.StartsWith(AppFolderPrefix, StringComparison.OrdinalIgnoreCase) &&
                SemanticVersion.TryParse(folder.Substring(AppFolderPrefix.Length), out version))
                return version;
            return null;
        }

        /// <summary>
        /// Reads the feed's RELEASES and chooses the newest full package above the installed version
        /// (the newest local release, else the running app folder's version); none when nothing is
        /// newer. Deltas are not chosen, whatever ignoreDeltas says.
        /// </summary>
        public async Task<UpdateInfo> CheckForUpdate(bool ignoreDeltas = false, Action<int> progress = null)
        {
            progress = progress ?? (x => { });

            var current = LocalReleases().Where(x => !x.IsDelta).Select(x => x.Version).OrderBy(x => x).LastOrDefault()
                ?? CurrentlyInstalledVersion();
            progress(10);

            var feed = Encoding.UTF8.GetString(await Fetch(ReleasesFile)).TrimStart('\uFEFF');
            var newest = ReleaseEntry.ParseReleaseFile(feed)
                .Where(x => !x.IsDelta && (current == null || x.Version > current))
                .OrderBy(x => x.Version)
                .LastOrDefault();
            progress(100);

            return new UpdateInfo(newest == null ? new ReleaseEntry[0] : new[] { newest }, PackageDirectory);
        }

        /// <summary>
        /// Fetches each package into the package folder; one already there with the right checksum is
        /// kept. A package whose size or SHA1 differs from its entry is deleted and throws.
        /// </summary>
        public async Task DownloadReleases(IEnumerable<ReleaseEntry> releasesToDownload, Action<int> progress = null)
        {
            progress = progress ?? (x => { });
            var releases = releasesToDownload.ToList();
            Directory.CreateDirectory(PackageDirectory);

            for (var i = 0; i < releases.Count; i++)
            {
                var release = releases[i];
                var target = Path.Combine(PackageDirectory, release.Filename);
                if (!IsIntact(release, target))
                {
                    await FetchFile(release.Filename, target);
                    if (!IsIntact(release, target))
                    {
                        File.Delete(target);
                        throw new InvalidDataException("Checksum or size mismatch: " + release.Filename);
                    }
                }
                progress((i + 1) * 100 / releases.Count);
            }
        }

        /// <summary>
        /// Unpacks each full package's lib\net45 files into <root>\app-<version>, adds it to the local
        /// RELEASES and runs the new executable with "--squirrel-updated <version>".
        /// </summary>
        public async Task ApplyReleases(UpdateInfo updateInfo, Action<int> progress = null)
        {
            progress = progress ?? (x => { });
            var local = LocalReleases().ToList();

            foreach (var release in updateInfo.ReleasesToApply.OrderBy(x => x.Version))
            {
                if (release.IsDelta)
                    throw new NotSupportedException("Delta packages are not applied: " + release.Filename);

                var appFolder = Path.Combine(RootAppDirectory, AppFolderPrefix + release.Version);
                await Task.Run(() => Unpack(Path.Combine(updateInfo.PackageDirectory, release.Filename), appFolder));

                local.RemoveAll(x => x.Filename.Equals(release.Filename, StringComparison.OrdinalIgnoreCase));
                local.Add(release);
                File.WriteAllLines(Path.Combine(PackageDirectory, ReleasesFile), local.Select(x => x.EntryAsString));

                RunHook(Path.Combine(appFolder, _applicationName + ".exe"), "--squirrel-updated " + release.Version);
            }
            progress(100);
        }

        /// <summary>
        /// Check, download and apply in one; the release applied, or null when none was newer.
        /// </summary>
        public async Task<ReleaseEntry> UpdateApp(Action<int> progress = null)
        {
            var info = await CheckForUpdate(false, progress);
            if (!info.ReleasesToApply.Any())
                return null;

            await DownloadReleases(info.ReleasesToApply, progress);
            await ApplyReleases(info, progress);
            return info.ReleasesToApply.Last();
        }

        public void Dispose()
        {
        }

        private static string RunningExecutable
        {
            get { return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location; }
        }

        private static string DefaultRootDirectory(string applicationName)
        {
            var folder = Path.GetDirectoryName(RunningExecutable);
            if (folder != null && Path.GetFileName(folder).StartsWith(AppFolderPrefix, StringComparison.OrdinalIgnoreCase))
                return Path.GetDirectoryName(folder);

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), applicationName);
        }

        private static bool IsUnder(string path, string folder)
        {
            if (string.IsNullOrEmpty(folder))
                return false;
            var parent = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(parent, StringComparison.OrdinalIgnoreCase);
        }

        private IEnumerable<ReleaseEntry> LocalReleases()
        {
            var file = Path.Combine(PackageDirectory, ReleasesFile);
            return File.Exists(file) ? ReleaseEntry.ParseReleaseFile(File.ReadAllText(file)) : new ReleaseEntry[0];
        }

        private bool IsRemote(out Uri uri)
        {
            return Uri.TryCreate(_updateUrlOrPath, UriKind.Absolute, out uri) && !uri.IsFile;
        }

        private string FeedUrl(string name)
        {
            return _updateUrlOrPath.TrimEnd('/') + "/" + name;
        }

        private async Task<byte[]> Fetch(string name)
        {
            Uri uri;
            if (_urlDownloader != null)
                return await _urlDownloader.DownloadUrl(FeedUrl(name));
            if (IsRemote(out uri))
            {
                using (var client = new WebClient())
                    return await client.DownloadDataTaskAsync(FeedUrl(name));
            }
            return File.ReadAllBytes(Path.Combine(_updateUrlOrPath, name));
        }

        private async Task FetchFile(string name, string target)
        {
            Uri uri;
            if (_urlDownloader != null)
                await _urlDownloader.DownloadFile(FeedUrl(name), target, x => { });
            else if (IsRemote(out uri))
            {
                using (var client = new WebClient())
                    await client.DownloadFileTaskAsync(FeedUrl(name), target);
            }
            else
                File.Copy(Path.Combine(_updateUrlOrPath, name), target, true);
        }

        private static bool IsIntact(ReleaseEntry release, string file)
        {
            if (!File.Exists(file) || new FileInfo(file).Length != release.Filesize)
                return false;

            using (var sha1 = SHA1.Create())
            using (var stream = File.OpenRead(file))
            {
                var hash = BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", string.Empty);
                return hash.Equals(release.SHA1, StringComparison.OrdinalIgnoreCase);
            }
        }

        private static void Unpack(string package, string appFolder)
        {
            Directory.CreateDirectory(appFolder);
            using (var zip = ZipFile.OpenRead(package))
            {
                foreach (var entry in zip.Entries)
                {
                    var name = Uri.UnescapeDataString(entry.FullName.Replace('\\', '/'));
                    if (!name.StartsWith(PackageLibFolder, StringComparison.OrdinalIgnoreCase) || name.EndsWith("/"))
                        continue;

                    var target = Path.Combine(appFolder, name.Substring(PackageLibFolder.Length).Replace('/', Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
        }

        private static void RunHook(string executable, string arguments)
        {
            if (!File.Exists(executable))
                return;

            using (var process = Process.Start(new ProcessStartInfo(executable, arguments) { UseShellExecute = false }))
                process?.WaitForExit(15000);
        }
    }
}
