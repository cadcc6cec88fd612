/*
 * Checks that a message sent with InterProcessMessaging.Send under an instance name reaches, as a
 * type and a text, the MessageReceived handler of the instance that called Initialize with that
 * name. A BlockingCollection hands each message from the receiving thread to the test. Close runs
 * in finally, so the name is released even when an assertion fails.
 */
namespace Zalbera.Tests.App
{
	using System;
	using System.Collections.Concurrent;
	using zalbera.utilities;
	using Xunit;

	public class InterProcessMessagingTests
	{
		[Fact]
		public void ASecondInstanceHandsItsInputsToTheFirst()
		{
			// A unique name for each run keeps this channel from meeting a running app or another
			// test.
			var instance = "zalbera.tests." + Guid.NewGuid().ToString("N");
			var received = new BlockingCollection<Tuple<int, string>>();
			var first = new InterProcessMessaging(instance);
			first.MessageReceived += (ipc, type, message) => received.Add(Tuple.Create(type, message));
			first.Initialize();
			try
			{
				InterProcessMessaging.Send(instance, InterProcessMessaging.Types.InputFile, @"C:\rooms\board.present", null);
				Assert.True(received.TryTake(out var input, TimeSpan.FromSeconds(10)));
				Assert.Equal(Tuple.Create(InterProcessMessaging.Types.InputFile, @"C:\rooms\board.present"), input);

				// The server waits for the next client after each message.
				InterProcessMessaging.Send(instance, InterProcessMessaging.Types.SetForeground, "", null);
				Assert.True(received.TryTake(out var foreground, TimeSpan.FromSeconds(10)));
				Assert.Equal(Tuple.Create(InterProcessMessaging.Types.SetForeground, ""), foreground);
			}
			finally
			{
				first.Close();
			}
		}
	}
}
