namespace Crestron.Zalbera.Common.Utilities
{
	using System;
	using System.IO;

	public static class DirectoryHelper
	{
		public static string GetUserSettingsPath()
		{
			var path = DirectoryHelper.GetUserZalbeRaDirectory();
			// Creates the folder on first use so callers can write files into it straight away;
			// when it already exists, nothing happens.
			Directory.CreateDirectory(path);
			return path;
		}

		public static string GetUserZalbeRaDirectory()
		{
			return DirectoryHelper.GetCrestronZalbeRaPath(DirectoryHelper.GetAppDataSpecialPath());
		}

		public static string GetSystemZalbeRaDirectory()
		{
			return DirectoryHelper.GetCrestronZalbeRaPath(DirectoryHelper.GetCommonAppDataSpecialPath());
		}

		private static string GetAppDataSpecialPath()
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
		}

		private static string GetCommonAppDataSpecialPath()
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
		}

		/*
		 * CrestronZalbera Path:
		 *      Modern OS -> C:/Users/[USER]/AppData/Roaming + /Crestron/Zalbera
		 *      Old OS -> C:/Documents and Settings/[USER]/Application Data + /Crestron/ZalbeRa
		 *      Old OS -> C:/Documents and Settings/All Users/Application Data + /Crestron/ZalbeRa
		 */
		private static string GetCrestronZalbeRaPath(string pathUser)
		{
			// Nested Combine keeps the segment order fixed: the special folder, then Crestron,
			// then ZalbeRa.
			return Path.Combine(Path.Combine(pathUser, @"Crestron"), @"ZalbeRa");
		}
	}
}
