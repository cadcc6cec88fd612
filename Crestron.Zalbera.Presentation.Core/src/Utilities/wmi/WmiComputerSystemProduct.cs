/*
 * Exposes the machine's Win32_ComputerSystemProduct WMI properties as static strings. Each getter
 * first calls UpdateClassInformation. On first use, that method passes ReadClassInformation to
 * Wmi.Singleton to fill all eight cached fields; later calls return straight away. The read flag
 * is set even when the query throws, so a failure is logged once and never retried. Fields the
 * callback never filled stay null.
 */
using System;
using System.Management;
using Crestron.Zalbera.Common.Impl.Logger;

namespace Crestron.Zalbera.Presentation.Core.Utilities.wmi
{
    // ReSharper disable once InconsistentNaming
    public class WmiComputerSystemProduct
    {
        #region const

        /// <summary>
        /// Serialises the first load, so concurrent getters trigger a single WMI query and wait for
        /// it.
        /// </summary>
        private static readonly object ClassSync = new object();

        #endregion const

        #region private

        /// <summary>
        /// Set in the finally block, so it becomes true after a failed query as well as a
        /// successful one.
        /// </summary>
        private static bool _readClassInfo;
        private static string _caption;
        private static string _description;
        private static string _identifyingNumber;
        private static string _name;
        private static string _skuNumber;
        private static string _vendor;
        private static string _version;
        private static string _uuid;

        #endregion private

        #region public

        /// <summary>
        /// Every getter follows this pattern: load once, then return the cached field. A field is
        /// null if the load failed before filling it.
        /// </summary>
        public static string Caption
        {
            get
            {
                UpdateClassInformation();
                return _caption;
            }
        }

        public static string Description
        {
            get
            {
                UpdateClassInformation();
                return _description;
            }
        }

        public static string IdentifyingNumber
        {
            get
            {
                UpdateClassInformation();
                return _identifyingNumber;
            }
        }

        public static string Name
        {
            get
            {
                UpdateClassInformation();
                return _name;
            }
        }

        public static string SkuNumber
        {
            get
            {
                UpdateClassInformation();
                return _skuNumber;
            }
        }

        public static string Vendor
        {
            get
            {
                UpdateClassInformation();
                return _vendor;
            }
        }

        public static string Version
        {
            get
            {
                UpdateClassInformation();
                return _version;
            }
        }

        public static string Uuid
        {
            get
            {
                UpdateClassInformation();
                return _uuid;
            }
        }

        //==================================================================================================================
        private static void UpdateClassInformation()
        {
            lock (ClassSync)
            {
                if (_readClassInfo) return;
                try
                {
                    Wmi.Singleton("Win32_ComputerSystemProduct", ReadClassInformation);
                }
                catch (Exception ex)
                {
                    Log.Error("wmi", "WmiComputerSystemProduct.UpdateClassInformation  EXCEPTION  {0}", ex);
                }
                finally
                {
                    // Setting the flag in finally means an exception still ends loading, and later
                    // reads return whatever was cached without querying again.
                    _readClassInfo = true;
                }
            }
        }

        private static void ReadClassInformation(ManagementBaseObject management)
        {
            // string.Empty is passed as the default for each property read from the WMI object.
            _caption = Wmi.Value(management, "Caption", string.Empty);
            _description = Wmi.Value(management, "Description", string.Empty);
            _identifyingNumber = Wmi.Value(management, "IdentifyingNumber", string.Empty);
            _name = Wmi.Value(management, "Name", string.Empty);
            _skuNumber = Wmi.Value(management, "SkuNumber", string.Empty);
            _vendor = Wmi.Value(management, "Vendor", string.Empty);
            _version = Wmi.Value(management, "Version", string.Empty);
            _uuid = Wmi.Value(management, "Uuid", string.Empty);
        }

        #endregion public
    }
}
