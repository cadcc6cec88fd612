namespace Zalbera.Tests.App
{
	using Crestron.Zalbera.Common.Impl.Canvas;
	using Crestron.Zalbera.Common.Interfaces.Canvas;
	using zalbera.app;
	using Xunit;

	public class ZalbeRaStatusTests
	{
		[Fact]
		public void AStatusGivesItsUserMessageFromTheAppResources()
		{
			// The messages the screens show for a canvas result (Properties/Resources.resx).
			var result = new TaskResult { StatusCode = ZalbeRaStatusCode.OperationComplete };

			Assert.Equal("AM22_Ok", result.UserMessage());
		}
	}
}
