/*
 * Loads a Windows executable or DLL by path and reads its embedded resources through kernel32
 * calls. EnumerateResources walks a fixed list of standard resource type IDs. For each type it
 * prints every resource name that EnumResourceNames reports, along with the call result and the
 * last Win32 error. GetResource finds one resource by name and numeric type and copies its bytes
 * into a managed array. Each public method loads the module itself, so no handle or state is
 * shared between calls.
 */
using System;
using System.Runtime.InteropServices;

namespace zalbera.utilities {
  internal static class ResourcesManager {
    public static void EnumerateResources(string filename) {
      // LoadLibrary maps the file into this process. A zero handle means the load failed, and the
      // method returns without printing anything.
      IntPtr hModule = ResourcesManager.Native.LoadLibrary(filename);
      if (hModule == IntPtr.Zero)
        return;
      // The list holds the 21 ResType values in ascending order. IDs the enum does not define (13,
      // 15, 18) are never queried.
      ResourcesManager.Native.ResType[] resTypeArray = new ResourcesManager.Native.ResType[21] {
        ResourcesManager.Native.ResType.CURSOR,
        ResourcesManager.Native.ResType.BITMAP,
        ResourcesManager.Native.ResType.ICON,
        ResourcesManager.Native.ResType.MENU,
        ResourcesManager.Native.ResType.DIALOG,
        ResourcesManager.Native.ResType.STRING,
        ResourcesManager.Native.ResType.FONTDIR,
        ResourcesManager.Native.ResType.FONT,
        ResourcesManager.Native.ResType.ACCELERATOR,
        ResourcesManager.Native.ResType.RCDATA,
        ResourcesManager.Native.ResType.MESSAGETABLE,
        ResourcesManager.Native.ResType.GROUP_CURSOR,
        ResourcesManager.Native.ResType.GROUP_ICON,
        ResourcesManager.Native.ResType.VERSION,
        ResourcesManager.Native.ResType.DLGINCLUDE,
        ResourcesManager.Native.ResType.PLUGPLAY,
        ResourcesManager.Native.ResType.VXD,
        ResourcesManager.Native.ResType.ANICURSOR,
        ResourcesManager.Native.ResType.ANIICON,
        ResourcesManager.Native.ResType.HTML,
        ResourcesManager.Native.ResType.MANIFEST
      };
      foreach (ResourcesManager.Native.ResType resType in resTypeArray) {
        // Integer resource types are passed as a pointer whose value is the ID, which is how Win32
        // accepts numeric types. The callback runs synchronously once per name, before
        // EnumResourceNames returns.
        bool enumerated = ResourcesManager.Native.EnumResourceNames(hModule, new IntPtr((int) resType), new ResourcesManager.Native.EnumResNameProc(ResourcesManager.EnumResNameCallback), IntPtr.Zero);
        // The error code is read immediately after the call, which works because EnumResourceNames
        // is declared with SetLastError = true. A false result is normal when the file has no
        // resources of that type.
        Console.WriteLine("ResourcesManager.EnumerateResources.EnumResourceNames  filename= {0}  type= {1}  result= {2}  last error= {3}", filename, resType, enumerated, Marshal.GetLastWin32Error());
      }
      // The module is released only after all types have been visited. The name pointers handed to
      // the callback point into the loaded image.
      ResourcesManager.Native.FreeLibrary(hModule);
    }

    private static bool EnumResNameCallback(IntPtr module, IntPtr type, IntPtr name, IntPtr param) {
      long id = (long) name;
      // Integer IDs arrive as pointer values whose bits above the low 16 are zero, so they are
      // printed as numbers. For example, ID 101 prints "#101". Any larger value is a real pointer
      // and is read as an ANSI string. Returning true continues the enumeration.
      Console.WriteLine("ResourcesManager.EnumResNameCallback  type= {0}  name= {1}", type, (id >> 16) == 0L ? string.Format("#{0}", id) : Marshal.PtrToStringAnsi(name));
      return true;
    }

    /// <summary>
    /// Has the EnumResTypeProc shape: it prints the type name it is given and returns true to keep
    /// enumerating.
    /// </summary>
    private static bool EnumResTypeCallback(IntPtr module, string type, IntPtr param) {
      Console.WriteLine("ResourcesManager.EnumResTypeCallback  type= {0}", type);
      return true;
    }

