namespace Zalbera.Tests.App
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using Crestron.Zalbera.Presentation.Core.Enums;
	using Crestron.Zalbera.Presentation.Core.Interfaces;
	using zalbera.app.configs;
	using zalbera.app.index;
	using zalbera.services.properties;
	using Xunit;
	using SortDirection = zalbera.services.properties.ReceiverEndpointViewModel.SortDirection;
	using SortOptions = zalbera.services.properties.ReceiverEndpointViewModel.SortOptions;

	/// <summary>
	/// The receiver lists of the connect screen: their order and the favourites kept across a restart.
	/// </summary>
	public class ReceiverListTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "zalbera-receivers-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(_folder))
				Directory.Delete(_folder, true);
		}

		private static ReceiverEndpointViewModel Receiver(string name, string address, bool fromFile = false)
		{
			return new ReceiverEndpointViewModel(new Device { Name = name, Address = address }) { IsFromFile = fromFile };
		}

		private static IEnumerable<string> Sorted(IEnumerable<ReceiverEndpointViewModel> receivers, SortOptions options, SortDirection direction, Func<ReceiverEndpointViewModel, string> key)
		{
			var list = receivers.ToList();
			list.Sort((x, y) => ReceiverEndpointViewModel.Sort(options, direction).Compare(x, y));
			return list.Select(key);
		}

		[Fact]
		public void AddressesSortAsNumbersInEitherDirection()
		{
			var receivers = new[] { Receiver("a", "10.0.0.10"), Receiver("b", "9.1.1.1"), Receiver("c", "10.0.0.9") };

			Assert.Equal(new[] { "9.1.1.1", "10.0.0.9", "10.0.0.10" }, Sorted(receivers, SortOptions.Address, SortDirection.Ascending, x => x.Address));
			Assert.Equal(new[] { "10.0.0.10", "10.0.0.9", "9.1.1.1" }, Sorted(receivers, SortOptions.Address, SortDirection.Descending, x => x.Address));
			Assert.Equal(0, ReceiverEndpointViewModel.Sort(SortOptions.Address, SortDirection.Descending).Compare(receivers[0], Receiver("d", "10.0.0.10")));
		}

		[Fact]
		public void ReceiversFromTheRoomListFileComeFirstByNameInEitherDirection()
		{
			var receivers = new[] { Receiver("lobby", "10.0.0.1"), Receiver("board", "10.0.0.2", true), Receiver("atrium", "10.0.0.3"), Receiver("studio", "10.0.0.4", true) };

			Assert.Equal(new[] { "board", "studio", "atrium", "lobby" }, Sorted(receivers, SortOptions.Hostname, SortDirection.Ascending, x => x.Hostname));
			Assert.Equal(new[] { "studio", "board", "lobby", "atrium" }, Sorted(receivers, SortOptions.Hostname, SortDirection.Descending, x => x.Hostname));
		}

		[Fact]
		public void AFavouriteStaysAFavouriteAcrossARestart()
		{
			// The connect screen copies a receiver marked favourite into its favourites list and saves
			// that list's view models to the persisted index; on the next start it wraps what it reads.
			var discovered = Receiver("board", "10.0.0.2");
			discovered.IsFavorite = true;
			var favourite = new ReceiverEndpointViewModel(discovered) { ListType = ConnectionState.CSRBStates.Favorites };
			OpenIndex().Storage.Save(favourite);

			var restored = new ReceiverEndpointViewModel(OpenIndex().Storage.Endpoints_AM22().Single());

			Assert.True(restored.IsFavorite);
			Assert.Equal(ConnectionState.CSRBStates.Favorites, restored.ListType);
			Assert.Equal("10.0.0.2", restored.Address);
		}

		private ZalbeRaIndex OpenIndex()
		{
			var index = (ZalbeRaIndex)Activator.CreateInstance(typeof(ZalbeRaIndex),
				BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { _folder }, null);
			index.Initialize();
			return index;
		}
	}
}
