/*
 * Checks UriHelper.GetUriPathAndCode. It returns true and splits out the scheme, the host and the
 * query values only for an app URI, and it gives no path or code for a plain file path.
 */
namespace Zalbera.Tests.App
{
	using zalbera.utilities;
	using Xunit;

	public class UriHelperTests
	{
		[Fact]
		public void InputThatIsNoAppUriGivesNoPath()
		{
			// A file path then opens as a file.
			Assert.False(UriHelper.GetUriPathAndCode("/tmp/rooms.xml",
				out var scheme, out var path, out var code, out var show, out var close));

			Assert.True(string.IsNullOrEmpty(path));
			Assert.Null(code);
		}

		[Fact]
		public void QueryKeysMatchWhateverTheirCaseAndAnEmptyCloseStillCloses()
		{
			// The launch argument as the shell's RunStartupOptions reads it.
			Assert.True(UriHelper.GetUriPathAndCode("crestron-zalbera://10.0.0.5?Code=77&show=1&close=",
				out var scheme, out var path, out var code, out var show, out var close));

			Assert.Equal("crestron-zalbera", scheme);
			Assert.Equal("10.0.0.5", path);
			Assert.Equal("77", code);
			Assert.Equal("1", show);
			// The close key has an empty value yet comes back non-blank, so a bare "close=" still
			// counts as a request to close.
			Assert.False(string.IsNullOrWhiteSpace(close));
		}
	}
}
