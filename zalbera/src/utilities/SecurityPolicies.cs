/*
 * Applies process-wide TLS settings through ServicePointManager and checks whether a directory can
 * be written to. Both behaviours are switched by EnableSecurityPolicies, which is read from the
 * IoC container on each use. Setting SecurityProtocols stores the protocols first. If that step
 * throws, the error is logged and neither the certificate callback nor revocation checking is
 * installed.
 */
using zalbera.app.Settings;
using Caliburn.Micro;
using Crestron.Zalbera.Common.Impl.Logger;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;

namespace zalbera.utilities {
  public class SecurityPolicies {
    private const string Tag = "SecurityPolicies";

    /// <summary>
    /// A write-only property. Assigning it while the setting is off does nothing at all.
    /// </summary>
    public static SecurityProtocolType SecurityProtocols {
      set {
        if (!IoC.Get<Settings>().EnableSecurityPolicies)
          return;
        try {
          ServicePointManager.SecurityProtocol = value;
          Log.Info("SecurityPolicies", string.Format("protocols= {0}", value));
        } catch (Exception ex) {
          Log.Error("SecurityPolicies", string.Format("SecurityProtocols  protocols= {0}  EXCEPTION  {1}", value, ex));
          return;
        }
        // This callback replaces any previously installed global callback, so it governs
        // certificate checks for every ServicePointManager connection in the process.
        ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(SecurityPolicies.ValidateServerCertificate);
        ServicePointManager.CheckCertificateRevocationList = true;
      }
    }

    private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors) {
      Log.Debug("SecurityPolicies", string.Format("SetSecurityProtocols  certificate= {0}  chain= {1}  errors= {2}", certificate, chain, errors));
      // Any SslPolicyErrors flag, such as a name mismatch or a chain error, causes the certificate
      // to be rejected.
      return errors == SslPolicyErrors.None;
    }

    /// <summary>
    /// Checks writability by creating a temporary file in the folder, which is deleted on close;
    /// success means a file could be written there. Always true
    /// when the policies are off.
    /// </summary>
    public static bool IsDirectoryWriteable(string path) {
      if (!IoC.Get<Settings>().EnableSecurityPolicies)
        return true;
      try {
        DirectoryInfo directoryInfo = new DirectoryInfo(path);
        // A random file name avoids clashes with existing files. DeleteOnClose removes the file
        // when the using block ends, so a successful probe leaves the directory unchanged.
        using (FileStream probe = File.Create(Path.Combine(directoryInfo.FullName, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose)) { }
        return true;
      } catch (Exception ex) {
        Log.Error("SecurityPolicies", string.Format("IsDirectoryWriteable  path= {0}  EXCEPTION  {1}", path, ex));
        return false;
      }
    }
  }
}
