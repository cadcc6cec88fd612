// Stand-in for Squirrel's UpdateInfo: what a check found, the releases to download and apply and the
// folder they go to.
using System.Collections.Generic;
using NuGet;

namespace Squirrel
{
    public class UpdateInfo
    {
        public UpdateInfo(IEnumerable<ReleaseEntry> releasesToApply, string packageDirectory)
        {
            ReleasesToApply = new List<ReleaseEntry>(releasesToApply);
            PackageDirectory = packageDirectory;
        }

        public List<ReleaseEntry> ReleasesToApply { get; }

        public string PackageDirectory { get; }
    }
}
