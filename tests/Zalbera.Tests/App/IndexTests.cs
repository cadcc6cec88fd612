/*
 * Tests the receiver search index. An index is opened in a temp folder unique to each test
 * instance, filled with two endpoints, searched by fragments of name and address, and then one
 * endpoint is deleted. OpenIndex builds ZalbeRaIndex through its non-public constructor with the
 * folder and calls Initialize before any use, and Dispose removes the folder afterwards. Endpoint
 * is a plain property bag that implements the receiver endpoint interface, so the index can be
 * filled without a real receiver.
 */
namespace Zalbera.Tests.App
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using Crestron.Zalbera.Presentation.Core.Enums;
	using Crestron.Zalbera.Presentation.Core.Interfaces;
	using zalbera.app.index;
	using zalbera.services.properties;
	using Xunit;

	public class IndexTests : IDisposable
	{
		/// <summary>
		/// A new GUID for each test class instance keeps repeated or parallel runs from sharing an
		/// index folder.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "zalbera-index-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			// The check is needed because the folder may not exist when Dispose runs, and
			// Directory.Delete throws on a missing folder.
			if (Directory.Exists(_folder))
				Directory.Delete(_folder, true);
		}

		// The app's bootstrapper creates the index the same way: internal constructor, then Initialize.
		private ZalbeRaIndex OpenIndex()
		{
			// Reflection with NonPublic binding reaches the internal constructor, and the single
			// argument is the folder path.
			var index = (ZalbeRaIndex)Activator.CreateInstance(typeof(ZalbeRaIndex),
				BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { _folder }, null);
			index.Initialize();
			return index;
		}

		[Fact]
		public void FindsAReceiverByPartOfItsNameAndForgetsItAfterDelete()
		{
			var index = OpenIndex();
			var boardRoom = new Endpoint { Hostname = "Board-Room", Address = "10.0.0.5", IsCanvasSupported = true, IsAutoPresentDisabled = true };
			index.InMemory.Save(new IZalbeRaReceiverEndpoint_AM22[] { boardRoom, new Endpoint { Hostname = "lobby", Address = "10.0.1.7" } });

			// "room" matches inside "Board-Room" even though the case differs, so only that
			// endpoint comes back; "lobby" has no such part.
			var found = index.InMemory.Endpoints("room").ToList();

			Assert.Equal(new[] { "Board-Room" }, found.Select(e => e.Hostname));
			Assert.True(found[0].IsCanvasSupported && found[0].IsAutoPresentDisabled);
			// The connect screen lists it so; a canvas receiver need not offer conferencing.
			Assert.False(new ReceiverEndpointViewModel(found[0]).IsWirelessConferencingSupported);
			// A search of punctuation alone leaves no term to look for.
			Assert.Empty(index.InMemory.Endpoints("-"));
			// Terms are ORed, and a term matches inside an address too.
			Assert.Equal(2, index.InMemory.Endpoints("room 10.0.1").Count());

			// Deletion goes through the writer that Update passes to its callback. The later Count
			// of 1 shows that only the lobby endpoint is left.
			index.InMemory.Update(writer => writer.Delete(boardRoom));

			Assert.Empty(index.InMemory.Endpoints("room"));
			Assert.Equal(1, index.InMemory.Count);
		}

		/// <summary>
		/// Its settable properties let each test build an endpoint inline. Service is null because
		/// these endpoints are never connected here.
		/// </summary>
		private class Endpoint : IZalbeRaReceiverEndpoint_AM22
		{
			public IZalbeRaSender Service => null;
			public string Vendor { get; set; }
			public string Product { get; set; }
			public string Version { get; set; }
			public string Hostname { get; set; }
			public string Address { get; set; }
			public string Code { get; set; }
			public bool IsLoginRequired { get; set; }
			public bool IsDiscovered { get; set; }
			public bool IsAudioVolumeSupported { get; set; }
			public bool IsRemoteAudioMuteSupported { get; set; }
			public bool IsQuadLayoutSupported { get; set; }
			public bool IsRemoteViewSupported { get; set; }
			public bool IsProjectionLocked { get; set; }
			public bool IsCanvasSupported { get; set; }
			public bool IsWirelessConferencingSupported { get; set; }
			public bool IsAutoPresentDisabled { get; set; }
			public bool IsPersisted { get; set; }
			public DateTime LastConnected { get; set; }
			public ConnectionState.CSRBStates ListType { get; set; }
			public bool IsRecent { get; set; }
			public bool IsFavorite { get; set; }
		}
	}
}
