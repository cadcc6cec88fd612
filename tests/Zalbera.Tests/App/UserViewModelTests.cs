/*
 * Tests the OK rule of UserViewModel while IoC resolves Settings to one holding the name alice and
 * IEventAggregator to a fresh aggregator; Dispose restores the resolver. Activation loads the
 * saved name. The indexer returns the validation text for UserName when the name is invalid, and
 * null when it is valid.
 */
namespace Zalbera.Tests.App
{
	using System;
	using Caliburn.Micro;
	using zalbera.app.Settings;
	using zalbera.ViewModels;
	using Xunit;

	/// <summary>
	/// The user name screen, shown over the name the settings hold.
	/// </summary>
	[Collection("Settings")]
	public class UserViewModelTests : IDisposable
	{
		private readonly Func<Type, string, object> _getInstance = IoC.GetInstance;

		public UserViewModelTests()
		{
			var settings = new Settings { UserName = "alice" };
			var events = new EventAggregator();
			IoC.GetInstance = (type, key) => type == typeof(Settings) ? settings : type == typeof(IEventAggregator) ? events : _getInstance(type, key);
		}

		public void Dispose()
		{
			IoC.GetInstance = _getInstance;
		}

		[Fact]
		public void OnlyANameOfOneTo25CharactersOtherThanTheSavedOneEnablesOk()
		{
			var user = new UserViewModel();
			((IActivate)user).Activate();
			Assert.Equal("alice", user.UserName);
			// The unchanged saved name leaves OK disabled.
			Assert.False(user.IsOkEnabled);

			// An empty name and a 26-character name both fail; 25 characters is the longest name
			// accepted.
			foreach (var name in new[] { "", new string('b', 26) })
			{
				user.UserName = name;
				Assert.Equal(zalbera.Properties.Resources.UserName_Validation, user["UserName"]);
				Assert.False(user.IsOkEnabled);
			}

			user.UserName = new string('b', 25);
			Assert.Null(user["UserName"]);
			Assert.True(user.IsOkEnabled);
		}
	}
}
