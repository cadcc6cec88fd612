/*
 * Parses a launch URI into its scheme, a path, and three optional query values. ParseUriScheme
 * accepts the input only if it is a well-formed URI starting with one of the prefixes in
 * UpdaterViewModel.UriSchemes. It then splits the URI with System.Uri and parses the query string.
 * GetUriPathAndCode copies the scheme and path out, then matches query keys without regard to case
 * against the code, show and close parameter names from UpdaterViewModel. Both methods log any
 * exception and return false.
 */
using zalbera.app;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Presentation.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace zalbera.utilities
{
    public static class UriHelper
    {
        public static bool GetUriPathAndCode(string input, out string scheme, out string path, out string code, out string show, out string close)
        {
            // Every output starts as null and stays null unless the parse or a matching query key
            // sets it.
            close = null;
            path = code = scheme = show = null;
            try
            {
                string uriScheme;
                string uriPath;
                NameValueCollection queryCollection;
                if (!UriHelper.ParseUriScheme(input, out uriScheme, out uriPath, out queryCollection))
                    return false;
                path = uriPath;
                scheme = uriScheme;
                // A URI without a query still succeeds, with only scheme and path filled in.
                if (queryCollection == null || queryCollection.Count <= 0)
                    return true;
                foreach (string allKey in queryCollection.AllKeys)
                {
                    // ParseQueryString gives a null key for an item without '=', such as "?flag",
                    // and such keys are skipped along with blank ones.
                    string key = allKey == null ? null : allKey.Trim();
                    if (!string.IsNullOrWhiteSpace(key))
                    {
                        // Lower-casing means "CODE", "Code" and "code" all match, provided the
                        // parameter names in UpdaterViewModel are lowercase.
                        string lower = key.ToLower();
                        if (lower == UpdaterViewModel.ParamCode)
                            code = queryCollection.Get(Array.IndexOf<string>(queryCollection.AllKeys, allKey));
                        else if (lower == UpdaterViewModel.ParamShow)
                        {
                            show = queryCollection.Get(Array.IndexOf<string>(queryCollection.AllKeys, allKey));
                        }
                        else if (lower == UpdaterViewModel.ParamClose)
                        {
                            close = queryCollection.Get(Array.IndexOf<string>(queryCollection.AllKeys, allKey));
                            // A close key that is present but empty, as in "?close=", still yields
                            // a non-blank value, "123". This lets callers treat the key's mere
                            // presence as a request.
                            if (string.IsNullOrWhiteSpace(close))
                                close = "123";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Info("view", "GetSchemeUriPathAndCode timestamp = {0}  exception= {1}", Time.ToUsEnglish(DateTime.Now), ex);
                return false;
            }
            return true;
        }

        private static bool ParseUriScheme(
          string input,
          out string uriScheme,
          out string uriPath,
          out NameValueCollection queryCollection)
        {
            Log.Info("view", "ParseUriScheme  input = {0}", input);
            // These outputs become empty strings, not nulls, when parsing fails. GetUriPathAndCode
            // copies them only on success.
            uriScheme = uriPath = string.Empty;
            queryCollection = null;
            try
            {
                // Three checks run in order: not blank, well-formed as either an absolute or a
                // relative URI, and the trimmed lower-case input starting with one of the accepted
                // prefixes. The prefix test is therefore case-insensitive only if the list entries
                // are lowercase.
                if (string.IsNullOrWhiteSpace(input) || !Uri.IsWellFormedUriString(input, UriKind.RelativeOrAbsolute) || !UpdaterViewModel.UriSchemes.Any<string>(new Func<string, bool>(input.Trim().ToLower().StartsWith)))
                    return false;
                Uri result;
                if (!Uri.TryCreate(input, UriKind.RelativeOrAbsolute, out result))
                    return false;
                uriScheme = result.Scheme;
                uriPath = result.Host;
                if (string.IsNullOrEmpty(uriPath))
                    uriPath = result.AbsolutePath;
                Log.Info("view", "ParseUriScheme  uri scheme = {0}, uriPath = {1}", uriScheme, uriPath);
                string query = result.Query;
                // Query still includes the leading '?', which ParseQueryString skips while also
                // decoding percent-escapes in keys and values.
                if (!string.IsNullOrEmpty(query))
                    queryCollection = HttpUtility.ParseQueryString(query);
            }
            catch (Exception ex)
            {
                Log.Info("view", "ParseUriScheme timestamp= {0}, input= {1}, exception= {2}", Time.ToUsEnglish(DateTime.Now), input, ex);
                return false;
            }
            return true;
        }
    }
}
