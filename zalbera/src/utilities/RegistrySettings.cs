/*
 * Registers and removes file-extension associations, URL schemes and uninstall icons in the
 * Windows registry, at either user or machine scope. User and Machine choose a root key and pass
 * it to shared private helpers. Those helpers catch and log exceptions and return a success flag.
 * An association writes the extension's default value as the ProgID and builds the ProgID key with
 * a description, an icon and a Shell\Open\Command line. RaiseAssociationChange tells the shell to
 * reload associations after such changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using CSharp.Toolkit.Extensions;
using Microsoft.Win32;

using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Presentation.Core.Utilities;

namespace zalbera.utilities
{
    public static class RegistrySettings
    {
        private const string Tag = "registry";

        /// <summary>
        /// Separate from the write methods, so several registrations can be made before the single
        /// shell notification.
        /// </summary>
        public static void RaiseAssociationChange()
        {
            Native.RaiseAssociationChanged();
        }

        /// <summary>
        /// Wraps the input in double quotes unchanged; for example, %1 becomes "%1". Quotes already
        /// inside the input are not escaped.
        /// </summary>
        public static string WrapWithQuotes(this string input)
        {
            return string.Format("\"{0}\"", input);
        }

        /// <summary>
        /// Writes under HKEY_CURRENT_USER, so changes apply only to the current user.
        /// </summary>
        public static class User
        {

            /// <summary>
            /// Each access opens a new writable key handle, so a caller must dispose it, as the
            /// using blocks below do.
            /// </summary>
            private static RegistryKey ClassesKey => Registry.CurrentUser.OpenSubKey(@"Software\Classes", RegistryKeyPermissionCheck.ReadWriteSubTree);

            private static RegistryKey UninstallKey => Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", RegistryKeyPermissionCheck.ReadWriteSubTree);

            /// <summary>
            /// Checks HKCU\Software\Classes, not the merged view of user and machine classes.
            /// </summary>
            public static bool IsAssociated(string subkey)
            {
                return RegistrySettings.IsAssociated(ClassesKey, subkey);
            }

            public static bool Associate(string extension, string progid, string description, string icon, string application, IEnumerable<string> parameters)
            {
                using (var classes = ClassesKey)
                {
                    return RegistrySettings.Associate(classes, extension, progid, description, icon, application,  parameters);
                }
            }

            public static bool Deassociate(string progid)
            {
                using (var classes = ClassesKey)
                {
                    return RegistrySettings.Deassociate(classes, progid);
                }
            }

            /// <summary>
            /// Writes under the current user's Uninstall list; the name is the subkey to create or
            /// update.
            /// </summary>
            public static bool UpdateUninstall(string name, string icon)
            {
                Logging.WriteToLog(Log.MessageType.Highlevel, DateTime.Now, Tag, string.Format("User registry ZalbeRa.RegistrySettings.UpdateUinstall,  name= {0}  icon= {1}", name, icon));
                using (var uninstall = UninstallKey)
                {
                    return RegistrySettings.UpdateUninstall(uninstall, name, icon);
                }
            }

            public static bool AssociateScheme(string scheme, string application, IEnumerable<string> parameters)
            {
                using (var classes = ClassesKey)
                {
                    return RegistrySettings.AssociateScheme(classes, scheme, application, parameters);
                }
            }

            public static bool DeassociateScheme(string scheme)
            {
                using (var classes = ClassesKey)
                {
                    return RegistrySettings.DeassociateScheme(classes, scheme);
                }
            }
        }

        /// <summary>
        /// Associate, Deassociate and IsAssociated use HKEY_CLASSES_ROOT, while the scheme methods
        /// and UpdateUninstall open keys under HKEY_LOCAL_MACHINE. Writing to these keys normally
        /// needs administrative rights; when access is refused, the exception is caught, and the
        /// methods return false.
        /// </summary>
        public static class Machine
        {
            private static RegistryKey Key => Registry.ClassesRoot;

            public static bool IsAssociated(string subkey)
            {
                return RegistrySettings.IsAssociated(Key, subkey);
            }

            private static RegistryKey ClassesKey => Registry.LocalMachine.OpenSubKey(@"Software\Classes", RegistryKeyPermissionCheck.ReadWriteSubTree);

            /// <summary>
            /// Opened read-only; it returns null when the key does not exist.
            /// </summary>
            private static RegistryKey PeripheralKey => Registry.LocalMachine.OpenSubKey(@"Software\Crestron\ZalbeRaPeripherals", RegistryKeyPermissionCheck.ReadSubTree);

            private static RegistryKey UninstallKey => Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", RegistryKeyPermissionCheck.ReadWriteSubTree);

            public static bool Associate(string extension, string progid, string description, string icon, string application, IEnumerable<string> parameters)
            {
                return RegistrySettings.Associate(Key, extension, progid, description, icon, application, parameters);
            }

            /// <summary>
            /// Returns null when the key is missing or when PeripheralsLocation is missing or is
            /// not a string value, for example a DWORD value.
            /// </summary>
            public static string GetPeripheralDirectory()
            {
                if (PeripheralKey == null) return null;
                var value = PeripheralKey.GetValue("PeripheralsLocation");
                if (!(value is string))
                    return null;
                return (value as string);
            }

            public static bool Deassociate(string progid)
            {
                return RegistrySettings.Deassociate(Key, progid);
            }

            public static bool UpdateUninstall(string name, string icon)
            {
                Logging.WriteToLog(Log.MessageType.Highlevel, DateTime.Now, Tag, string.Format("Machine wide registry ZalbeRa.RegistrySettings.UpdateUinstall,  name= {0}  icon= {1}", name, icon));
                using (var uninstall = UninstallKey)
                {
                    return RegistrySettings.UpdateUninstall(uninstall, name, icon);
                }
            }

            public static bool AssociateScheme(string scheme, string application, IEnumerable<string> parameters)
            {
                using (var classes = ClassesKey)
                {
                    return RegistrySettings.AssociateScheme(classes, scheme, application, parameters);
                }
            }

            public static bool DeassociateScheme(string scheme)
            {
                using (var classes = ClassesKey)
                {
                    return RegistrySettings.DeassociateScheme(classes, scheme);
                }
            }
        }

        /// <summary>
        /// A null key or a missing subkey both give false.
        /// </summary>
        private static bool IsAssociated(this RegistryKey key, string extension)
        {
            return key?.OpenSubKey(extension, false) != null;
        }

        /// <summary>
        /// CreateSubKey opens the subkey if it exists and creates it if not, so repeat calls only
        /// overwrite DisplayIcon. A blank icon leaves the key in place without one. A null key
        /// throws inside the try, and the method returns false.
        /// </summary>
        private static bool UpdateUninstall(this RegistryKey key, string name, string icon)
        {
            Logging.WriteToLog(Log.MessageType.Highlevel, DateTime.Now, Tag, string.Format("ZalbeRa.RegistrySettings.UpdateUninstall key = {0}, name= {1}  icon= {2}", key, name, icon));
            try
            {
                using (var subkey = key.CreateSubKey(name, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (subkey == null)
                        return false;
                    if (!string.IsNullOrWhiteSpace(icon))
                    {
                        subkey.SetValue("DisplayIcon", icon, RegistryValueKind.String);
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                Logging.WriteToLog(Log.MessageType.Error, DateTime.Now, Tag, string.Format("ZalbeRa.RegistrySettings.UpdateUinstall  key= {0}  name= {1}  EXCEPTION  {2}", key, name, e));
            }
            return false;
        }

        /// <summary>
        /// Writes the description as the ProgID key's default value, the icon as the default value
        /// of its DefaultIcon subkey, and then the open command; blank description or icon values
        /// are skipped rather than cleared.
        /// </summary>
        private static bool SetProgId(this RegistryKey key, string progid, string description, string icon, string application, IEnumerable<string> parameters)
        {
            try
            {
                using (var subkey = key.CreateSubKey(progid, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (subkey == null)
                        return false;

                    if (!string.IsNullOrWhiteSpace(description))
                    {
                        subkey.SetValue(string.Empty, description);
                    }

                    if (!string.IsNullOrWhiteSpace(icon))
                    {
                        var iconkey = subkey.CreateSubKey("DefaultIcon");
                        if (iconkey != null)
                        {
                            iconkey.SetValue(string.Empty, icon);
                        }
                    }

                    WriteShellCommand(subkey, application, parameters);
                    Logging.WriteToLog(Log.MessageType.Highlevel, DateTime.Now, Tag, string.Format("ZalbeRa.RegistrySettings.SetProgId  SET  progid= {0}  icon= {1}  key= {2}", progid, icon, subkey));
                    return true;
                }
            }
            catch (Exception e)
            {
                Logging.WriteToLog(Log.MessageType.Error, DateTime.Now, Tag, string.Format("ZalbeRa.RegistrySettings.SetProgId  key= {0}  progid= {1}  EXCEPTION  {2}", key, progid, e));
            }
            return false;
        }

        /// <summary>
        /// Sets the extension key's default value to the ProgID, then creates the ProgID key
        /// alongside it under the same root. The method returns true when no exception occurs, even
        /// if creating the extension subkey returned null or SetProgId returned false.
        /// </summary>
        private static bool Associate(this RegistryKey key, string extension, string progid, string description, string icon, string application, IEnumerable<string> parameters)
        {
            Logging.WriteToLog(Log.MessageType.Highlevel, DateTime.Now, Tag, string.Format("ZalbeRa.RegistrySettings.Associate  extension= {0}  progid= {1}", extension, progid));
            try
            {
                if (key == null)
                    return false;

                var subkey = key.CreateSubKey(extension, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (subkey != null)
                {
                    subkey.SetValue(string.Empty, progid);
                    Logging.WriteToLog(Log.MessageType.Highlevel, DateTime.Now, Tag, string.Format("ZalbeRa.RegistrySettings.Associate  SET  extension= {0}  progid= {1}  icon= {2}  key= {3}", extension, progid, icon, subkey));
                }
                else
                {
                    Logging.WriteToLog(Log.MessageType.Error, DateTime.Now, Tag, string.Format("ZalbeRa.RegistrySettings.Associate  FAILED CREATE SUBKEY  extension= {0}  progid= {1}  icon= {2}  key= {3}", extension, progid, icon, key));
                }


                // The ProgID key is written even when the extension subkey could not be created.
                SetProgId(key, progid, description, icon, application, parameters);

                return true;
            }
            catch (Exception e)
            {
                Logging.WriteToLog(Log.MessageType.Error, DateTime.Now, Tag, string.Format("ZalbeRa.RegistrySettings.Associate  key= {0}  extension= {1}  progid= {2}  EXCEPTION  {3}", key, extension, progid, e));
            }
            return false;
        }

        /// <summary>
        /// Removes only the ProgID key tree; the extension key and its default value stay. A ProgID
        /// key that is already absent counts as success.
        /// </summary>
        private static bool Deassociate(this RegistryKey key, string progid)
        {
            try
            {
                if (key == null)
                    return false;

                var subkey = key.OpenSubKey(progid);
                if (subkey == null)
                    return true;

                Logging.WriteToLog(Log.MessageType.Highlevel, DateTime.Now, Tag, string.Format("ZalbeRa.RegistrySettings.Deassociate  progid= {0}  key= {1}", progid, subkey));
                key.DeleteSubKeyTree(progid);
                return true;
            }
            catch (Exception e)
            {
                Logging.WriteToLog(Log.MessageType.Error, DateTime.Now, Tag, string.Format("ZalbeRa.RegistrySettings.Associate  key= {0}  progid= {1}  EXCEPTION  {2}", key, progid, e));
            }
            return false;
        }

        /// <summary>
        /// An empty "URL Protocol" value is what marks the key as a URL scheme for the shell. The
        /// method returns true once the scheme is written, and false otherwise.
        /// </summary>
        private static bool AssociateScheme(this RegistryKey key, string scheme, string application, IEnumerable<string> parameters)
        {
            // Returns false for a null root key, for a null result from CreateSubKey or for any
            // exception, which is logged.
            Logging.WriteToLog(Log.MessageType.Highlevel, DateTime.Now, Tag, (string.Format("ZalbeRa.RegistrySettings.AssociateScheme scheme= {0}  application= {1}", scheme, application)));
            try
            {
                if (key == null)
                    return false;

                var subkey = key.CreateSubKey(scheme, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (subkey != null)
                {
                    subkey.SetValue("URL Protocol", string.Empty);
                    WriteShellCommand(subkey, application, parameters);
                    return true;
                }
            }
            catch (Exception e)
            {
                Logging.WriteToLog(Log.MessageType.Error, DateTime.Now, Tag, string.Format("ZalbeRa.RegistrySettings.AssociateScheme  scheme= {0}  application= {1}  EXCEPTION= {2} ", scheme, application, e));
            }
            return false;
        }

        /// <summary>
        /// Deletes the whole scheme key, including its shell command. A scheme that is already
        /// absent counts as success.
        /// </summary>
        private static bool DeassociateScheme(this RegistryKey key, string scheme)
        {
            Logging.WriteToLog(Log.MessageType.Highlevel, DateTime.Now, Tag, string.Format("ZalbeRa.RegistrySettings.DeassociateScheme scheme= {0}  ", scheme));
            try
            {
                if (key == null)
                    return false;

                var subkey = key.OpenSubKey(scheme);
                if (subkey == null)
                    return true; // already not in this state so we do nothing

                Logging.WriteToLog(Log.MessageType.Highlevel, DateTime.Now, Tag, string.Format("ZalbeRa.RegistrySettings.DeassociateScheme= {0}", scheme));
                key.DeleteSubKeyTree(scheme);
                return true;
            }
            catch (Exception e)
            {
                Logging.WriteToLog(Log.MessageType.Error, DateTime.Now, Tag, string.Format("ZalbeRa.RegistrySettings.DeassociateScheme  key= {0}   EXCEPTION  {1}", key, e));
            }
            return false;
        }

        /// <summary>
        /// Builds the command from the application, the parameters and a quoted "%1", which the
        /// shell replaces with the file path or URL. Blank and null entries are dropped; for
        /// example, parameters ["-u", " "] keep only "-u". Nothing is written when the application
        /// is blank or the subkey is null.
        /// </summary>
        private static void WriteShellCommand(RegistryKey subkey, string application, IEnumerable<string> parameters)
        {
            Logging.WriteToLog(Log.MessageType.Highlevel, DateTime.Now, Tag, "ZalbeRa.RegistrySettings.WriteCommand");
            if (string.IsNullOrWhiteSpace(application) || subkey == null)
            {
                return;
            }
            try
            {
                var parts = new List<string>() { application };
                if (parameters != null)
                {
                    parts.AddRange(parameters);
                }

                parts.Add("%1".WrapWithQuotes());
                var command = parts.Where(x => !string.IsNullOrWhiteSpace(x)).Concatenate(" ");
                // Creates the nested Shell\Open\Command path in one call and sets its default
                // value to the command line.
                var command_subkey = subkey.CreateSubKey("Shell\\Open\\Command");
                if (command_subkey != null)
                {
                    command_subkey.SetValue(string.Empty, command);
                }
            }
            catch (Exception e)
            {
                Logging.WriteToLog(Log.MessageType.Error, DateTime.Now, Tag, string.Format("ZalbeRa.RegistrySettings.WriteCommand subkey= {0} application= {1}  EXCEPTION= {2} ", subkey, application, e));
            }
        }

        /// <summary>
        /// Wraps shell32's SHChangeNotify to tell the shell that file associations have changed, so
        /// Explorer reloads icons and handlers.
        /// </summary>
        private static class Native
        {
            // ReSharper disable InconsistentNaming
            private const uint SHCNE_ASSOCCHANGED = 0x08000000;
            private const uint SHCNF_IDLIST = 0x0;
            private const uint SHCNE_ALLEVENTS = 0x08000000;
            // ReSharper restore InconsistentNaming

            [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            private static extern void SHChangeNotify(uint id, uint flags, IntPtr item1, IntPtr item2);

            public static void RaiseAssociationChanged()
            {
                // For SHCNE_ASSOCCHANGED, both item pointers are null and the flags say they would
                // be ID lists.
                SHChangeNotify(Native.SHCNE_ASSOCCHANGED, Native.SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }
}
