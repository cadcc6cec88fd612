/*
 * Shows one legal text, either the terms of use or the privacy statement, chosen by ViewMode when
 * the screen is activated. The plain-text version is downloaded on a worker thread. Text that
 * arrives is displayed and also saved to a per-user Legal folder. If the download fails or returns
 * nothing, the saved copy is read instead, and the built-in default text is used if that read
 * fails. The constructor works out both cache paths, so the folder exists before any save runs.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using zalbera.app.configs.Legal;
using zalbera.Events;
using zalbera.Properties;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Common.Utilities;

namespace zalbera.ViewModels
{
    [Export]
    public class AgreementViewModel : ConductedViewModelBase
    {
        /// <summary>
        /// Bound text of the statement being shown, and empty or null until the first load
        /// finishes.
        /// </summary>
        private String _legalStatement;
        const string TermsOfUseFileName = "license-maintenance-agreement.txt";
        private readonly string _termsOfUseFilePath;
        private const string HtmlTermsOfUseUrl = "https://www.vendor.example/on-premises-software-license-maintenance-agreement";
        private const string TextTermsOfUseUrl = "https://www.vendor.example/on-premises-software-license-maintenance-agreement-txt";

        const string PrivacyStatementFileName = "privacy-statement.txt";
        private readonly string _privacyStatementFilePath;
        private const string HtmlPrivacyStatementUrl = "https://www.vendor.example/legal‐data‐collection‐privacy";
        private const string TextPrivacyStatementUrl = "https://www.vendor.example/internetprivacystatement-txt";

        private String _legalTitle;

        /// <summary>
        /// Unlike ConductedViewModelBase, log calls in this class pass literal class-and-method
        /// strings rather than this tag.
        /// </summary>
        private static string Tag = "zalbera.agreement";

        internal enum Mode
        {
            TermsOfUse,
            PrivacyStatement,
        }
        /// <summary>
        /// Must be set before activation, since OnActivate reads it once to pick which statement to
        /// load.
        /// </summary>
        internal Mode ViewMode { get; set; }

        public String LegalTitle
        {
            get => _legalTitle;
            set => UpdateProperty(ref _legalTitle, value, OnLegalTitleChanged);
        }

        private void OnLegalTitleChanged(string arg1, string arg2)
        {
            NotifyOfPropertyChange(nameof(LegalTitle));
        }

        public string LegalStatement
        {
            get => _legalStatement;
            set => UpdateProperty(ref _legalStatement, value, OnLegalStatementChanged);
        }

        private void OnLegalStatementChanged(string arg1, string arg2)
        {
            NotifyOfPropertyChange(nameof(LegalStatement));
        }

        public AgreementViewModel()
        {
            var userLegalDirectory = GetUserZalbeRaLegalDirectory();
            _termsOfUseFilePath = Path.Combine(userLegalDirectory, TermsOfUseFileName);
            _privacyStatementFilePath = Path.Combine(userLegalDirectory, PrivacyStatementFileName);
        }

        private string GetUserZalbeRaLegalDirectory()
        {
            var legalDir = Path.Combine(DirectoryHelper.GetUserZalbeRaDirectory(), "Legal");
            // CreateDirectory does nothing when the folder already exists, so every construction
            // can call it.
            Directory.CreateDirectory(legalDir);
            return legalDir;
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // Published on every activation, before loading starts.
            EventAggregator.Publish(new SenderEvent(SenderActionType.InMenuAction, null, 0,0, string.Empty));

            switch (ViewMode)
            {
                case Mode.TermsOfUse:
                    ShowTermsOfUse();
                    break;
                case Mode.PrivacyStatement:
                    ShowPrivacyStatement();
                    break;
                default:
                    // Reached only for a value outside the two Mode members, such as an integer
                    // cast to Mode.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The title is set at once and the text only after the download ends, so the view can
        /// briefly show the title with the previous or empty statement.
        /// </summary>
        private async void ShowTermsOfUse()
        {
            LegalTitle = Resources.AM22_Terms_Of_Use_Title;
            var termsOfUseText = await GetTermsOfUseAsync();
            // A null from a failed download and an empty body are both treated as failures. For
            // example, a zero-byte response decodes to "" and triggers the local fallback.
            if (string.IsNullOrEmpty(termsOfUseText))
            {
                termsOfUseText = ReadLocalCopyOrUseDefaultStatement(_termsOfUseFilePath, nameof(ShowTermsOfUse), DefaultTermsOfUse.Text);
            }
            else
            {
                // Saving is started without being awaited, so the text is displayed even if the
                // write later fails.
                UpdateStoredVersion(_termsOfUseFilePath, termsOfUseText, nameof(ShowTermsOfUse));
            }
            LegalStatement = termsOfUseText;
        }

        private async void ShowPrivacyStatement()
        {
            LegalTitle = Resources.AM22_Privacy_Statement_Title;
            var privacyStatementText = await GetPrivacyStatementAsync();
            if (string.IsNullOrEmpty(privacyStatementText))
            {
                privacyStatementText = ReadLocalCopyOrUseDefaultStatement(_privacyStatementFilePath, nameof(ShowPrivacyStatement), DefaultPrivacyStatement.Text);
            }
            else
            {
                UpdateStoredVersion(_privacyStatementFilePath, privacyStatementText, nameof(ShowPrivacyStatement));
            }
            LegalStatement = privacyStatementText;
        }

        private async Task<string> GetTermsOfUseAsync()
        {
            return await Task.Run(() => DownloadAgreement(TextTermsOfUseUrl));
        }

        private async Task<string> GetPrivacyStatementAsync()
        {
            return await Task.Run(() => DownloadAgreement(TextPrivacyStatementUrl));
        }

        /// <summary>
        /// Logged at error level because reaching this method means the download gave nothing. A
        /// missing file, such as on a first run with no network, makes the read throw and returns
        /// defaultText. An existing but empty file returns "" and shows a blank statement.
        /// </summary>
        private string ReadLocalCopyOrUseDefaultStatement(string filePath, string statementAction, string defaultText)
        {
            Log.Error("AgreementViewModel." + statementAction, "Using local copy.");
            try
            {
                return File.ReadAllText(filePath);
            }
            catch (Exception ex)
            {
                Log.Error("AgreementViewModel." + statementAction, $"Exception caught when trying to read local copy: {ex}");
                return defaultText;
            }
        }

        /// <summary>
        /// Runs on the thread pool without being awaited. The file is overwritten with the latest
        /// download, and a write error is only logged.
        /// </summary>
        private void UpdateStoredVersion(string filePath, string statement, string statementAction)
        {
            Task.Run(() =>
            {
                try
                {
                    File.WriteAllText(filePath, statement);
                }
                catch (Exception ex)
                {
                    Log.Error("AgreementViewModel." + statementAction, $"Exception caught when trying to write local copy: {ex}");
                }
            });
        }

        /// <summary>
        /// Returns null on any exception, including network and HTTP errors that WebClient raises,
        /// so callers only need to check for null or empty. The bytes are decoded as UTF-8 whatever
        /// encoding the server declares.
        /// </summary>
        private string DownloadAgreement(string url)
        {
            string result = null;

            try
            {
                var client = new WebClient();

                var text = client.DownloadData(url);
                if (text != null)
                {
                    result = Encoding.UTF8.GetString(text);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"AgreementViewModel.DownloadAgreement", $"EXCEPTION {ex}");
            }

            return result;
        }
    }
}
