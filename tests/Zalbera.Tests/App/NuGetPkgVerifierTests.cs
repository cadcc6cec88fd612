/*
 * Builds a minimal .nupkg in the temp folder that holds only a nuspec entry and no signature, and
 * expects NuGetPkgVerifier.PackageVerifyAsync to return false for it. Dispose deletes the package
 * file.
 */
namespace Zalbera.Tests.App
{
	using System;
	using System.IO;
	using System.IO.Compression;
	using System.Text;
	using System.Threading.Tasks;
	using zalbera.utilities;
	using Xunit;

	public class NuGetPkgVerifierTests : IDisposable
	{
		private readonly string _package = Path.Combine(Path.GetTempPath(), "zalbera-" + Guid.NewGuid().ToString("N") + ".nupkg");

		public void Dispose()
		{
			File.Delete(_package);
		}

		[Fact]
		public async Task AnUnsignedUpdatePackageIsRefused()
		{
			// The using blocks close the writer and the archive before verification reads the
			// file.
			using (var zip = ZipFile.Open(_package, ZipArchiveMode.Create))
			using (var nuspec = new StreamWriter(zip.CreateEntry("zalbera.nuspec").Open(), Encoding.UTF8))
				nuspec.Write("<?xml version=\"1.0\"?><package><metadata><id>zalbera</id><version>9.9.9</version>"
					+ "<authors>a</authors><description>d</description></metadata></package>");

			Assert.False(await NuGetPkgVerifier.PackageVerifyAsync(_package));
		}
	}
}
