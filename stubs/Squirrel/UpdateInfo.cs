// Stand-in for Squirrel's UpdateInfo: what a check found, the releases to download and apply and the
// folder they go to.
using System.Collections.Generic;
using NuGet;

namespace Squirrel
{
    public class UpdateInfo
    {
        public UpdateInfo(SemanticVersion currentlyInstalledVersion, IEnumerable<ReleaseEntry> releasesToApply, string packageDirectory)
        {
            CurrentlyInstalledVersion = currentlyInstalledVersion;
            ReleasesToApply = new List<ReleaseEntry>(releasesToApply);
            PackageDirectory = packageDirectory;
        }

        public SemanticVersion CurrentlyInstalledVersion { get; }

        public List<ReleaseEntry> ReleasesToApply { get; }

        public string PackageDirectory { get; }
    }
}
