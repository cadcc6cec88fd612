/*
 * Wraps a receiver endpoint for display and selection, and supplies comparers for ordering lists
 * of these wrappers. The endpoint is either an endpoint object passed in, a configured Device, or
 * a private user-entered placeholder that holds only a hostname and a last-connected time. Most
 * endpoint properties read straight through to the wrapped object, while ListType, IsRecent and
 * IsFavorite are stored on the view model and raise change notifications. The static Sort factory
 * picks a SortBy helper and wraps it in one object that serves both generic and non-generic sorts,
 * with AdjustSort applying the direction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using zalbera.app.configs;
using zalbera.utilities.controls;
using Crestron.Zalbera.Presentation.Core.Enums;
using Crestron.Zalbera.Presentation.Core.Interfaces;
using Crestron.Zalbera.Presentation.Core.Utilities;
using CSharp.Toolkit.Common;

namespace zalbera.services.properties
{
    [Export]
    public class ReceiverEndpointViewModel : ItemViewModel, IZalbeRaReceiverEndpoint_AM22, IZalbeRaReceiverEndpoint
    {

        #region Sorting
        /// <summary>
        /// FromFile has no case of its own in Sort, so it gets the default ordering: hostname, with
        /// file entries first.
        /// </summary>
        public enum SortOptions
        {
            FromFile,
            Hostname,
            Address,
            Version,
            Product,
            LastConnected
        }

        public enum SortDirection
        {
            Ascending,
            Descending
        }

        /// <summary>
        /// Adapts a delegate to both comparer interfaces. The non-generic overload casts its
        /// arguments, so sorting a collection that holds other types throws InvalidCastException.
        /// </summary>
        private class SortMethod : IComparer<ReceiverEndpointViewModel>, IComparer
        {
            public Func<ReceiverEndpointViewModel, ReceiverEndpointViewModel, int> Comparer { get; set; }
            public int Compare(ReceiverEndpointViewModel x, ReceiverEndpointViewModel y)
            {
                return Comparer(x, y);
            }

            public int Compare(object x, object y)
            {
                return Comparer((ReceiverEndpointViewModel) x, (ReceiverEndpointViewModel) y);
            }
        }

        /// <summary>
        /// Each comparer captures direction in its lambda, so a different direction needs a new
        /// comparer from this method. Hostname and the default case are identical: both group file
        /// entries ahead of the rest before comparing hostnames.
        /// </summary>
        public static IComparer Sort(SortOptions options, SortDirection direction)
        {
            switch (options)
            {
                case SortOptions.Hostname:
                    return new SortMethod {Comparer = (x, y) => SortByHostname(x, y, direction, true)};
                case SortOptions.Address:
                    return new SortMethod {Comparer = (x, y) => SortByAddress(x, y, direction)};
                case SortOptions.Version:
                    return new SortMethod { Comparer = (x, y) => SortByVersion(x, y, direction) };
                case SortOptions.Product:
                    return new SortMethod { Comparer = (x, y) => SortByProduct(x, y, direction) };
                case SortOptions.LastConnected:
                    return new SortMethod { Comparer = (x, y) => SortByConnectDate(x, y, direction) };
                default:
                    return new SortMethod { Comparer = (x, y) => SortByHostname(x, y, direction, true) };
            }
        }

        /// <summary>
        /// Ascending returns the raw comparison unchanged, whatever its magnitude. Descending
        /// collapses it to the opposite unit sign. For example, a comparison result of 1 becomes
        /// -1, and 0 stays 0.
        /// </summary>
        private static int AdjustSort(int value, SortDirection direction)
        {
            if (direction == SortDirection.Ascending)
                return value;
            if (value < 0)
                return 1;
            if (value > 0)
                return -1;
            return 0;
        }

        private static int SortByHostname(ReceiverEndpointViewModel x, ReceiverEndpointViewModel y, SortDirection direction, bool firstByFileOverDiscovered)
        {
            if (firstByFileOverDiscovered)
            {
                // The raw order puts non-file entries first. Flipping it with Descending,
                // regardless of the requested direction, means file entries always lead. Example:
                // x from file and y not gives 1, flipped to -1, so x sorts before y. Only when
                // both or neither are from file does the hostname comparison decide, in the
                // requested direction.
                int sort = (!x.IsFromFile && y.IsFromFile) ? -1 : ((x.IsFromFile && !y.IsFromFile) ? 1 : 0);
                sort = AdjustSort(sort, SortDirection.Descending);
                return sort != 0 ? sort : SortByHostname(x, y, direction);
            }

            return SortByHostname(x, y, direction);
        }

        private static int SortByHostname(ReceiverEndpointViewModel x, ReceiverEndpointViewModel y, SortDirection direction)
        {
            // The comparison is culture-sensitive, so the order can differ between machines with
            // different current cultures. A null hostname compares less than any string.
            var sort = String.Compare(x.Hostname, y.Hostname, StringComparison.CurrentCulture);
            return AdjustSort(sort, direction);
        }

        private static int SortByAddress(ReceiverEndpointViewModel x, ReceiverEndpointViewModel y, SortDirection direction)
        {
            // Addresses are ordered through VersionInfo's relational operators rather than as
            // text. A pair that is neither less nor greater counts as equal, and no tie-breaker
            // follows.
            var xAddress = new VersionInfo(x.Address);
            var yAddress = new VersionInfo(y.Address);
            int sort = xAddress < yAddress ? -1 : (xAddress > yAddress ? 1 : 0);
            return AdjustSort(sort, direction);
        }
        private static int SortByVersion(ReceiverEndpointViewModel x, ReceiverEndpointViewModel y, SortDirection direction)
        {
            // Uses the same scheme as the address sort, applied to the version strings.
            var version1 = new VersionInfo(x.Version);
            var version2 = new VersionInfo(y.Version);
            int sort = version1 < version2 ? -1 : (version1 > version2 ? 1 : 0);
            return AdjustSort(sort, direction);
        }
        private static int SortByProduct(ReceiverEndpointViewModel x, ReceiverEndpointViewModel y, SortDirection direction)
        {
            var sort = String.Compare(x.Product, y.Product, StringComparison.CurrentCulture);
            sort = AdjustSort(sort, direction);
            // Equal products fall back to hostname in the same direction, without the file-first
            // grouping.
            return sort != 0 ? sort : SortByHostname(x, y, direction);
        }
        private static int SortByConnectDate(ReceiverEndpointViewModel x, ReceiverEndpointViewModel y, SortDirection direction)
        {
            // DateTime.Compare compares ticks only, so values of different Kind are compared as if
            // they were in the same zone.
            var sort = DateTime.Compare(x.LastConnected, y.LastConnected);
            return AdjustSort(sort, direction);
        }
        #endregion

        #region Internal Classes
        /// <summary>
        /// Placeholder for a receiver typed in by the user. Only the hostname and LastConnected can
        /// vary, every other member returns a fixed value, and Service is null.
        /// </summary>
        private class UserEnteredReceiverEndpoint : IZalbeRaReceiverEndpoint_AM22, IZalbeRaReceiverEndpoint
        {
            private string _hostname;

            /// <summary>
            /// Hostname stays null until SetHostname is called.
            /// </summary>
            public UserEnteredReceiverEndpoint()
            {
            }

            /// <summary>
            /// Copies just the two mutable values; everything else is constant. The result is an
            /// independent equal copy that can be renamed without touching the source.
            /// </summary>
            public UserEnteredReceiverEndpoint(UserEnteredReceiverEndpoint userEndpoint)
            {
                _hostname = userEndpoint.Hostname;
                LastConnected = userEndpoint.LastConnected;
            }

            /// <summary>
            /// These three are get-only with no initializer, so they keep their default values; the
            /// view model tracks its own copies instead.
            /// </summary>
            public ConnectionState.CSRBStates ListType { get;  }

            public bool IsRecent { get; }

            public bool IsFavorite { get; }

            public IZalbeRaSender Service => null;

            public string Vendor => String.Empty;

            public string Product => Properties.Resources.AM22_User_Entered_Endpoint;

            public string Version => String.Empty;

            public string Hostname => _hostname;

            public string Address => Properties.Resources.user_entered;

            public string Code => String.Empty;

            public bool IsLoginRequired => false;

            public bool IsDiscovered => false;

            public bool IsAudioVolumeSupported => false;

            public bool IsRemoteAudioMuteSupported => false;

            public bool IsQuadLayoutSupported => false;

            public bool IsRemoteViewSupported => false;

            public bool IsProjectionLocked => false;

            public bool IsCanvasSupported => false;

            public bool IsWirelessConferencingSupported => false;

            public bool IsAutoPresentDisabled => false;

            public bool IsPersisted => false;

            public DateTime LastConnected { get; set; }

            public void SetHostname(string hostname)
            {
                _hostname = hostname;
            }

            public override string ToString()
            {
                var result = new System.Text.StringBuilder();
                bool first = false;
                // The first flag is passed by reference through every Append, so the chained calls
                // share one running state. LastConnected is printed only when it is later than
                // forty years before today, which leaves out the default DateTime.MinValue. The
                // "s" format gives the sortable yyyy-MM-ddTHH:mm:ss form.
                result
                    .Append("Endpoint.User").Append("[")
                    .Append(Hostname, ref first)
                    .Append(Address, ref first)
                    .Append(Code, ref first)
                    .Append(Vendor, ref first)
                    .Append(Product, ref first)
                    .Append(Version, ref first)
                    .Append(IsLoginRequired ? "login-required" : String.Empty, ref first)
                    .Append(IsDiscovered ? "discovered" : String.Empty, ref first)
                    .Append(IsAudioVolumeSupported ? "volume-supported" : String.Empty, ref first)
                    .Append(IsRemoteAudioMuteSupported ? "mute-supported" : String.Empty, ref first)
                    .Append(IsQuadLayoutSupported ? "quad-view-supported" : String.Empty, ref first)
                    .Append((LastConnected > DateTime.Today.AddYears(-40)) ? LastConnected.ToString("s") : String.Empty, ref first)
                    .Append("]");
                return result.ToString();
            }
        }

        /// <summary>
        /// Adapts a configured Device. Its Name, Address and Code map across directly, and its
        /// Source is exposed as Version, so the version sort orders by Source. LastConnected is
        /// held here, not on the Device.
        /// </summary>
        private class ConfigReceiverEndpoint : IZalbeRaReceiverEndpoint_AM22, IZalbeRaReceiverEndpoint
        {
            private readonly Device _device;
            /// <summary>
            /// The device is not null-checked here; a null device fails only when a mapped property
            /// is read.
            /// </summary>
            public ConfigReceiverEndpoint(Device device)
            {
                _device = device;
            }
            public ConnectionState.CSRBStates ListType { get; }

            public bool IsRecent { get; }

            public bool IsFavorite { get; }

            public IZalbeRaSender Service => null;

            public string Vendor => String.Empty;

            public string Product => String.Empty;

            public string Version => _device.Source;

            public string Hostname => _device.Name;

            public string Address => _device.Address;

            public string Code => _device.Code;

            public bool IsLoginRequired => false;

            public bool IsDiscovered => false;

            public bool IsAudioVolumeSupported => false;

            public bool IsRemoteAudioMuteSupported => false;

            public bool IsQuadLayoutSupported => false;

            public bool IsRemoteViewSupported => false;

            public bool IsProjectionLocked => false;

            public bool IsCanvasSupported => false;

            public bool IsWirelessConferencingSupported => false;

            public bool IsAutoPresentDisabled => false;

            public bool IsPersisted => false;

            public DateTime LastConnected { get; set; }

            public override string ToString()
            {
                var result = new System.Text.StringBuilder();
                bool first = false;
                result
                    .Append("Endpoint.Device").Append("[")
                    .Append(Hostname, ref first)
                    .Append(Address, ref first)
                    .Append(Code, ref first)
                    .Append(Vendor, ref first)
                    .Append(Product, ref first)
                    .Append(Version, ref first)
                    .Append(IsLoginRequired ? "login-required" : String.Empty, ref first)
                    .Append(IsDiscovered ? "discovered" : String.Empty, ref first)
                    .Append(IsAudioVolumeSupported ? "volume-supported" : String.Empty, ref first)
                    .Append(IsRemoteAudioMuteSupported ? "mute-supported" : String.Empty, ref first)
                    .Append(IsQuadLayoutSupported ? "quad-view-supported" : String.Empty, ref first)
                    .Append((LastConnected > DateTime.Today.AddYears(-40)) ? LastConnected.ToString("s") : String.Empty, ref first)
                    .Append("]");
                return result.ToString();
            }
        }
        #endregion

        #region Data
        /// <summary>
        /// Set once in a constructor. Every delegated property below reads through it, so it must
        /// not be null.
        /// </summary>
        readonly IZalbeRaReceiverEndpoint _endpoint;
        #endregion

        public IZalbeRaSender Service => _endpoint.Service;
        public bool IsAudioVolumeSupported => _endpoint.IsAudioVolumeSupported; 
        public bool IsRemoteAudioMuteSupported => _endpoint.IsRemoteAudioMuteSupported;
        public bool IsProjectionLocked => _endpoint.IsProjectionLocked;
        public bool IsCanvasSupported => _endpoint.IsCanvasSupported;
        public bool IsWirelessConferencingSupported => _endpoint.IsWirelessConferencingSupported;
        public bool IsAutoPresentDisabled => _endpoint.IsAutoPresentDisabled;
        public bool IsRemoteViewSupported => _endpoint.IsRemoteViewSupported;
        public bool IsPersisted => _endpoint.IsPersisted;
        public bool IsQuadLayoutSupported => _endpoint.IsQuadLayoutSupported;
        public IZalbeRaReceiverEndpoint Endpoint =>  _endpoint;

        /// <summary>
        /// ListType, IsRecent and IsFavorite live on the view model rather than the endpoint.
        /// Changing them raises a notification but never writes back to the wrapped endpoint.
        /// </summary>
        private ConnectionState.CSRBStates _listType;
        public ConnectionState.CSRBStates ListType
        {
            get => _listType;
            set
            {
                _listType = value;
                NotifyOfPropertyChange("ListType");
            }
        }

        private bool _isRecent;
        public bool IsRecent
        {
            get => _isRecent;
            set
            {
                _isRecent = value;
                NotifyOfPropertyChange("IsRecent");
            }
        }

        private bool _isFavorite;
        public bool IsFavorite
        {
            get => _isFavorite;
            set
            {
                _isFavorite = value;
                NotifyOfPropertyChange("IsFavorite");
            }
        }

        #region Implementation of IZalbeRaReceiverEndpoint
        public string Hostname => _endpoint.Hostname;

        public string Address => _endpoint.Address;

        public string Version => _endpoint.Version;

        public string Code => _endpoint.Code;

        public bool IsLoginRequired => _endpoint.IsLoginRequired;

        /// <summary>
        /// Alias of IsQuadLayoutSupported; both read the same endpoint flag.
        /// </summary>
        public bool IsQuadViewSupported => _endpoint.IsQuadLayoutSupported;

        public bool IsDiscovered => _endpoint.IsDiscovered;

        public string Vendor => _endpoint.Vendor;

        public string Product => _endpoint.Product;

        /// <summary>
        /// Unlike the three flags above, this setter writes through to the endpoint and raises no
        /// change notification. View models that share an endpoint therefore see each other's
        /// value.
        /// </summary>
        public DateTime LastConnected { get => _endpoint.LastConnected; set => _endpoint.LastConnected = value;  }
        #endregion

        public ReceiverEndpointViewModel ProxyEndpointViewModel { get; set; }
        /// <summary>
        /// Read by the hostname comparer to put file entries ahead of the rest.
        /// </summary>
        public bool IsFromFile { get; set; }
        /// <summary>
        /// Creates a user-entered endpoint whose hostname is null until SetHostname is called.
        /// </summary>
        public ReceiverEndpointViewModel()
        {
            _endpoint = new UserEnteredReceiverEndpoint();
        }

        /// <summary>
        /// Assigning through the property setters seeds the view model's copies of the flags and
        /// raises their notifications during construction.
        /// </summary>
        public ReceiverEndpointViewModel(IZalbeRaReceiverEndpoint_AM22 endpoint)
        {
            _endpoint = endpoint;
            ListType = endpoint.ListType;
            IsRecent = endpoint.IsRecent;
            IsFavorite = endpoint.IsFavorite;
        }

        /// <summary>
        /// Leaves ListType, IsRecent and IsFavorite at their defaults.
        /// </summary>
        public ReceiverEndpointViewModel(IZalbeRaReceiverEndpoint endpoint)
        {
            _endpoint = endpoint;
        }

        public ReceiverEndpointViewModel(Device device)
        {
            _endpoint = new ConfigReceiverEndpoint(device);
        }

        public ReceiverEndpointViewModel(ReceiverEndpointViewModel obj)
        {
            // A user-entered endpoint is cloned so that SetHostname on the copy leaves the source
            // unchanged. Other endpoints are shared by reference, so a LastConnected change
            // through either view model is seen by both.
            if (obj.Endpoint is UserEnteredReceiverEndpoint userEndpoint)
            {
                _endpoint = new UserEnteredReceiverEndpoint(userEndpoint);
            }
            else
            {
                _endpoint = obj.Endpoint;
            }

            // Only ListType and IsFavorite are carried over; IsRecent, IsFromFile and
            // ProxyEndpointViewModel start at their defaults.
            ListType = obj.ListType;
            IsFavorite = obj.IsFavorite;
        }

        public void SetHostname(string hostname)
        {
            // Endpoints not entered by the user have fixed hostnames, so the call returns with no
            // change and no notification.
            if (!(_endpoint is UserEnteredReceiverEndpoint userEndpoint))
            {
                return;
            }

            userEndpoint.SetHostname(hostname);
            NotifyOfPropertyChange("Hostname");
        }

        public override string ToString()
        {
            // Delegates to the endpoint, so the nested classes give their bracketed field summary
            // and other endpoints give their own text.
            return _endpoint.ToString();
        }
    }
}
