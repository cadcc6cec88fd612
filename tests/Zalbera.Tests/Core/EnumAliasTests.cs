namespace Zalbera.Tests.Core
{
	using System;
	using System.Linq;
	using System.Reflection;
	using Crestron.Zalbera.Common.Interfaces.Canvas;
	using Crestron.Zalbera.Presentation.Core.Enums;
	using Xunit;

	public class EnumAliasTests
	{
		[Fact]
		public void AliasesKeepTheValuesTheirCallersCompareWith()
		{
			// The Shell's position menu: six distinct entries, the arrows on the sender's quadrant bits.
			var menu = new[] { ScreenPosition.AutoSwitch, ScreenPosition.Single, ScreenPosition.ArrowUpperLeft,
				ScreenPosition.ArrowUpperRight, ScreenPosition.ArrowBottomLeft, ScreenPosition.ArrowBottomRight };
			Assert.Equal(6, menu.Distinct().Count());
			Assert.Equal(ScreenPosition.UpperLeft | ScreenPosition.UpperRight | ScreenPosition.LowerLeft | ScreenPosition.LowerRight,
				ScreenPosition.ArrowUpperLeft | ScreenPosition.ArrowUpperRight | ScreenPosition.ArrowBottomLeft | ScreenPosition.ArrowBottomRight);
			Assert.Equal(ScreenLayout.Quad, ScreenLayout.Multiple);
			// The Shell's extended source is the one after Last.
			Assert.Equal(VideoSource.DisplaySecondary, (VideoSource)((int)VideoSource.Last + 1));

			// Every receiver status name the Shell's message table keys on is a value of its own.
			var shellNames = typeof(ZalbeRaStatusCode).GetFields(BindingFlags.Public | BindingFlags.Static)
				.Select(f => f.Name).SkipWhile(n => n != "OperationComplete").ToList();
			Assert.Equal(38, shellNames.Count);
			Assert.Equal(38, shellNames.Select(n => Enum.Parse(typeof(ZalbeRaStatusCode), n)).Distinct().Count());

			// The canvas service maps only codes from 0x0 to 0x22000; senders' login codes reach the Shell unchanged.
			Assert.All(Enum.GetValues(typeof(ErrorCode)).Cast<ErrorCode>().Where(c => c > ErrorCode.None), c => Assert.InRange((int)c, 0x1, 0x22000));
			Assert.Equal(ErrorCode.InvalidSecurityCode, ErrorCode.ZalbeRaSender_LoginFailure);
			Assert.Equal(ErrorCode.InvalidSecurityCode, ErrorCode.AuthorizationFailed);
			Assert.Equal(ErrorCode.SecurityCodeRequired, ErrorCode.PasscodeRequired);
		}
	}
}
