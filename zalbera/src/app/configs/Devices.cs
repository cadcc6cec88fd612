/*
 * XML data model and loaders for device configuration files. Devices is the root of a list file
 * and holds locations and devices. Location nests further locations and devices to any depth.
 * Device is one entry whose name, address and code can be written either as child elements or as
 * attributes. Each type registers an XmlSerializer for itself in its static constructor through
 * the toolkit's Register extension. ValidatePath is shared with DeviceConfigs and Device.Open, and
 * must accept a path before any read is tried.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using zalbera.Properties;
using Crestron.Zalbera.Common.Impl.Logger;
using CSharp.Toolkit.Extensions;

namespace zalbera.app.configs {

  #region Main

  [Serializable, XmlRoot(DeviceConfigs.Devices)]
  public class Devices
  {

    private const string Tag = "device";

    /// <summary>
    /// Runs once before the type is first used, and lists Device as an extra type for the
    /// serializer.
    /// </summary>
    static Devices()
    {
      var type = typeof(Devices);
      type.Register(new XmlSerializer(type, new[] {typeof(Device)}));
    }

    [XmlElement(DeviceConfigs.Location, typeof(Location))]
    public List<Location> Locations { get; set; }

    [XmlElement(DeviceConfigs.Device, typeof(Device))]
    public List<Device> DevicesList { get; set; }

    /// <summary>
    /// Always returns a list, which is empty when loading fails. On success, onSuccess receives the
    /// same list instance that is returned. A path that fails validation is turned into an
    /// exception, so it ends up in onError.
    /// </summary>
    public static List<Device> Open(string path, Action<string, IList<Device>> onSuccess, Action<string, string> onError)
    {
      var list = new List<Device>();
      try
      {
        if (!ValidatePath(path)) throw new ArgumentException("invalid device path", nameof(path));
        // SingleOrDefault yields null when the read yields nothing, and throws (caught below) if
        // it yields more than one root.
        var xml = new Uri(path, UriKind.Absolute).Deserialize<Devices>(DeviceConfigs.Devices).SingleOrDefault();
        if (xml != null)
        {
          // A document with no device elements can leave the list null, so an empty list is used
          // in that case.
          list = xml.DevicesList ?? new List<Device>();
          // Only the file name is kept; for example, "C:\cfg\a.roomlist" gives "a.roomlist". Only
          // devices directly under the root are tagged, not those nested inside locations.
          var name = Path.GetFileName(path);
          foreach (var device in list)
            device.Source = name;
        }
        onSuccess?.Invoke(path, list);
      }
      catch (Exception ex)
      {
        Log.Error(Tag, "Devices.Open  path= {0}  EXCEPTION  {1}", path, ex);
        onError?.Invoke(path, string.Format(Resources.failed_to_open, Path.GetFileName(path)));
      }
      return list;
    }

    /// <summary>
    /// Accepts existing local or UNC files, and any http, https or ftp URI without checking whether
    /// the remote file exists. Anything else is logged and returns false.
    /// </summary>
    public static bool ValidatePath(string path)
    {
      try
      {
        if (string.IsNullOrWhiteSpace(path))
        {
          Log.Debug(Tag, "path validation  FAILED  PATH is EMPTY");
          return false;
        }
        // An absolute URI is required. A relative path such as "cfg\a.present" throws
        // UriFormatException here, which is caught below and turned into false.
        var uri = new Uri(path, UriKind.Absolute);
        if (string.IsNullOrWhiteSpace(uri.Scheme))
        {
          Log.Error(Tag, "path validation  FAILED  NO DEFINED SCHEME  path= {0}", path);
          return false;
        }
        if (uri.IsFile || uri.IsUnc)
        {
          var file = uri.IsFile ? File.Exists(uri.LocalPath) : new FileInfo(uri.LocalPath).Exists;
          if (file) Log.Info(Tag, "path validation  SUCCESS  scheme= {0}  path= {1}", uri.Scheme, path);
          else Log.Error(Tag, "path validation  FAILED  FILE DOESN'T EXIST  scheme= {0}  path= {1}", uri.Scheme, path);
          return file;
        }
        if (uri.Scheme.Equals(Uri.UriSchemeHttp, StringComparison.InvariantCultureIgnoreCase)
            || uri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.InvariantCultureIgnoreCase)
            || uri.Scheme.Equals(Uri.UriSchemeFtp, StringComparison.InvariantCultureIgnoreCase))
        {
          Log.Info(Tag, "path validation  SUCCESS  scheme= {0}  path= {1}", uri.Scheme, path);
          return true;
        }
        Log.Error(Tag, "path validation  FAILED  UNSUPPORTED SCHEME  scheme= {0}  path= {1}", uri.Scheme, path);
      }
      catch (Exception)
      {
        Log.Error(Tag, "Invalid device  path= {0}", path);
      }
      return false;
    }

    /// <summary>
    /// The path must be absolute; a relative one throws from the Uri constructor and is not caught
    /// here.
    /// </summary>
    public void Save(string path)
    {
      var uri = new Uri(path, UriKind.Absolute);
      this.Serialize(uri);
    }

    public override string ToString()
    {
      return $"{DeviceConfigs.Devices}  LOCATION= {Locations?.Count ?? 0}  DEVICES= {DevicesList?.Count ?? 0}";
    }
  }

  #endregion

  #region Device

  /// <summary>
  /// Single device entry. The public properties are marked XmlIgnore, so the serializer sees only
  /// the Private* pairs below, which map each value as both an element and an attribute.
  /// </summary>
  [Serializable, XmlRoot(DeviceConfigs.Device)]
  public class Device
  {

    private string _address;

    private string _name;

    static Device()
    {
      var type = typeof(Device);
      type.Register(new XmlSerializer(type));
    }

    [XmlIgnore]
    public string Source { get; set; }

    [XmlIgnore]
    public string Name
    {
      get => string.IsNullOrWhiteSpace(_name) ? Address : _name;
      set => _name = value;
    }

    [XmlIgnore]
    public string Address
    {
      get => _address;
      set => _address = value;
    }

    [XmlIgnore]
    public string Code { get; set; }

    /// <summary>
    /// Validation failure and read errors are both caught and reported through onError. onSuccess
    /// may receive null if the file yields no device.
    /// </summary>
    public static Device Open(string path, Action<string, Device> onSuccess, Action<string, string> onError)
    {
      Device device = null;
      try
      {
        if (!Devices.ValidatePath(path)) throw new ArgumentException("invalid path", nameof(path));
        device = new Uri(path, UriKind.Absolute).Deserialize<Device>(DeviceConfigs.Device).SingleOrDefault();
        if (device != null) device.Source = Path.GetFileName(path);
        onSuccess?.Invoke(path, device);
      }
      catch (Exception ex)
      {
        Log.Error(DeviceConfigs.Device, "Device.Open  path= {0}  EXCEPTION  {1}", path, ex);
        onError?.Invoke(path, string.Format(Resources.failed_to_open, Path.GetFileName(path)));
      }
      // The loaded device is also given to onSuccess; a file that fails to open returns null.
      return device;
    }

    #region XML de/serialization

    /// <summary>
    /// Both the element and the attribute forms write through the same property, so a file can use
    /// either form for reading. On writing, each non-null value is emitted in both forms.
    /// </summary>
    [XmlElement(DeviceConfigs.Name)]
    public string PrivateElementName
    {
      get => Name;
      set => Name = value;
    }

    [XmlElement(DeviceConfigs.Address)]
    public string PrivateElementAddress
    {
      get => Address;
      set => Address = value;
    }

    [XmlElement(DeviceConfigs.Code)]
    public string PrivateElementCode
    {
      get => Code;
      set => Code = value;
    }

    [XmlAttribute(DeviceConfigs.Name)]
    public string PrivateAttributeName
    {
      get => Name;
      set => Name = value;
    }

    [XmlAttribute(DeviceConfigs.Address)]
    public string PrivateAttributeAddress
    {
      get => Address;
      set => Address = value;
    }

    [XmlAttribute(DeviceConfigs.Code)]
    public string PrivateAttributeCode
    {
      get => Code;
      set => Code = value;
    }

    #endregion

    public override string ToString() { return $"{DeviceConfigs.Device}  NAME= {Name}  ADDRESS= {Address}"; }
  }

  #endregion

  #region Location

  /// <summary>
  /// Tree node for grouping. Its serializer lists both Device and Location as extra types so the
  /// recursion can be read.
  /// </summary>
  [Serializable, XmlRoot(DeviceConfigs.Location)]
  public class Location
  {
    private string _name;

    static Location()
    {
      var type = typeof(Location);
      type.Register(new XmlSerializer(type, new[] {typeof(Device), type}));
    }

    [XmlAttribute(DeviceConfigs.Name)]
    public string Name
    {
      get => _name;
      set => _name = value;
    }

    /// <summary>
    /// Uses the same "location" element name as the root list, which lets locations nest to any
    /// depth.
    /// </summary>
    [XmlElement(DeviceConfigs.Location, typeof(Location))]
    public List<Location> Locations { get; set; }

    [XmlElement(DeviceConfigs.Device, typeof(Device))]
    public List<Device> Devices { get; set; }

    public override string ToString() { return $"{DeviceConfigs.Location}  NAME= {Name}  LOCATION= {Locations?.Count ?? 0}  DEVICES= {Devices?.Count ?? 0}"; }
  }

  #endregion
}
