/*
 * Each test wraps a Device in a ReceiverEndpointViewModel. The tests then sort these view models
 * with the comparer from ReceiverEndpointViewModel.Sort, persist them through a ZalbeRaIndex
 * opened twice on the same temp folder, or open .present and .roomlist files through
 * DeviceConfigs. Receiver sets IsFromFile to mark entries that came from a room list. Sorted
 * applies the comparer to a copy, so the input array keeps its order for the next assertion. The
 * folder is unique to each instance and removed in Dispose.
 */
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
	/// The receiver lists of the connect screen: the files they open from, their order and the
	/// favourites kept across a restart.
	/// </summary>
	public class ReceiverListTests : IDisposable
	{
		/// <summary>
		/// A folder for each instance, so saved favourites never leak between tests.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "zalbera-receivers-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(_folder))
				Directory.Delete(_folder, true);
		}

		/// <summary>
		/// Only the name and address are set; fromFile is the flag that the hostname sort puts
		/// first.
		/// </summary>
		private static ReceiverEndpointViewModel Receiver(string name, string address, bool fromFile = false)
		{
			return new ReceiverEndpointViewModel(new Device { Name = name, Address = address }) { IsFromFile = fromFile };
		}

		private static IEnumerable<string> Sorted(IEnumerable<ReceiverEndpointViewModel> receivers, SortOptions options, SortDirection direction, Func<ReceiverEndpointViewModel, string> key)
		{
			var list = receivers.ToList();
			// List.Sort takes a Comparison, so the comparer returned by Sort is adapted through a
			// lambda.
			list.Sort((x, y) => ReceiverEndpointViewModel.Sort(options, direction).Compare(x, y));
			return list.Select(key);
		}

		[Fact]
		public void AddressesSortAsNumbersInEitherDirection()
		{
			var receivers = new[] { Receiver("a", "10.0.0.10"), Receiver("b", "9.1.1.1"), Receiver("c", "10.0.0.9") };

			Assert.Equal(new[] { "9.1.1.1", "10.0.0.9", "10.0.0.10" }, Sorted(receivers, SortOptions.Address, SortDirection.Ascending, x => x.Address));
			Assert.Equal(new[] { "10.0.0.10", "10.0.0.9", "9.1.1.1" }, Sorted(receivers, SortOptions.Address, SortDirection.Descending, x => x.Address));
			// Equal addresses compare as 0 even though the names differ, so the address sort does
			// not fall back to the name.
			Assert.Equal(0, ReceiverEndpointViewModel.Sort(SortOptions.Address, SortDirection.Descending).Compare(receivers[0], Receiver("d", "10.0.0.10")));
		}

		[Fact]
		public void ReceiversFromTheRoomListFileComeFirstByNameInEitherDirection()
		{
			var receivers = new[] { Receiver("lobby", "10.0.0.1"), Receiver("board", "10.0.0.2", true), Receiver("atrium", "10.0.0.3"), Receiver("studio", "10.0.0.4", true) };

			// Ascending, the file entries board and studio lead, followed by the discovered atrium
			// and lobby. Descending reverses the names within each group but still keeps the file
			// entries first.
			Assert.Equal(new[] { "board", "studio", "atrium", "lobby" }, Sorted(receivers, SortOptions.Hostname, SortDirection.Ascending, x => x.Hostname));
			Assert.Equal(new[] { "studio", "board", "lobby", "atrium" }, Sorted(receivers, SortOptions.Hostname, SortDirection.Descending, x => x.Hostname));
		}

		[Fact]
		public void AFavouriteStaysAFavouriteAcrossARestart()
		{
			// The connect screen copies a receiver marked favourite into its favourites list and saves
			// that list's view models to the persisted index; on the next start it wraps what it reads.
			var lastConnected = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Local);
			var discovered = Receiver("board", "10.0.0.2");
			discovered.IsFavorite = true;
			var favourite = new ReceiverEndpointViewModel(discovered) { ListType = ConnectionState.CSRBStates.Favorites, LastConnected = lastConnected };
			// The first index instance saves, and a second instance on the same folder reads the
			// data back, as a restart would.
			OpenIndex().Storage.Save(favourite);

			var restored = new ReceiverEndpointViewModel(OpenIndex().Storage.Endpoints_AM22().Single());

			Assert.True(restored.IsFavorite);
			Assert.Equal(ConnectionState.CSRBStates.Favorites, restored.ListType);
			Assert.Equal("10.0.0.2", restored.Address);
			Assert.Equal(lastConnected, restored.LastConnected);
		}

		[Fact]
		public void AReceiverFileOpensAsItsDeviceOrItsListAndAnotherRootIsRefused()
		{
			// As the shell opens a file argument or a dropped file.
			Directory.CreateDirectory(_folder);
			var present = Path.Combine(_folder, "room-12.present");
			// A .present file holds one device, given as attributes.
			File.WriteAllText(present, "<device name=\"room-12\" address=\"10.0.0.12\" code=\"1234\" />");
			var roomList = Path.Combine(_folder, "rooms.roomlist");
			// The list mixes the attribute form and the child-element form. Both load, and each
			// device's Source is the list's file name.
			File.WriteAllText(roomList, "<devices><device name=\"lobby\" address=\"10.0.1.7\" /><device><name>board</name><address>10.0.0.2</address></device></devices>");
			var other = Path.Combine(_folder, "other.roomlist");
			// A root other than devices is refused as InvalidFile and reported through onFailed.
			File.WriteAllText(other, "<rooms />");
			Device device = null;
			IList<Device> devices = null;
			var failures = new List<string>();
			// Records the failure kind with the file name, so the last assertion can check that
			// exactly one report was made.
			Action<DeviceConfigs.Result, string, string> onFailed = (result, path, message) => failures.Add(result + " " + Path.GetFileName(path));

			// Open calls the single-device callback for a .present file and the list callback for
			// a .roomlist file. All three calls share the same captured variables.
			Assert.Equal(DeviceConfigs.Result.Ok, DeviceConfigs.Open(present, (p, l) => devices = l, (p, d) => device = d, onFailed));
			Assert.Equal(DeviceConfigs.Result.Ok, DeviceConfigs.Open(roomList, (p, l) => devices = l, (p, d) => device = d, onFailed));
			Assert.Equal(DeviceConfigs.Result.InvalidFile, DeviceConfigs.Open(other, (p, l) => devices = l, (p, d) => device = d, onFailed));

			Assert.Equal("room-12 10.0.0.12 1234", string.Join(" ", device.Name, device.Address, device.Code));
			// Device.Open reads the same file directly, without DeviceConfigs.
			Assert.Equal("room-12", Device.Open(present, null, null).Name);
			Assert.Equal(new[] { "lobby 10.0.1.7 rooms.roomlist", "board 10.0.0.2 rooms.roomlist" }, devices.Select(d => string.Join(" ", d.Name, d.Address, d.Source)));
			Assert.Equal(new[] { "InvalidFile other.roomlist" }, failures);
		}

		/// <summary>
		/// Built the same way as in IndexTests: the internal constructor through reflection with
		/// the folder, then Initialize before use.
		/// </summary>
		private ZalbeRaIndex OpenIndex()
		{
			var index = (ZalbeRaIndex)Activator.CreateInstance(typeof(ZalbeRaIndex),
				BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { _folder }, null);
			index.Initialize();
			return index;
		}
	}
}
