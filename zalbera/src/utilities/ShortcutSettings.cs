/*
 * Creates and removes .lnk shortcuts for the application executable of a Squirrel install.
 * CreateShortcut and RemoveShortcut copy the root directory, installed version and location flags
 * from the UpdateManager into static properties, then run an instance method that reads them. For
 * each selected location, the link path comes from the executable's file version info and from the
 * NuGet package of the newest full release listed in the local RELEASES file. After shortcuts are
 * created or removed, taskbar pins whose target lies under the root directory are deleted. The
 * static properties must be set before the instance methods run.
 */
using zalbera.app;
using Crestron.Zalbera.Presentation.Core.Utilities;
using NuGet;
using Squirrel;
using Squirrel.Shell;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace zalbera.utilities {
  public class ShortcutSettings {
    private const string Tag = "ShortcutSettings";

    /// <summary>
    /// This and the next two properties are static state shared between the entry points and the
    /// instance methods. They are overwritten on every CreateShortcut or RemoveShortcut call.
    /// </summary>
    private static string RootDirectory { get; set; }

    private static SemanticVersion AppVersion { get; set; }

    private static ShortcutLocation ShortcutLocations { get; set; }

    public static void CreateShortcut(UpdateManager mgr, bool updateOnly) {
      ShortcutSettings.RootDirectory = mgr.RootAppDirectory;
      ShortcutSettings.ShortcutLocations = ShortcutSettings.GetShortcutLocations(mgr);
      ShortcutSettings.AppVersion = mgr.CurrentlyInstalledVersion(null);
      Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("CreateShortcut, rootDirectory: {0}, appversion: {1}, shortcutlocations = {2}", ShortcutSettings.RootDirectory, ShortcutSettings.AppVersion, ShortcutSettings.ShortcutLocations));
      // With no locations selected, nothing is written and the taskbar pin cleanup is skipped as
      // well.
      if (ShortcutSettings.ShortcutLocations == ShortcutLocation.None)
        return;
      new ShortcutSettings().CreateShortcutForZalbeRaExecutable(updateOnly);
    }

    public static void RemoveShortcut(UpdateManager mgr) {
      // Removal ignores the machine-wide shortcut option and targets both the desktop and the
      // start menu for the install type. Shortcuts made under any option are therefore covered,
      // including a per-user Desktop link that CreateShortcut itself never makes.
      ShortcutSettings.ShortcutLocations = mgr.IsMachineWideInstall ? ShortcutLocation.CommonDesktop | ShortcutLocation.CommonStartMenu : ShortcutLocation.StartMenu | ShortcutLocation.Desktop;
      ShortcutSettings.RootDirectory = mgr.RootAppDirectory;
      ShortcutSettings.AppVersion = mgr.CurrentlyInstalledVersion(null);
      Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("RemoveShortcut, rootDirectory: {0}, appversion: {1}, shortcutlocations = {2}", ShortcutSettings.RootDirectory, ShortcutSettings.AppVersion, ShortcutSettings.ShortcutLocations));
      new ShortcutSettings().RemoveShortcutsForExecutable();
    }

    /// <summary>
    /// Maps the installer's machine-wide option to location flags. ShortcutOption.None gives no
    /// locations, and any value not listed gives both the common desktop and the common start menu.
    /// </summary>
    private static ShortcutLocation GetShortcutLocations(UpdateManager mgr) {
      ShortcutLocation shortcutLocation = ShortcutLocation.None;
      if (mgr.IsMachineWideInstall) {
        ShortcutOption machineWideShortCutOption = mgr.MachineWideShortCutOption;
        Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("GetShortcutLocations  option= {0}", machineWideShortCutOption));
        switch (machineWideShortCutOption) {
          case ShortcutOption.None:
            break;
          case ShortcutOption.CommonDesktopShortcut:
            shortcutLocation = ShortcutLocation.CommonDesktop;
            break;
          case ShortcutOption.CommonStartMenuShortcut:
            shortcutLocation = ShortcutLocation.CommonStartMenu;
            break;
          default:
            shortcutLocation = ShortcutLocation.CommonDesktop | ShortcutLocation.CommonStartMenu;
            break;
        }
      } else
        shortcutLocation = ShortcutLocation.StartMenu;
      // A per-user install ends up here with StartMenu only, whatever the option is.
      return shortcutLocation;
    }

    /// <summary>
    /// For example, root "C:\Root" and version 1.2.3 give "C:\Root\app-1.2.3".
    /// </summary>
    private string AppDirForVersion(string rootAppDirectory, SemanticVersion version) {
      return Path.Combine(rootAppDirectory, "app-" + version);
    }

    private string PackageDirectoryForAppDir(string rootAppDirectory) {
      return Path.Combine(rootAppDirectory, "packages");
    }

    /// <summary>
    /// For example, root "C:\Root" gives "C:\Root\packages\RELEASES".
    /// </summary>
    private string LocalReleaseFileForAppDir(string rootAppDirectory) {
      return Path.Combine(this.PackageDirectoryForAppDir(rootAppDirectory), "RELEASES");
    }

    private string AppDirForRelease(string rootAppDirectory, ReleaseEntry entry) {
      return Path.Combine(rootAppDirectory, entry.Version.ToString());
    }

    /// <summary>
    /// Reads the whole RELEASES file as text and lets Squirrel parse it into entries. A missing
    /// file throws from File.OpenRead.
    /// </summary>
    private IEnumerable<ReleaseEntry> LoadLocalReleases(string localReleaseFile) {
      using (StreamReader streamReader = new StreamReader(File.OpenRead(localReleaseFile))) {
        return ReleaseEntry.ParseReleaseFile(streamReader.ReadToEnd());
      }
    }

    /// <summary>
    /// Sorts by version, newest first, and takes the first entry that is not a delta. For example,
    /// releases 1.2.0 (full), 1.3.0 (delta) and 1.3.0 (full) yield 1.3.0 full. Returns null when
    /// the list is empty or every entry is a delta.
    /// </summary>
    private ReleaseEntry FindCurrentVersion(IEnumerable<ReleaseEntry> localReleases) {
      if (!localReleases.Any<ReleaseEntry>())
        return null;
      return localReleases.OrderByDescending<ReleaseEntry, SemanticVersion>(x => x.Version).FirstOrDefault<ReleaseEntry>(x => !x.IsDelta);
    }

    private void CreateShortcutForZalbeRaExecutable(bool updateOnly) {
      ShortcutLocation shortcutLocations = ShortcutSettings.ShortcutLocations;
      string appNameWithExtension = zalbera.app.UpdaterViewModel.AppNameWithExtension;
      Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("CreateShortcutForZalbeRaExecutable: zalberaExe name = {0}", appNameWithExtension));
      // The executable path uses the installed version reported by the UpdateManager. The package
      // below comes from RELEASES instead.
      string exePath = Path.Combine(this.AppDirForVersion(ShortcutSettings.RootDirectory, ShortcutSettings.AppVersion), appNameWithExtension);
      Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("CreateShortcutForZalbeRaExecutable: zalberaExe path = {0}", exePath));
      // GetVersionInfo throws if the executable does not exist, which aborts the whole method
      // before any link is touched.
      FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(exePath);
      Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("CreateShortcutForZalbeRaExecutable: zalbera exe file version = {0}", versionInfo.FileVersion));
      string appIconPath = zalbera.app.UpdaterViewModel.AppIconPath;
      Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("ShortcutSettings: icon path = {0}", appIconPath));
      string directoryName = Path.GetDirectoryName(exePath);
      Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("CreateShortcutForZalbeRaExecutable: working directory = {0}", directoryName));
      IEnumerable<ReleaseEntry> localReleases = this.LoadLocalReleases(this.LocalReleaseFileForAppDir(ShortcutSettings.RootDirectory));
      ReleaseEntry releaseEntry = this.FindCurrentVersion(localReleases);
      // If no full release was found, releaseEntry is null, this line throws, and no shortcuts are
      // written.
      ZipPackage zipPackage = new ZipPackage(Path.Combine(this.PackageDirectoryForAppDir(ShortcutSettings.RootDirectory), releaseEntry.Filename));
      string description = zipPackage.Description;
      Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("CreateShortcutForZalbeRaExecutable: package description = {0}", description));
      // Walks every ShortcutLocation value and keeps those set in the flags. None is excluded
      // explicitly because HasFlag(None) is always true.
      foreach (ShortcutLocation shortcutLocation in (ShortcutLocation[]) Enum.GetValues(typeof (ShortcutLocation))) {
        if (shortcutLocation != ShortcutLocation.None && shortcutLocations.HasFlag(shortcutLocation)) {
          // Besides building the path, this call also creates the target folder if needed.
          string linkPath = this.LinkTargetForVersionInfo(shortcutLocation, zipPackage, versionInfo);
          bool linkExists = File.Exists(linkPath);
          Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("CreateShortcutForZalbeRaExecutable link file {0} => {1}", linkPath, linkExists));
          // In update-only mode, a location that has no existing link is skipped. Only links that
          // are already present get rewritten.
          if (!linkExists & updateOnly)
            Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, "CreateShortcutsForExecutable: link file exists and update only");
          else {
            Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("CreateShortcutsForExecutable, creating shortcut for {0} => {1}", appNameWithExtension, linkPath));
            // File.Delete does not throw for a missing file. Because this call sits outside the
            // try, any other failure here ends the whole method.
            File.Delete(linkPath);
            try {
              ShellLink shellLink = new ShellLink() {
                Target = exePath,
                IconPath = appIconPath ?? exePath,
                IconIndex = 0,
                WorkingDirectory = directoryName,
                Description = description
              };
              // For example, package Id "Pkg" and executable "App.exe" give
              // "com.squirrel.Pkg.App". Windows uses this ID to group taskbar windows with the
              // shortcut.
              shellLink.SetAppUserModelId(string.Format("com.squirrel.{0}.{1}", zipPackage.Id, appNameWithExtension.Replace(".exe", "")));
              Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("About to save shortcut: {0} (target {1}, workingDir {2})", linkPath, shellLink.Target, shellLink.WorkingDirectory));
              shellLink.Save(linkPath);
            } catch (Exception ex) {
              Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("CreateShortcutsForExecutable, exception: = {0}, stack {1}", ex.Message, ex.StackTrace));
            }
          }
        }
      }
      // Pin cleanup receives the version of the package from RELEASES, not AppVersion.
      this.FixPinnedExecutables(zipPackage.Version);
    }

    /// <summary>
    /// Rebuilds exactly the link paths that creation would use, so the executable and the package
    /// must still be on disk for removal to work.
    /// </summary>
    private void RemoveShortcutsForExecutable() {
      ShortcutLocation shortcutLocations = ShortcutSettings.ShortcutLocations;
      string appNameWithExtension = zalbera.app.UpdaterViewModel.AppNameWithExtension;
      Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("RemoveShortcutsForExecutable: zalberaExe name = {0}", appNameWithExtension));
      string exePath = Path.Combine(this.AppDirForVersion(ShortcutSettings.RootDirectory, ShortcutSettings.AppVersion), appNameWithExtension);
      Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("RemoveShortcutsForExecutable: zalberaExe path = {0}", exePath));
      IEnumerable<ReleaseEntry> localReleases = this.LoadLocalReleases(this.LocalReleaseFileForAppDir(ShortcutSettings.RootDirectory));
      ReleaseEntry releaseEntry = this.FindCurrentVersion(localReleases);
      ZipPackage zipPackage = new ZipPackage(Path.Combine(this.PackageDirectoryForAppDir(ShortcutSettings.RootDirectory), releaseEntry.Filename));
      FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(exePath);
      Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("RemoveShortcutsForExecutable: zalbera exe file version = {0}", versionInfo.FileVersion));
      foreach (ShortcutLocation shortcutLocation in (ShortcutLocation[]) Enum.GetValues(typeof (ShortcutLocation))) {
        if (shortcutLocation != ShortcutLocation.None && shortcutLocations.HasFlag(shortcutLocation)) {
          string linkPath = this.LinkTargetForVersionInfo(shortcutLocation, zipPackage, versionInfo);
          Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("Removing shortcut for {0} => {1}", appNameWithExtension, linkPath));
          // Each deletion has its own try, so one locked file does not stop the others from being
          // removed.
          try {
            if (File.Exists(linkPath))
              File.Delete(linkPath);
          } catch (Exception ex) {
            Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("RemoveShortcutsForExecutable, file = {0}, exception: = {1}, stack {2}", linkPath, ex.Message, ex.StackTrace));
          }
        }
      }
      this.FixPinnedExecutables(zipPackage.Version);
    }

    /// <summary>
    /// The title is the first non-blank value of product name, package title, file description and
    /// executable file name. The folder name is the company name, or failing that the first author,
    /// or the package Id. For example, an empty ProductName with package Title "Demo" gives
    /// "Demo.lnk". First throws InvalidOperationException if every candidate is blank.
    /// </summary>
    private string LinkTargetForVersionInfo(ShortcutLocation location, IPackage package, FileVersionInfo versionInfo) {
      string[] titleCandidates = new string[4] {
        versionInfo.ProductName,
        package.Title,
        versionInfo.FileDescription,
        Path.GetFileNameWithoutExtension(versionInfo.FileName)
      };
      string applicationName = new string[2] {
        versionInfo.CompanyName,
        package.Authors.FirstOrDefault<string>() ?? package.Id
      }.First<string>(x => !string.IsNullOrWhiteSpace(x));
      string title = titleCandidates.First<string>(x => !string.IsNullOrWhiteSpace(x));
      return this.GettLinkTarget(location, title, applicationName, true);
    }

    /// <summary>
    /// Only StartMenu and CommonStartMenu links go into a Programs subfolder named after
    /// applicationName. A location outside the switch leaves directory null, and the existence
    /// check then leads to CreateDirectory throwing ArgumentNullException.
    /// </summary>
    private string GettLinkTarget(ShortcutLocation location, string title, string applicationName, bool createDirectoryIfNecessary = true) {
      string directory = null;
      Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("GetLinkTarget:ShortcutLocation: {0}", location.ToString()));
      switch (location) {
        case ShortcutLocation.StartMenu:
          directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs", applicationName);
          break;
        case ShortcutLocation.Desktop:
          directory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
          break;
        case ShortcutLocation.Startup:
          directory = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
          break;
        case ShortcutLocation.CommonDesktop:
          directory = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
          break;
        case ShortcutLocation.CommonStartMenu:
          directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs", applicationName);
          break;
      }
      // Creates the per-application Programs folder, or any other missing target folder, before
      // the link path is returned.
      if (createDirectoryIfNecessary && !Directory.Exists(directory))
        Directory.CreateDirectory(directory);
      return Path.Combine(directory, title + ".lnk");
    }

    /// <summary>
    /// Runs only on Windows 6.1 (Windows 7) or later. It scans the user's taskbar pin folder and
    /// deletes each pinned .lnk whose target starts with the root directory, compared without
    /// regard to case. For example, a pin to "C:\Root\app-1.0.0\App.exe" is removed when the root
    /// is "C:\Root". The version argument is only logged.
    /// </summary>
    private void FixPinnedExecutables(SemanticVersion newCurrentVersion) {
      Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("FixPinnedExecutables, version ={0}", newCurrentVersion));
      if (Environment.OSVersion.Version < new Version(6, 1)) {
        Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("FixPinnedExecutables: Found OS Version '{0}', exiting...", Environment.OSVersion.VersionString));
      } else {
        string appDirName = "app-" + newCurrentVersion;
        Path.Combine(ShortcutSettings.RootDirectory, appDirName);
        string pinnedPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft\\Internet Explorer\\Quick Launch\\User Pinned\\TaskBar");
        if (!Directory.Exists(pinnedPath)) {
          Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, "FixPinnedExecutables: PinnedExecutables directory doesn't exitsts, skiping...");
        } else {
          // Links that cannot be read become null instead of throwing, so one damaged file does
          // not stop the scan.
          Func<FileInfo, ShellLink> selector = file => {
            try {
              Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, "Examining Pin: " + file);
              return new ShellLink(file.FullName);
            } catch (Exception ex) {
              string message = string.Format("File '{0}' could not be converted into a valid ShellLink", file.FullName);
              Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("Error, exception: = {0}, Message: = {1}", ex, message));
              return null;
            }
          };
          // ToArray reads every link before any file is deleted.
          foreach (ShellLink shellLink in new DirectoryInfo(pinnedPath).GetFiles("*.lnk").Select<FileInfo, ShellLink>(selector).ToArray<ShellLink>()) {
            try {
              if (shellLink != null && !string.IsNullOrWhiteSpace(shellLink.Target) && shellLink.Target.StartsWith(ShortcutSettings.RootDirectory, StringComparison.OrdinalIgnoreCase))
                File.Delete(shellLink.ShortCutFile);
            } catch (Exception ex) {
              // The failure is logged and the remaining pins are still processed.
              string message = string.Format("FixPinnedExecutables: shortcut failed: {0}", shellLink.Target);
              Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.Info, DateTime.Now, ShortcutSettings.Tag, string.Format("Error, exception: = {0}, Message: = {1}", ex, message));
            }
          }
        }
      }
    }
  }
}
