/*
 * Checks a NuGet package's signatures with the NuGet command library's verify runner and reduces
 * the result to a boolean. It returns true only when the runner exits with code zero, and false
 * for any other code or any exception. Each outcome is logged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Crestron.Zalbera.Common.Impl.Logger;
using NuGet.Commands;

namespace zalbera.utilities
{
    public class NuGetPkgVerifier
    {
        private const string Tag = "NuGet.Pkg.Verifier";

        public static async Task<bool> PackageVerifyAsync(string packagFileName)
        {
            Log.Info(NuGetPkgVerifier.Tag, "PackageVerifyAsync, package file name = {0}", packagFileName);

            try
            {
                var verifyArgs = new VerifyArgs
                {
                    Verifications = new[] { VerifyArgs.Verification.Signatures },
                    PackagePath = packagFileName,
                    Logger = new PkgVerifierLogger(),
                    CertificateFingerprint = new List<string>() // verify against windows trusted root CAs
                };

                // A nonzero exit code skips the success branch and falls through to the failure
                // log below, as does any exception caught here.
                var exitCode = await new VerifyCommandRunner().ExecuteCommandAsync(verifyArgs);
                if (exitCode == 0)
                {
                    Log.Info(NuGetPkgVerifier.Tag, "PackageVerifyAsync: signature verified for package: {0}", packagFileName);
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error(NuGetPkgVerifier.Tag, "PackageVerifyAsync, EXCEPTION = {0}", e.ToString());
            }

            Log.Info(NuGetPkgVerifier.Tag, "PackageVerifyAsync: Failed to verify signature for Package: {0}", packagFileName);

            return false;
        }
    }
}
