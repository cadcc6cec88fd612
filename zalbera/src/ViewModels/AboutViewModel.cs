using zalbera.utilities;
using Crestron.Zalbera.Presentation.Core;
using Crestron.Zalbera.Presentation.Core.Utilities;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;

namespace zalbera.ViewModels
{
    [Export]
    internal class AboutViewModel : ConductedViewModelBase
    {
        /// <summary>
        /// Filled once in the constructor; Service enumerates it again on every read.
        /// </summary>
        private readonly System.Collections.Generic.IEnumerable<LibraryInformation> _libraries;

        public AboutViewModel()
        {
            this._libraries = LibraryInformation.InformationList();
        }

        public string Copyright
        {
            get { return BuildSystem.Copyright; }
        }

        public string Version
        {
            get { return string.Format("{0}", BuildSystem.Version); }
        }

        public string VersionLabel
        {
            get { return Properties.Resources.version_label; }
        }

        public string ServiceLabel
        {
            get { return Properties.Resources.service_label; }
        }

        public string BuildDate
        {
            // Long weekday and month names with a two-digit day, written in the current culture's
            // names.
            get { return BuildSystem.TimestampLocal.ToString("dddd, MMMM dd, yyyy"); }
        }

        public string BuildDateLabel
        {
            get { return Properties.Resources.build_date_label; }
        }

        public string AllRightsReservedLabel
        {
            get { return Properties.Resources.all_rights_reserved; }
        }

        public new System.Version GetZalberaVersion()
        {
            return new System.Version(BuildSystem.Version);
        }

        public System.Version GetPeripheralVersion()
        {
            if (PeripheralWrapper.Version != null)
                return new System.Version(PeripheralWrapper.Version);

            return new System.Version("0.0.0.0");
        }

        public string Service
        {
            get
            {
                var builder = new StringBuilder();

                // Becomes true after the first entry, so newlines go only between lines and never
                // before the first. For example, two libraries and a peripheral version give "A
                // [1]\nB [2]\nPeripherals [3]".
                bool append = false;

                foreach (var library in this._libraries)
                {
                    if (append)
                    {
                        builder.Append("\n");
                    }

                    append = true;

                    builder.AppendFormat("{0} [{1}]", library.Service, library.Version);
                }
                 
                var version = PeripheralWrapper.Version;

                // An empty version string is skipped like a null one, so no Peripherals line
                // appears.
                if (!string.IsNullOrEmpty(version))
                {
                    if (append)
                    {
                        builder.Append("\n");
                    }

                    builder.AppendFormat("Peripherals [{0}]", version);
                }

                return builder.ToString();
            }
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            // Announces on the event aggregator that an in-menu action is happening whenever this
            // view loads.
            EventAggregator.Publish(new Events.SenderEvent
                (
                    Events.SenderActionType.InMenuAction
                ));
        }
    }
}
