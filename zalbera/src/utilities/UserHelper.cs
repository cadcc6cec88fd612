/*
 * Resolves the current user's name by racing two lookups on the thread pool, then falling back to
 * Environment.UserName. Each lookup catches its own exceptions and returns String.Empty, so a
 * blank result hands the decision to the other task. RetrieveStartupUserName blocks its caller
 * until a usable name is found or both lookups have finished.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Presentation.Core.Utilities;
using Crestron.Zalbera.Presentation.Core.Utilities.wmi;

namespace zalbera.utilities
{
    /// <summary>
    /// The name the user first gets: the full name from the Windows profile or directory, else the
    /// logon name (as AppViewModel's RetrieveUsername).
    /// </summary>
    public static class UserHelper
    {
        public static string RetrieveStartupUserName()
        {
            try
            {
                // Both lookups start at once because either one can be slow; the first non-blank
                // result wins.
                var tasks = new []
                {
                    Task.Run(new Func<string>(GetLoginProfileUsername)),
                    Task.Run(new Func<string>(GetPrincipalUserDisplayName)),
                };
                // Blocks until one task finishes, and WhenAny yields that task, so reading its
                // Result does not wait again.
                var completed = Task.WhenAny(tasks).Result;
                if (!String.IsNullOrWhiteSpace(completed.Result))
                {
                    return completed.Result;
                }

                // Reading Result here blocks again until the slower lookup finishes, so when the
                // first result is blank the caller waits for both lookups.
                var task = tasks.First(x => x != completed);
                if (!String.IsNullOrWhiteSpace(task.Result))
                {
                    return task.Result;
                }
            }
            catch (Exception e)
            {
                Log.Error("view", "username.retrieve  EXCEPTION  {0}", e);
            }

            // Reached when both lookups return blank or an exception escapes the block above.
            var name = Environment.UserName;
            Log.Warn("view", "username.retrieve  Environment.UserName= {0}", DataProtectionExtensions.Instance.Hash(name));
            return name;
        }

        private static string GetPrincipalUserDisplayName()
        {
            try
            {
                var username = System.DirectoryServices.AccountManagement.UserPrincipal.Current.DisplayName;
                if (!String.IsNullOrWhiteSpace(username))
                {
                    return username;
                }
            }
            catch (Exception e)
            {
                Log.Error("view", "username.retrieve  UserPrincipal.Current  EXCEPTION  {0}", e);
            }

            return String.Empty;
        }

        private static string GetLoginProfileUsername()
        {
            try
            {
                // Only the first profile returned for the logon name is considered, and no match
                // yields null and so the empty-string result.
                var profile = WmiNetworkLoginProfile.Query(WmiComputerSystem.Username).FirstOrDefault();
                if (profile != null && !String.IsNullOrWhiteSpace(profile.Fullname))
                {
                    return profile.Fullname;
                }
            }
            catch (Exception e)
            {
                Log.Error("view", "username.retrieve  Win32_NetworkLoginProfile  EXCEPTION  {0}", e);
            }

            return String.Empty;
        }
    }
}
