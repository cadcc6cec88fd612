namespace Zalbera.Tests.App
{
	using zalbera.Events;
	using Xunit;

	public class CanvasStatusEventTests
	{
		[Fact]
		public void EachValueSetIsFlaggedAndOnlyThose()
		{
			// The shell's Handle(CanvasStatusEvent) acts on each flag it finds with HasFlag.
			var status = new CanvasStatusEvent { SessionUserCount = 3 };
			status.MuteIsSelected = true;

			Assert.True(status.EventType.HasFlag(CanvasStatusEventType.SessionUserCount));
			Assert.True(status.EventType.HasFlag(CanvasStatusEventType.MuteIsSelected));
			Assert.False(status.EventType.HasFlag(CanvasStatusEventType.IsInProgress));
			Assert.False(status.EventType.HasFlag(CanvasStatusEventType.CancelPresentationRequest));
		}
	}
}
