/*
 * Reads Win32_ComputerSystem through the Wmi helpers once, on the first access to any property,
 * and caches manufacturer, model, total memory and user name in static fields.
 * UpdateClassInformation marks the read as done in a finally block. A failed or empty query is
 * therefore not retried and leaves the fields at null or zero.
 */
using System;
using Crestron.Zalbera.Common.Impl.Logger;

namespace Crestron.Zalbera.Presentation.Core.Utilities.wmi
{
    public class WmiComputerSystem
    {
        private static readonly object ClassSync = new object();
        private static bool _readClassInfo;
        private static string _manufacturer;
        private static string _model;
        private static ulong _totalMemory;
        private static string _username;

        public static string Manufacturer
        {
            get
            {
                if (!_readClassInfo) UpdateClassInformation();
                return _manufacturer;
            }
        }

        public static string Model
        {
            get
            {
                if (!_readClassInfo) UpdateClassInformation();
                return _model;
            }
        }

        public static ulong TotalMemory
        {
            get
            {
                if (!_readClassInfo) UpdateClassInformation();
                return _totalMemory;
            }
        }

        public static string Username
        {
            get
            {
                if (!_readClassInfo) UpdateClassInformation();
                return _username;
            }
        }

        private static void UpdateClassInformation()
        {
            lock (ClassSync)
            {
                try
                {
                    "Win32_ComputerSystem".Singleton(ReadClassInformation);
                }
                catch (Exception ex)
                {
                    Log.Error(Wmi.TAG, "WmiComputerSystem.UpdateClassInformation  EXCEPTION  {0}", ex);
                }
                finally
                {
                    // Set even after a failure, so each later property read returns the cached
                    // values without querying again.
                    _readClassInfo = true;
                }
            }
        }

        private static void ReadClassInformation(System.Management.ManagementBaseObject management)
        {
            // Each field falls back to an empty string or 0 when its property is missing or has
            // another type; a string property that is present but null stays null.
            _manufacturer = management.Value("Manufacturer", string.Empty);
            _model = management.Value("Model", string.Empty);
            _totalMemory = management.Value("TotalPhysicalMemory", 0UL);
            _username = management.Value("UserName", string.Empty);
        }
    }
}
