// Stand-in for NuGet.Commands' VerifyArgs (NuGet.Commands is not served by the registry): what to check
// in a package and where to report it. Only the members the app's NuGetPkgVerifier sets.
using System.Collections.Generic;
using NuGet.Common;

namespace NuGet.Commands
{
    public class VerifyArgs
    {
        public enum Verification
        {
            Signatures,
        }

        public IList<Verification> Verifications { get; set; }

        public string PackagePath { get; set; }

        public ILogger Logger { get; set; }

        /// <summary>
        /// SHA-256 fingerprints the signing certificate must match; empty leaves trust to the machine's
        /// trusted root certificate authorities.
        /// </summary>
        public IEnumerable<string> CertificateFingerprint { get; set; }
    }
}
