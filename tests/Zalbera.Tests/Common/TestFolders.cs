namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Lets the compiler emit a module initializer on net48 (the type is not in that framework).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	internal sealed class ModuleInitializerAttribute : Attribute
	{
	}
}

namespace Zalbera.Tests.Common
{
	using System;
	using System.IO;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Before any test runs, points the user's application-data folder (where the loggers and
	/// settings write, under Crestron/ZalbeRa) at a temp folder of this test run. Mono reads it
	/// from XDG_CONFIG_HOME.
	/// </summary>
	internal static class TestFolders
	{
		internal static readonly string UserData = Path.Combine(Path.GetTempPath(), "zalbera-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);

		[ModuleInitializer]
		internal static void RedirectUserData()
		{
			Directory.CreateDirectory(UserData);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", UserData);
		}

		/// <summary>
		/// Many tests block thread-pool threads while they wait for a receiver, and Mono adds
		/// threads slowly: callbacks run with Task.Run (transaction timeouts) and NLog's flush,
		/// which the app logger's start-up waits on, would queue for seconds behind them.
		/// </summary>
		[ModuleInitializer]
		internal static void WidenThreadPool()
		{
			System.Threading.ThreadPool.SetMinThreads(64, 64);
		}
	}
}
