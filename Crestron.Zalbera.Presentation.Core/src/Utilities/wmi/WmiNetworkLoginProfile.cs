/*
 * Reads Win32_NetworkLoginProfile entries through the Wmi helper into objects holding Name and
 * FullName. It can return every instance or only those for one user name. Exceptions thrown by
 * either call are logged, and an empty array is returned instead.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Crestron.Zalbera.Common.Impl.Logger;

namespace Crestron.Zalbera.Presentation.Core.Utilities.wmi
{
    // ReSharper disable once InconsistentNaming
    public class WmiNetworkLoginProfile
    {
        #region public

        public static IEnumerable<WmiNetworkLoginProfile> Instances()
        {
            try
            {
                return Wmi.Instances("Win32_NetworkLoginProfile", ReadInstanceInformation);
            }
            catch (Exception e)
            {
                Log.Error("wmi", "WmiNetworkLoginProfile.Query  EXCEPTION  {0}", e);
            }
            // An empty array, never null, so callers can enumerate the result without a check.
            return new WmiNetworkLoginProfile[0];
        }

        public static IEnumerable<WmiNetworkLoginProfile> Query(string username)
        {
            try
            {
                return Wmi.QueryInstances($"SELECT Name, FullName FROM Win32_NetworkLoginProfile WHERE Name = '{username.Replace("\\", "\\\\").Replace("'", "\\'")}'", ReadInstanceInformation);
            }
            catch (Exception e)
            {
                // The user name is logged only as a hash from DataProtectionExtensions, not as
                // written.
                Log.Error("wmi", "WmiNetworkLoginProfile.Query  username= {0}  EXCEPTION  {1}", DataProtectionExtensions.Instance.Hash(username), e);
            }
            return new WmiNetworkLoginProfile[0];
        }

        public string Name { get; private set; }
        public string Fullname { get; private set; }

        #endregion public

        #region private

        /// <summary>
        /// Called once per WMI result to build one profile object, with string.Empty passed as the
        /// default for each property.
        /// </summary>
        private static WmiNetworkLoginProfile ReadInstanceInformation(ManagementBaseObject management)
        {
            return new WmiNetworkLoginProfile
            {
                Name      = Wmi.Value(management, "Name",     string.Empty),
                Fullname  = Wmi.Value(management, "FullName", string.Empty)
            };
        }

        #endregion private
    }
}
