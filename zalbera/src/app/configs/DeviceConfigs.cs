/*
 * Routes dropped or requested device configuration files to the right loader. A drop is first
 * filtered by file extension. Opening then moves to a thread-pool thread, which takes the first
 * accepted file, checks its path, and matches the name returned by the Uri's Root() extension
 * against the "devices" and "device" element names to pick the list loader or the single-device
 * loader. Each failure is logged, returned as a Result code, and passed to onOpenFailed (when one
 * is given) with the path and a user message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using zalbera.Properties;
using Crestron.Zalbera.Common.Impl.Logger;
using CSharp.Toolkit.Extensions;

namespace zalbera.app.configs {
  public class DeviceConfigs {
    public enum Result {
      Ok,
      FailedDeserialization,
      FileDoesNotExist,
      InvalidFile,
      Exception
    }

    private const string Tag = "device";

    public const string Devices = "devices";

    public const string Device = "device";

    public const string Location = "location";

    public const string Name = "name";

    public const string Address = "address";

    public const string Code = "code";

    /// <summary>
    /// Matched against the end of the path, ignoring case, so both "C:\cfg\Room.PRESENT" and
    /// "a.roomlist" pass.
    /// </summary>
    public static readonly IEnumerable<string> Extensions = new[] {".present", ".roomlist"};

    public static bool IsValidExtension(string path)
    {
      return Extensions.Any(x => path.EndsWith(x, StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// Meant for drag-over checks. If no dropped file has an accepted extension, the drop is
    /// refused by setting the effects to None and marking the event handled. If reading the drop
    /// data throws, the exception is logged and false is returned without touching the effects.
    /// </summary>
    public static bool ValidateDraggedFiles(DragEventArgs args)
    {
      var valid = false;
      try
      {
        if (args.Data.GetDataPresent(DataFormats.FileDrop))
          valid = ((string[]) args.Data.GetData(DataFormats.FileDrop)).Where(IsValidExtension).Any();

        if (!valid)
        {
          args.Effects = DragDropEffects.None;
          args.Handled = true;
        }
      }
      catch (Exception ex)
      {
        Log.Error(Tag, "DeviceConfigs.ValidateDraggedFiles, EXCEPTION  {0}", ex);
      }
      return valid;
    }

    /// <summary>
    /// Returns Ok as soon as the work is queued, and also when the drop holds no files. The outcome
    /// of opening arrives later through the callbacks, which run on a thread-pool thread rather
    /// than the caller's thread.
    /// </summary>
    public static Result FileDropped(DragEventArgs args,
      Action<string, IList<Device>> onOpenedDeviceList,
      Action<string, Device> onOpenedDevice,
      Action<Result, string, string> onOpenFailed)
    {
      try
      {
        if (args.Data.GetDataPresent(DataFormats.FileDrop))
        {
          var filenames = (string[]) args.Data.GetData(DataFormats.FileDrop);
          // This array can be empty. Open then receives null from FirstOrDefault and reports
          // FileDoesNotExist with the fixed message.
          var deviceFiles = filenames.Where(IsValidExtension).ToArray();
          ThreadPool.QueueUserWorkItem(x => {
            Open(deviceFiles, onOpenedDeviceList, onOpenedDevice, onOpenFailed);
          });
        }
        return Result.Ok;
      }
      catch (Exception ex)
      {
        Log.Error(Tag, "ZalbeRa.FileDropped, EXCEPTION  {0}", ex);
      }
      onOpenFailed?.Invoke(Result.Exception, string.Empty, "Failed to open file.");
      return Result.Exception;
    }

    public static Result Open(IEnumerable<string> files,
      Action<string, IList<Device>> onOpenedDeviceList,
      Action<string, Device> onOpenedDevice,
      Action<Result, string, string> onOpenFailed)
    {
      // Only the first file is opened; any others are ignored.
      return Open(files.FirstOrDefault(), onOpenedDeviceList, onOpenedDevice, onOpenFailed);
    }

    public static Result Open(string filename,
      Action<string, IList<Device>> onOpenedDeviceList,
      Action<string, Device> onOpenedDevice,
      Action<Result, string, string> onOpenFailed)
    {
      try
      {
        // The type is fully qualified because inside this class the names Devices and Device refer
        // to the string constants.
        if (!zalbera.app.configs.Devices.ValidatePath(filename))
        {
          Log.Error(Tag, $"DeviceConfigs.OpenConfigFile  invalid file  filename= {filename}");
          // A null filename gets the fixed text, since there is no file name to format into the
          // resource message.
          onOpenFailed?.Invoke(Result.FileDoesNotExist, filename,
            filename != null ? string.Format(Resources.file_does_not_exist, Path.GetFileName(filename)) : "File doesn't exist.");
          return Result.FileDoesNotExist;
        }
        var root = new Uri(filename, UriKind.Absolute).Root();
        if (!string.IsNullOrWhiteSpace(root))
        {
          switch (root)
          {
            case Devices:
              // The loader runs synchronously. Its errors reach onOpenFailed as
              // FailedDeserialization through the wrapper, but Ok is returned here either way.
              zalbera.app.configs.Devices.Open(filename, onOpenedDeviceList,
                (p, m) => OnOpenDeviceListFailed(onOpenFailed, p, m));
              return Result.Ok;
            case Device:
              zalbera.app.configs.Device.Open(filename, onOpenedDevice,
                (p, m) => OnOpenDeviceFailed(onOpenFailed, p, m));
              return Result.Ok;
          }
        }
        // Reached when the root is blank or is neither "devices" nor "device".
        Log.Error(Tag, $"DeviceConfigs.OpenConfigFile  invalid file type  filename= {filename}  root= {root}");
        onOpenFailed?.Invoke(Result.InvalidFile, filename,
          string.Format(Resources.failed_to_open, Path.GetFileName(filename)));
        return Result.InvalidFile;
      }
      catch (Exception ex)
      {
        Log.Error(Tag, $"DeviceConfigs.OpenConfigFile  filename= {filename}  EXCEPTION  {ex}");
        onOpenFailed?.Invoke(Result.Exception, filename,
          string.Format(Resources.failed_to_open, Path.GetFileName(filename)));
      }
      return Result.Exception;
    }

    /// <summary>
    /// The loader's own message is only logged; the caller receives the standard failed_to_open
    /// text for the file name.
    /// </summary>
    private static void OnOpenDeviceFailed(Action<Result, string, string> onOpenFailed, string path, string message)
    {
      Log.Error(Tag, $"DeviceConfigs.OnOpenDeviceFailed  filename= {path}  message= {message}");
      onOpenFailed?.Invoke(Result.FailedDeserialization, path,
        string.Format(Resources.failed_to_open, Path.GetFileName(path)));
    }

    private static void OnOpenDeviceListFailed(Action<Result, string, string> onOpenFailed, string path, string message)
    {
      Log.Error(Tag, $"DeviceConfigs.OnOpenDeviceListFailed  filename= {path}  message= {message}");
      onOpenFailed?.Invoke(Result.FailedDeserialization, path,
        string.Format(Resources.failed_to_open, Path.GetFileName(path)));
    }
  }
}