    /// <summary>
    /// Resolves a resource in four steps: FindResource locates the entry, SizeofResource gets its
    /// length, LoadResource gets a handle, and LockResource gets a data pointer. A zero handle at
    /// any step ends the method early.
    /// </summary>
    public static void GetResource(string filename, string name, uint type) {
      IntPtr hModule = ResourcesManager.Native.LoadLibrary(filename);
      if (hModule == IntPtr.Zero)
        return;
      IntPtr resource = ResourcesManager.Native.FindResource(hModule, name, type);
      if (resource == IntPtr.Zero)
        return;
      uint size = ResourcesManager.Native.SizeofResource(hModule, resource);
      IntPtr dest = ResourcesManager.Native.LoadResource(hModule, resource);
      if (!(dest != IntPtr.Zero))
        return;
      // The array has exactly the reported size. A size of zero gives an empty array.
      byte[] buffer = new byte[(int) size];
      // LockResource returns a pointer into the module's loaded image, and Marshal.Copy copies
      // size bytes from there into the managed array.
      Marshal.Copy(ResourcesManager.Native.LockResource(dest), buffer, 0, (int) size);
    }

    /// <summary>
    /// Holds the P/Invoke signatures for kernel32 and the callback delegate shapes that the
    /// enumeration functions expect.
    /// </summary>
    private static class Native {
      [DllImport("kernel32.dll")]
      internal static extern IntPtr LoadLibraryEx(string filename, IntPtr file, uint flags);

      [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
      internal static extern IntPtr LoadLibrary(string filename);

      [DllImport("kernel32.dll", SetLastError = true)]
      internal static extern bool FreeLibrary(IntPtr hModule);

      [DllImport("kernel32.dll")]
      internal static extern IntPtr FindResource(IntPtr module, string name, uint type);

      [DllImport("kernel32.dll", SetLastError = true)]
      internal static extern IntPtr LoadResource(IntPtr module, IntPtr info);

      [DllImport("kernel32.dll")]
      internal static extern IntPtr LockResource(IntPtr data);

      [DllImport("kernel32.dll", SetLastError = true)]
      internal static extern uint SizeofResource(IntPtr module, IntPtr info);

      [DllImport("kernel32.dll", SetLastError = true)]
      internal static extern bool EnumResourceTypes(IntPtr module, ResourcesManager.Native.EnumResTypeProc callback, IntPtr param);

      /// <summary>
      /// CharSet.Ansi makes the ANSI variant of this call the one used, which matches the callback
      /// reading string names with PtrToStringAnsi.
      /// </summary>
      [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
      internal static extern bool EnumResourceNames(IntPtr module, IntPtr id, ResourcesManager.Native.EnumResNameProc callback, IntPtr param);

      /// <summary>
      /// The name argument is either an integer ID in pointer form or a pointer to a string, so it
      /// is kept as IntPtr and decoded by the callback.
      /// </summary>
      internal delegate bool EnumResNameProc(IntPtr module, IntPtr type, IntPtr name, IntPtr param);

      internal delegate bool EnumResTypeProc(IntPtr module, string type, IntPtr param);

      /// <summary>
      /// These values are the standard Win32 RT_* resource type IDs.
      /// </summary>
      internal enum ResType {
        CURSOR = 1,
        BITMAP = 2,
        ICON = 3,
        MENU = 4,
        DIALOG = 5,
        STRING = 6,
        FONTDIR = 7,
        FONT = 8,
        ACCELERATOR = 9,
        RCDATA = 10, // 0x0000000A
        MESSAGETABLE = 11, // 0x0000000B
        GROUP_CURSOR = 12, // 0x0000000C
        GROUP_ICON = 14, // 0x0000000E
        VERSION = 16, // 0x00000010
        DLGINCLUDE = 17, // 0x00000011
        PLUGPLAY = 19, // 0x00000013
        VXD = 20, // 0x00000014
        ANICURSOR = 21, // 0x00000015
        ANIICON = 22, // 0x00000016
        HTML = 23, // 0x00000017
        MANIFEST = 24, // 0x00000018
      }
    }
  }
}
