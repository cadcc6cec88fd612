// Stand-in for NuGet.Commands' VerifyCommandRunner (NuGet.Commands is not served by the registry): verifies
// a package's signatures with NuGet.Packaging, under the policy of the verify command: an unsigned, tampered
// or untrusted package fails.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NuGet.Common;
using NuGet.Packaging;
using NuGet.Packaging.Signing;

namespace NuGet.Commands
{
    public class VerifyCommandRunner
    {
        private const int SuccessCode = 0;
        private const int FailureCode = 1;

        /// <summary>
        /// Returns 0 when every requested verification passes, 1 otherwise. Each issue found goes to the
        /// logger of the arguments.
        /// </summary>
        public async Task<int> ExecuteCommandAsync(VerifyArgs verifyArgs)
        {
            if (verifyArgs.Verifications == null || !verifyArgs.Verifications.Contains(VerifyArgs.Verification.Signatures))
                return FailureCode;

            var providers = new List<ISignatureVerificationProvider>
            {
                new IntegrityVerificationProvider(),
                new SignatureTrustAndValidityVerificationProvider(),
            };

            var fingerprints = verifyArgs.CertificateFingerprint?.ToList() ?? new List<string>();
            if (fingerprints.Count > 0)
            {
                var allowList = fingerprints
                    .Select(fingerprint => new CertificateHashAllowListEntry(
                        VerificationTarget.Author | VerificationTarget.Repository,
                        SignaturePlacement.PrimarySignature,
                        fingerprint,
                        HashAlgorithmName.SHA256))
                    .ToList();
                providers.Add(new AllowListVerificationProvider(allowList, requireNonEmptyAllowList: true));
            }

            var verifier = new PackageSignatureVerifier(providers);
            var settings = SignedPackageVerifierSettings.GetVerifyCommandDefaultPolicy();

            using (var package = new PackageArchiveReader(verifyArgs.PackagePath))
            {
                var result = await verifier.VerifySignaturesAsync(package, settings, CancellationToken.None, Guid.NewGuid());

                if (verifyArgs.Logger != null)
                {
                    foreach (var issue in result.Results.SelectMany(r => r.Issues))
                        await verifyArgs.Logger.LogAsync(issue);
                }

                return result.IsValid ? SuccessCode : FailureCode;
            }
        }
    }
}
