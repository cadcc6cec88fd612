/*
 * Runs the receiver-selection screen. It keeps three lists of receivers: discovered (plus
 * room-list file entries), recent, and favorite. It also filters and selects entries from the
 * search text and turns a connect gesture into a PresentationRequestEvent. Configure must run
 * first, because it creates the collections, their views and the Dispatcher they share. A search
 * goes Start, then ReloadTask queued on _work, then _sender.Discover, then ReloadComplete, then
 * ReloadCompleteTask back on _work, and finally UI updates posted through the dispatcher.
 * Room-list files are merged into the discovered collection through MergeDevices. Recent and
 * favorite lists are loaded from _index.Storage, and the suggestion index in _index.InMemory is
 * rebuilt from all three lists.
 */
using zalbera.app.configs;
using zalbera.app.index;
using zalbera.app.Settings;
using zalbera.dialogs.discover;
using zalbera.Events;
using zalbera.Navigation;
using zalbera.services.properties;
using zalbera.utilities;
using zalbera.utilities.controls.buttons;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using Crestron.Zalbera.Common;
using Crestron.Zalbera.Common.Impl;
using Crestron.Zalbera.Presentation.Core.Enums;
using Crestron.Zalbera.Presentation.Core.Interfaces;
using Crestron.Zalbera.Presentation.Core.Utilities.Threading;
using Crestron.Zalbera.Service;
using CSharp.Toolkit.Tasks;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ErrorCode = Crestron.Zalbera.Common.Interfaces.Canvas.ErrorCode;
using TaskCompleted = Crestron.Zalbera.Common.Interfaces.Canvas.TaskCompleted<Crestron.Zalbera.Service.ZalbeRaService,
    System.Collections.Generic.IEnumerable<Crestron.Zalbera.Presentation.Core.Interfaces.IZalbeRaReceiverEndpoint>>;
using TaskErrored = Crestron.Zalbera.Common.Interfaces.Canvas.TaskErrored<Crestron.Zalbera.Service.ZalbeRaService>;
using Logger = Crestron.Zalbera.Common.Impl.Logger;
namespace zalbera.ViewModels
{
    /// <summary>
    /// Exported for MEF composition. The property setters below rely on the base class helpers
    /// UpdateProperty and UpdateReference, which store the value and then either raise the named
    /// notification or call a callback with the old and new values.
    /// </summary>
    [Export]
    public class ConnectViewModel : ConductedViewModelBase
    {
        /// <summary>
        /// Log category passed as the first argument to every Logger call in this class.
        /// </summary>
        private static string Tag = "zalbera.discover";

        /// <summary>
        /// Background queue for all slow work: StartTask, ReloadTask, ReloadCompleteTask,
        /// LoadDeviceFileTask and OnOpenedDeviceListTask are queued here, off the UI thread.
        /// </summary>
        private readonly BackgroundTaskQueue _work = new BackgroundTaskQueue("task.discover.work");

        /// <summary>
        /// Recognizes typed text of the form present:host or present:host?code=value, matched
        /// case-insensitively and anchored at the start. For "present:room12?code=4321", hostname
        /// is "room12" and code is "4321". For "present:room12" the code group is empty, and
        /// Connect then passes an empty code.
        /// </summary>
        private static readonly Regex PresentExpression = new Regex(@"^present:(?<hostname>[^?]+)(\?code=(?<code>.*))?",
            RegexOptions.IgnoreCase);

        private string _inputSuggestion;

        /// <summary>
        /// Discovery service set in Configure; ReloadTask calls Discover through this field, not
        /// through the public Sender property.
        /// </summary>
        private ZalbeRaService _sender;

        /// <summary>
        /// Discovered receivers plus entries built from the room-list file; every item is cast to
        /// ReceiverEndpointViewModel. It may also hold the shared _userEnteredEndpointViewModel.
        /// </summary>
        private BindableUiCollectionEx<ScreenEx> _endpoints;

        /// <summary>
        /// Default collection view over _endpoints, which the list binds through EndpointsView.
        /// Configure sets a hostname-ascending CustomSort, and the sort popup replaces it.
        /// </summary>
        private ListCollectionView _endpointsView;

        /// <summary>
        /// Set when the list box loads and cleared when it unloads, so BringEndpointIntoView has
        /// nothing to scroll while the view is not shown.
        /// </summary>
        private ListBox _endpointsListBox;

        /// <summary>
        /// Receivers the user has connected to, filled from storage in PopulateRecentAndFavorite
        /// and extended by AddRecentEndpointIfNecessary.
        /// </summary>
        private BindableUiCollectionEx<ScreenEx> _endpointsRecent;

        private ListCollectionView _endpointsRecentView;

        /// <summary>
        /// Receivers marked as favorites. Entries are copies with ListType Favorites, separate from
        /// the matching discovered or recent item.
        /// </summary>
        private BindableUiCollectionEx<ScreenEx> _endpointsFavorite;

        private ListCollectionView _endpointsFavoriteView;

        /// <summary>
        /// Sort choices shown in the sort popup; while IsSortOpen is true, Up and Down move through
        /// this view instead of the receiver list.
        /// </summary>
        private BindableUiCollectionEx<DiscoverSortOptionsViewModel> _endpointsSort;

        private ListCollectionView _endpointsSortView;

        private SelectButtonViewModel _okButton;

        private SelectButtonViewModel _cancelButton;

        private string _input;

        private string _prompt = Properties.Resources.enter_receivers_address;

        /// <summary>
        /// Optional handler that Connect calls for a receiver that already carries a discovery
        /// Service, in place of publishing a presentation request.
        /// </summary>
        private readonly OnPresentEndpoint _presentEndpoint;

        private bool _enableInputPrompt = true;

        private bool _setCodeInputFocus;

        private bool _showCodePrompt;

        /// <summary>
        /// Debounce timer created by RefreshView and stopped and dropped by RefreshEndpoints; null
        /// when no refresh is pending.
        /// </summary>
        private DispatcherTimer _refreshViewTimer;

        /// <summary>
        /// Localized tooltip and label text exposed read-only for binding.
        /// </summary>
        public string ClearTextTooltip { get; } = Properties.Resources.tooltip_clear_text;
        public string RefreshTooltip { get; } = Properties.Resources.tooltip_refresh;
        public string RefreshingTooltip { get; } = Properties.Resources.tooltip_refreshing;
        public string SortReceiverListTooltip { get; } = Properties.Resources.tooltip_sort_receiver_list;
        public string SelectedLevel { get; } = Properties.Resources.selected;

        private ReceiverEndpointViewModel _selectedEndpoint;
        private ReceiverEndpointViewModel _selectedEndpointFavorite;
        private ReceiverEndpointViewModel _selectedEndpointRecent;
        /// <summary>
        /// One instance, created in the constructor and reused, that stands for whatever the user
        /// typed. When the text names a known receiver, its ProxyEndpointViewModel points at that
        /// receiver.
        /// </summary>
        private readonly ReceiverEndpointViewModel _userEnteredEndpointViewModel;
        /// <summary>
        /// Receiver that Connect last acted on; ReportSuccessfulConnection compares the connected
        /// address with it before adding it to Recent.
        /// </summary>
        private ReceiverEndpointViewModel _endpointViewModelPendingConnection;

        /// <summary>
        /// When true, Connect uses the typed text (through _userEnteredEndpointViewModel) instead
        /// of SelectedEndpoint. Return with non-empty input sets it; Connect and OnConnectClicked
        /// clear it.
        /// </summary>
        private bool _useUserEnteredEndpoint;
        /// <summary>
        /// True only for the duration of the Connect call made by OnConnectClicked;
        /// RefreshEndpoints leaves the view unrefreshed while it is set.
        /// </summary>
        private bool _connectSelectedByUser;
        private bool _allowFileDrop = true;
        private bool _canConnect;
        private bool _showSearching;
        private string _endpointsCount;

        private string _roomlistPath;
        private IList<Device> _roomlistDevices;

        /// <summary>
        /// Records a non-repeat Return or Escape key-down seen by this view. Key-up and the search
        /// box handler act only when the matching entry exists, and then remove it.
        /// </summary>
        private readonly Dictionary<Key, bool> _handledPress = new Dictionary<Key, bool>();

        /// <summary>
        /// Set to true under _syncInsertion around the bulk edits in ReloadCompleteTask and
        /// MergeDevicesTask, and reset in their finally blocks.
        /// </summary>
        private bool _insertingEndpoints;
        private readonly object _syncInsertion = new object();

        private bool _isSortOpen;
        /// <summary>
        /// Set when a click opens the sort popup, so that the mouse release of that same click does
        /// not close it again.
        /// </summary>
        private bool _ignoreFirstClick;

        private bool _showSelected;
        private double _sortPopupHorizontalOffset;
        /// <summary>
        /// Set for a DelayedSearch and cleared when a Search or OverrideSearch actually runs in
        /// ReloadTask.
        /// </summary>
        private bool _isSearchDelayed;
        private bool _hasSearched;

        private bool _moveInputSelectionToEnd;

        /// <summary>
        /// Index resolved from IoC. Storage holds persisted recent and favorite entries; InMemory
        /// serves search suggestions.
        /// </summary>
        private ZalbeRaIndex _index;

        /// <summary>
        /// Set by any non-Tab key in the search box and consumed by the next Input change, so
        /// suggestions are fetched once per keystroke.
        /// </summary>
        private bool _updateEndpointMatches;

        private bool _searchBoxHasFocus;
        /// <summary>
        /// Screen state enums bound by the view; each has a public property below that notifies on
        /// every set.
        /// </summary>
        private ConnectionState.CSRBStates _CSRBStates;
        private ConnectionState.CSDiscoveryStates _CSDiscoveryStates;
        private ConnectionState.CSRecentFavStates _CSRecentState;
        private ConnectionState.CSRecentFavStates _CSFavoriteState;
        /// <summary>
        /// Gate for discovery: TryExecute hands out a handle that must later go to Complete. When
        /// TryExecute fails, ReloadTask shows a busy toast instead of starting another discovery.
        /// </summary>
        private readonly CommandGuard _transportsGuard = new CommandGuard();
        private bool _canSuggestEndpoint;
        /// <summary>
        /// Suggestions for the search box, refreshed from GetSuggestedMatches in OnInputChanged.
        /// </summary>
        private IList<IZalbeRaReceiverEndpoint_AM22> _endpointMatches;

        /// <summary>
        /// Only the user-entered placeholder is created here. All collections are created in
        /// Configure, so members that use them must not run before it.
        /// </summary>
        public ConnectViewModel()
        {
            _userEnteredEndpointViewModel = new ReceiverEndpointViewModel();
        }

        /// <summary>
        /// Must be called before activation. It binds the collections to the given dispatcher,
        /// loads recent and favorite entries from storage, and seeds the suggestion index.
        /// </summary>
        internal void Configure(Dispatcher dispatcher, ZalbeRaService sender)
        {
            _sender = sender;
            _endpoints = new BindableUiCollectionEx<ScreenEx>(dispatcher);
            // The default view is fetched through dispatcher.Invoke, so the view is created on the
            // dispatcher's thread even when Configure is called from elsewhere.
            _endpointsView = dispatcher.Invoke(() => (ListCollectionView)CollectionViewSource.GetDefaultView(_endpoints));
            _endpointsView.CustomSort = ReceiverEndpointViewModel.Sort(ReceiverEndpointViewModel.SortOptions.Hostname, ReceiverEndpointViewModel.SortDirection.Ascending);
            // Changes of the current item in the discovered view drive selection, scrolling and
            // the count text through OnCurrentChanged.
            _endpointsView.CurrentChanged += OnCurrentChanged;

            _endpointsSort = new BindableUiCollectionEx<DiscoverSortOptionsViewModel>(dispatcher);
            _endpointsSortView = dispatcher.Invoke(() => (ListCollectionView)CollectionViewSource.GetDefaultView(_endpointsSort));
            _endpointsSortView.CurrentChanged += OnCurrentSortChanged;

            _endpointsRecent = new BindableUiCollectionEx<ScreenEx>(dispatcher);
            _endpointsRecentView = dispatcher.Invoke(() => (ListCollectionView)CollectionViewSource.GetDefaultView(_endpointsRecent));

            _endpointsFavorite = new BindableUiCollectionEx<ScreenEx>(dispatcher);
            _endpointsFavoriteView = dispatcher.Invoke(() => (ListCollectionView)CollectionViewSource.GetDefaultView(_endpointsFavorite));

            // The index is resolved only once; later Configure calls reuse it.
            if (_index == null)
            {
                _index = IoC.Get<ZalbeRaIndex>();
            }

            // Loads the persisted lists first; SaveInMemoryEndpoints then builds the suggestion
            // index from them, because the discovered list is still empty here.
            PopulateRecentAndFavorite();

            SaveInMemoryEndpoints();
        }

        /// <summary>
        /// The spinner must be resolved here before OnActivate reads Spinner.IsVisible. The
        /// argument-less InitializeUserEnteredEndpoint resets the typed-endpoint state.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            InitializeSpinner();
            InitializeUserEnteredEndpoint();
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // The search box gets focus only when no spinner is showing; SpinnerOnPropertyChanged
            // keeps this in step afterwards.
            SearchBoxHasFocus = !Spinner.IsVisible;
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            SearchBoxHasFocus = false;
        }

        /// <summary>
        /// Raises the change notification on every set, including when the value is unchanged.
        /// </summary>
        public bool SearchBoxHasFocus
        {
            get { return _searchBoxHasFocus; }
            set
            {
                _searchBoxHasFocus = value;
                NotifyOfPropertyChange(nameof(SearchBoxHasFocus));
            }
        }

        public ConnectionState.CSRecentFavStates CSRecentState
        {
            get { return _CSRecentState; }
            set
            {
                _CSRecentState = value;
                NotifyOfPropertyChange(nameof(CSRecentState));
            }
        }

        public ConnectionState.CSRecentFavStates CSFavoriteState
        {
            get { return _CSFavoriteState; }
            set
            {
                _CSFavoriteState = value;
                NotifyOfPropertyChange(nameof(CSFavoriteState));
            }
        }

        public ConnectionState.CSDiscoveryStates CSDiscoveryState
        {
            get { return _CSDiscoveryStates; }
            set
            {
                _CSDiscoveryStates = value;
                NotifyOfPropertyChange(nameof(CSDiscoveryState));
            }
        }

        public ConnectionState.CSRBStates ConnectScreenState
        {
            get { return _CSRBStates; }
            set
            {
                _CSRBStates = value;
                NotifyOfPropertyChange(nameof(ConnectScreenState));
            }
        }


        /// <summary>
        /// Taken from _endpoints, so it exists only after Configure.
        /// </summary>
        private Dispatcher Dispatcher
        {
            get { return _endpoints.Dispatcher; }
        }

        public ZalbeRaService Sender { get; set; }

        public SpinnerViewModel Spinner { get; set; }

        /// <summary>
        /// Exposes the discovered collection through its BindableCollectionEx base type.
        /// </summary>
        public BindableCollectionEx<ScreenEx> Endpoints
        {
            get { return _endpoints; }
        }

        public ListCollectionView EndpointsView
        {
            get { return _endpointsView; }
        }

        public ListCollectionView EndpointsRecentView
        {
            get { return _endpointsRecentView; }
        }

        public ListCollectionView EndpointsFavoriteView
        {
            get { return _endpointsFavoriteView; }
        }

        /// <summary>
        /// Plain auto-property with no change notification of its own. The three list-specific
        /// selection properties, OnCurrentChanged, Select and OnConnectClicked write it, and
        /// Connect reads it.
        /// </summary>
        public ReceiverEndpointViewModel SelectedEndpoint { get; set; }

        /// <summary>
        /// Selection in the discovered list; a change flows through ProcessSelectedEndpoint against
        /// _endpointsView.
        /// </summary>
        public ReceiverEndpointViewModel SelectedEndpointDiscovered
        {
            get { return _selectedEndpoint; }
            set
            {
                UpdateReference(ref _selectedEndpoint, value, OnSelectedEndpointDiscoveredChanged);
            }
        }

        private void OnSelectedEndpointDiscoveredChanged(ReceiverEndpointViewModel old, ReceiverEndpointViewModel @new)
        {
            ProcessSelectedEndpoint(old, @new, _endpointsView);
            NotifyOfPropertyChange(nameof(SelectedEndpoint));
        }

        /// <summary>
        /// Selection in the Recent list, handled like the discovered one but against
        /// _endpointsRecentView.
        /// </summary>
        public ReceiverEndpointViewModel SelectedEndpointRecent
        {
            get { return _selectedEndpointRecent; }
            set
            {
                UpdateReference(ref _selectedEndpointRecent, value, OnSelectedEndpointRecentChanged);
            }
        }

        private void OnSelectedEndpointRecentChanged(ReceiverEndpointViewModel old, ReceiverEndpointViewModel @new)
        {

            ProcessSelectedEndpoint(old, @new, _endpointsRecentView);
            NotifyOfPropertyChange(nameof(SelectedEndpointRecent));
        }

        /// <summary>
        /// Selection in the Favorites list, handled against _endpointsFavoriteView.
        /// </summary>
        public ReceiverEndpointViewModel SelectedEndpointFavorite
        {
            get { return _selectedEndpointFavorite; }
            set
            {
                UpdateReference(ref _selectedEndpointFavorite, value, OnSelectedEndpointFavoriteChanged);
            }
        }

        private void OnSelectedEndpointFavoriteChanged(ReceiverEndpointViewModel old, ReceiverEndpointViewModel @new)
        {
            ProcessSelectedEndpoint(old, @new, _endpointsFavoriteView);
            NotifyOfPropertyChange(nameof(SelectedEndpointFavorite));
        }

        /// <summary>
        /// Moves the IsSelected flag from the old item to the new one and makes the new item
        /// SelectedEndpoint. A null new value only clears the old flag and leaves SelectedEndpoint
        /// as it was.
        /// </summary>
        private void ProcessSelectedEndpoint(ReceiverEndpointViewModel old, ReceiverEndpointViewModel @new, ListCollectionView endpointsView)
        {
            if (old != null)
            {
                old.IsSelected = false;
            }
            if (@new != null)
            {
                @new.IsSelected = true;
                SelectedEndpoint = @new;
                // IndexOf is -1 when the item is not in this view, so the current position moves
                // only for an item actually in it. Moving the discovered view also fires
                // OnCurrentChanged.
                int index = endpointsView.IndexOf(@new);
                if (index != endpointsView.CurrentPosition && index >= 0 && index < endpointsView.Count)
                {
                    endpointsView.MoveCurrentToPosition(index);
                }
            }
        }

        public ListCollectionView EndpointsSortView
        {
            get { return _endpointsSortView; }
        }

        public SelectButtonViewModel OkButton
        {
            get { return _okButton; }
            set { UpdateReference(ref _okButton, value, nameof(OkButton)); }
        }

        public SelectButtonViewModel CancelButton
        {
            get { return _cancelButton; }
            set { UpdateReference(ref _cancelButton, value, nameof(CancelButton)); }
        }

        public string Prompt
        {
            get { return _prompt; }
            set { UpdateProperty(ref _prompt, value, nameof(Prompt)); }
        }

        /// <summary>
        /// Each change updates the user-entered endpoint and may refresh suggestions; see
        /// OnInputChanged.
        /// </summary>
        public string Input
        {
            get { return _input; }
            set { UpdateProperty(ref _input, value, OnInputChanged); }
        }

        /// <summary>
        /// Re-points _userEnteredEndpointViewModel at the new text. Suggestions are fetched only
        /// when a key press has armed _updateEndpointMatches and the text is not blank.
        /// </summary>
        private void OnInputChanged(string old, string @new)
        {
            NotifyOfPropertyChange(nameof(Input));
            InitializeUserEnteredEndpoint(@new);
            if (_updateEndpointMatches && !string.IsNullOrWhiteSpace(@new))
            {
                // The flag is cleared before querying, so programmatic Input changes made later
                // (clearing the box, picking a suggestion) do not query again until another key is
                // pressed.
                _updateEndpointMatches = false;
                EndpointMatches = new List<IZalbeRaReceiverEndpoint_AM22>(GetSuggestedMatches(@new));
            }
        }

        public bool MoveInputSelectionToEnd
        {
            get { return _moveInputSelectionToEnd; }
            set { UpdateProperty(ref _moveInputSelectionToEnd, value, nameof(MoveInputSelectionToEnd)); }
        }

        public bool IsSortOpen
        {
            get { return _isSortOpen; }
            set { UpdateProperty(ref _isSortOpen, value, nameof(IsSortOpen)); }
        }

        public double SortPopupHorizontalOffset
        {
            get { return _sortPopupHorizontalOffset; }
            set { UpdateProperty(ref _sortPopupHorizontalOffset, value, nameof(SortPopupHorizontalOffset)); }
        }

        /// <summary>
        /// True when the discovered view has two or more items; it raises no change notification of
        /// its own.
        /// </summary>
        public bool CanSort
        {
            get { return _endpointsView != null && _endpointsView.Count > 1; }
        }

        public bool SetCodeInputFocus
        {
            get { return _setCodeInputFocus; }
            set { UpdateProperty(ref _setCodeInputFocus, value, nameof(SetCodeInputFocus)); }
        }
        public bool ShowCodePrompt
        {
            get { return _showCodePrompt; }
            set { UpdateProperty(ref _showCodePrompt, value, nameof(ShowCodePrompt)); }
        }

        public bool EnableInputPrompt
        {
            get { return _enableInputPrompt; }
            set { UpdateProperty(ref _enableInputPrompt, value, nameof(EnableInputPrompt)); }
        }

        public string EndpointsCount
        {
            get { return _endpointsCount; }
            set { UpdateProperty(ref _endpointsCount, value, nameof(EndpointsCount)); }
        }

        public bool ShowSelected
        {
            get { return _showSelected; }
            set { UpdateProperty(ref _showSelected, value, nameof(ShowSelected)); }
        }
        
        /// <summary>
        /// The setter's callback also notifies IsSearching and IsNotSearching, which are derived
        /// from this value.
        /// </summary>
        public bool ShowSearching
        {
            get { return _showSearching; }
            set { UpdateProperty(ref _showSearching, value, OnShowSearchingChanged); }
        }

        public bool IsSearching
        {
            get { return ShowSearching; }
        }

        public bool IsNotSearching
        {
            get { return !ShowSearching; }
        }

        public bool HasSearched
        {
            get { return _hasSearched; }
            set { UpdateProperty(ref _hasSearched, value, nameof(HasSearched)); }
        }

        /// <summary>
        /// Turned off by Connect and back on after a search completes or a non-Tab key is typed.
        /// </summary>
        public bool CanSuggestEndpoint
        {
            get { return _canSuggestEndpoint; }
            set { UpdateProperty(ref _canSuggestEndpoint, value, OnCanSuggestEndpointChanged); }
        }

        private void OnCanSuggestEndpointChanged(bool arg1, bool arg2)
        {
            NotifyOfPropertyChange(nameof(CanSuggestEndpoint));
        }

        private void OnShowSearchingChanged(bool old, bool @new)
        {
            NotifyOfPropertyChange(nameof(ShowSearching));
            NotifyOfPropertyChange(nameof(IsSearching));
            NotifyOfPropertyChange(nameof(IsNotSearching));
        }

        public string RoomlistPath
        {
            get { return _roomlistPath; }
            set { UpdateProperty(ref _roomlistPath, value, nameof(RoomlistPath)); }
        }

        public IList<Device> RoomlistDevices
        {
            get { return _roomlistDevices; }
            set { UpdateReference(ref _roomlistDevices, value, nameof(RoomlistDevices)); }
        }

        public bool AllowFileDrop
        {
            get { return _allowFileDrop; }
            set { UpdateProperty(ref _allowFileDrop, value, nameof(AllowFileDrop)); }
        }

        public string Title
        {
            get { return Properties.Resources.connect; }
        }

        private void OnCurrentSortChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Scrolls the first selected item into view. ScrollIntoView is queued on the list box's
        /// dispatcher rather than run inline, and nothing happens when no list box is loaded or
        /// nothing is selected.
        /// </summary>
        private void BringEndpointIntoView()
        {
            if (_endpointsListBox == null || _endpointsListBox.SelectedItems.Count == 0)
            {
                return;
            }

            object selected = _endpointsListBox.SelectedItems.Cast<object>().FirstOrDefault();

            if (selected == null)
            {
                return;
            }

            _endpointsListBox.Dispatcher.BeginInvoke((Action)(() => { _endpointsListBox.ScrollIntoView(selected); }));
        }

        public void OnEndpointsListBoxLoaded(ListBox sender, RoutedEventArgs e)
        {
            _endpointsListBox = sender;
        }

        public void OnEndpointsListBoxUnloaded(ListBox sender, RoutedEventArgs e)
        {
            _endpointsListBox = null;
        }

        private void RemoveUserEnteredEndpoint()
        {
            _endpoints.Remove(_userEnteredEndpointViewModel);
        }

        /// <summary>
        /// When the view has items but its current position is before the first or past the last,
        /// the selection is re-initialized later on the dispatcher. Example: pressing Up at
        /// position 0 moves current to -1, so InitializeSelectedEndpoint reselects.
        /// SelectedEndpoint still takes the current item at once, which is null in that case.
        /// </summary>
        private void OnCurrentChanged(object sender, EventArgs args)
        {
            if (_endpointsView.Count > 0)
            {
                if (_endpointsView.CurrentPosition < 0 || _endpointsView.CurrentPosition >= _endpointsView.Count)
                {
                    Dispatcher.BeginInvoke((Action)(() => { InitializeSelectedEndpoint(); }));
                }
            }
            SelectedEndpoint = _endpointsView.CurrentItem as ReceiverEndpointViewModel;
            BringEndpointIntoView();
            UpdateEndpointsCount();
        }

        /// <summary>
        /// Builds the status line from the view count and the total collection count. Example: 3
        /// visible out of 5 gives showing_one_of_receivers with 3 and 5. If the user-entered entry
        /// is in a collection of 4, the text is user_entered_matches_none_of_the_receivers with 3.
        /// While a search runs, the text is only "refreshing".
        /// </summary>
        private void UpdateEndpointsCount()
        {
            if (ShowSearching)
            {
                EndpointsCount = Properties.Resources.refreshing;
                return;
            }
            
            int count = _endpointsView.Count;
            int total = _endpoints.Count;

            // Discovery state follows the total collection, not the filtered view, so an input
            // that hides every entry still reports Discovered.
            if (total > 0)
            {
                CSDiscoveryState = ConnectionState.CSDiscoveryStates.Discovered;
            }
            else
            {
                CSDiscoveryState = ConnectionState.CSDiscoveryStates.NotDiscovered;
            }

            // The user-entered placeholder counts in both totals, which is why its cases subtract
            // one from the total.
            bool containsUserEntered = _endpoints.Contains(_userEnteredEndpointViewModel);
            switch (count)
            {
                case 0:
                    EndpointsCount = Properties.Resources.no_receivers;
                    return;
                case 1:
                    if (containsUserEntered)
                    {
                        EndpointsCount = total > 1
                            ? string.Format(Properties.Resources.user_entered_matches_none_of_the_receivers, total - 1)
                            : Properties.Resources.showing_user_entered_receiver;
                        return;
                    }
                    EndpointsCount = (count == total) ? Properties.Resources.showing_1_receiver : string.Format(Properties.Resources.showing_1_of_receivers, total);
                    return;
                default:
                    if (containsUserEntered)
                    {
                        EndpointsCount = total > 1
                            ? string.Format(Properties.Resources.user_entered_matches_none_of_the_receivers, total - 1)
                            : Properties.Resources.showing_user_entered_receiver;
                        return;
                    }
                    EndpointsCount = (count == total) ? string.Format(Properties.Resources.showing_receivers, count) : string.Format(Properties.Resources.showing_one_of_receivers, count, total);
                    return;
            }
        }

        /// <summary>
        /// Items present in both the removed and added sets keep their IsSelected flag. The OK
        /// button is enabled only while at least one item is added by this change.
        /// </summary>
        public void OnEndpoints_SelectionChanged(ListBox source, SelectionChangedEventArgs args)
        {
            List<ReceiverEndpointViewModel> removed = args.RemovedItems != null ? args.RemovedItems.Cast<ReceiverEndpointViewModel>().ToList() : new List<ReceiverEndpointViewModel>();
            List<ReceiverEndpointViewModel> added = args.AddedItems != null ? args.AddedItems.Cast<ReceiverEndpointViewModel>().ToList() : new List<ReceiverEndpointViewModel>();

            foreach (ReceiverEndpointViewModel each in removed.Except(added))
            {
                each.IsSelected = false;
            }

            bool isEndpointSelected = false;
            foreach (ReceiverEndpointViewModel each in added)
            {
                each.IsSelected = true;
                isEndpointSelected = true;
            }
            ShowSelected = isEndpointSelected;

            if (_okButton != null)
            {
                _okButton.IsEnabled = isEndpointSelected;
            }

            // Scrolling is posted to the dispatcher so it runs after the list has applied the new
            // selection.
            Dispatcher.BeginInvoke((Action)BringEndpointIntoView);
        }

        /// <summary>
        /// Ties the typed text to a known receiver when possible. It matches a hostname ignoring
        /// case in the current culture, or an address compared exactly. Example: typing "lobby"
        /// while Recent holds "Lobby" sets the proxy to that entry. Unknown text becomes the
        /// placeholder's own hostname.
        /// </summary>
        private void InitializeUserEnteredEndpoint(string userInput = null)
        {
            if (!string.IsNullOrWhiteSpace(userInput))
            {
                _useUserEnteredEndpoint = true;
                // GetAllEndPointViewModels lists discovered, then recent, then favorite entries,
                // so a discovered receiver wins when the same name appears in several lists.
                ReceiverEndpointViewModel equivalentEndpointViewModel = GetAllEndPointViewModels().FirstOrDefault(vm =>
                    vm.Hostname.Equals(userInput, StringComparison.CurrentCultureIgnoreCase) || vm.Address == userInput);

                if (equivalentEndpointViewModel != null)
                {
                    _userEnteredEndpointViewModel.ProxyEndpointViewModel = equivalentEndpointViewModel;
                    return;
                }

                _userEnteredEndpointViewModel.SetHostname(userInput);
                _userEnteredEndpointViewModel.ProxyEndpointViewModel = null;
                return;
            }

            // Blank or null input turns off the typed-endpoint path and drops any proxy.
            _useUserEnteredEndpoint = false;
            _userEnteredEndpointViewModel.ProxyEndpointViewModel = null;
        }

        /// <summary>
        /// Picks the first visible entry matching the input through Filter. If none matches or the
        /// input is blank, it moves the view to position 0 and uses that item. It does nothing when
        /// the collection is empty.
        /// </summary>
        private void InitializeSelectedEndpoint()
        {
            if (_endpoints.Count == 0)
            {
                return;
            }

            ReceiverEndpointViewModel alreadySelected = null;

            string input = Input;
            if (!string.IsNullOrWhiteSpace(input))
            {
                alreadySelected = EndpointsView.Cast<ReceiverEndpointViewModel>().FirstOrDefault(x => Filter(x, input));
            }

            if (alreadySelected == null)
            {
                _endpointsView.MoveCurrentToPosition(0);
                alreadySelected = _endpointsView.CurrentItem as ReceiverEndpointViewModel;
            }

            if (alreadySelected != null)
            {
                alreadySelected.IsSelected = true;
            }
            SelectedEndpoint = alreadySelected;

            BringEndpointIntoView();
        }

        public void OnRefreshClicked()
        {
            Start(Option.Search);
        }

        /// <summary>
        /// The receiver of the current presentation is gone: search again, so the list drops it.
        /// </summary>
        public void AlertViaDisconnect()
        {
            OnRefreshClicked();
        }

        /// <summary>
        /// Applies a room-list path and device list, then queues StartTask. With auto discovery
        /// off, every option except OverrideSearch becomes NoSearch. Example: Search with auto
        /// discovery off runs NoSearch, which in StartTask only reloads the room-list file, and
        /// only when a path is set.
        /// </summary>
        public void Start(string roomListPath, IList<Device> devices, Option option)
        {
            CSDiscoveryState = ConnectionState.CSDiscoveryStates.InProgress;
            if (!string.IsNullOrEmpty(roomListPath))
            {
                RoomlistPath = roomListPath;
                // Devices are merged only when both a path and a non-empty list are given;
                // otherwise RoomlistDevices is left unchanged.
                if (devices != null && devices.Count > 0)
                {
                    IList<Device> old = RoomlistDevices;
                    RoomlistDevices = devices;
                    MergeDevices(old, devices); 
                }
            }

            if (IoC.Get<Settings>().IsAutoDiscoveryEnabled)
            {
                CSDiscoveryState = ConnectionState.CSDiscoveryStates.InProgress;
                _work.Queue((Action<Option>)StartTask, option);
            }
            else
            {
                _work.Queue((Action<Option>)StartTask, option == Option.OverrideSearch ? option : Option.NoSearch);
            }

        }

        /// <summary>
        /// When there is no room-list file, only an explicit search goes on. A delayed search is
        /// flagged for later, and the discovery state is set from the current list.
        /// </summary>
        private void StartTask(Option option)
        {
            if (string.IsNullOrWhiteSpace(RoomlistPath) && (option != Option.Search && option != Option.OverrideSearch))
            {
                CSDiscoveryState = _endpoints.Count > 0 ? ConnectionState.CSDiscoveryStates.Discovered : ConnectionState.CSDiscoveryStates.NotDiscovered;
                if (option == Option.DelayedSearch)
                {
                    _isSearchDelayed = true; 
                }
                return;
            }

            // Reached with a room-list path or an explicit search; Start(Option) marks searching
            // and queues ReloadTask.
            Start(option);
        }

        /// <summary>
        /// Shows the searching state, tries to preselect the entry matching Address, and queues
        /// ReloadTask with the same option.
        /// </summary>
        public void Start(Option option = Option.Search)
        {
            Logger.Log.Info(Tag, "search.start");
            if (option == Option.DelayedSearch)
            {
                _isSearchDelayed = true;
            }
           
            ShowSearching = true;
            // Select matches against the view as it is before the reload, and only sets
            // SelectedEndpoint.
            Select(Address);
            _work.Queue((Action<Option>)ReloadTask, option);
        }

        /// <summary>
        /// Runs one reload on the work queue. Search and OverrideSearch clear the list and start
        /// discovery with the configured scan time and retries. Other options go straight to
        /// ReloadComplete with no discovered receivers, so only the room-list file contributes. Any
        /// exception still ends in ReloadComplete, so the searching state and spinner are cleared.
        /// </summary>
        private void ReloadTask(Option option)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            // start anchors the minimum display time checked in ReloadCompleteTask; searching
            // marks when processing began and is used for the elapsed time logged there.
            TimeSpan start = stopWatch.Elapsed;
            TimeSpan searching = start;

            try
            {
                Logger.Log.Info(Tag, "search.reload");
                if (option == Option.Search || option == Option.OverrideSearch)
                {
                    _isSearchDelayed = false;
                    ShowSpinner(Properties.Resources.AM22_Title_Searching);
                }
                else if (option == Option.OpenRoomList)
                {
                    ShowSpinner(Properties.Resources.AM22_Title_Opening);
                }

                searching = stopWatch.Elapsed;
                if (option == Option.Search || option == Option.OverrideSearch)
                {
                    long handle;
                    // The list is emptied before discovery, so results replace the previous set
                    // rather than adding to it.
                    _endpoints.Clear();
                    HasSearched = false;
                    if (_transportsGuard.TryExecute(out handle))
                    {
                        try
                        {
                            Settings settings = IoC.Get<Settings>();
                            // Both callbacks lead to ReloadComplete with the same handle. The
                            // error callback passes an empty view-model array, which picks the
                            // view-model overload, so HasSearched stays false after a failed
                            // discovery.
                            _sender.Discover(
                                        settings.DiscoverScanTime,
                                        settings.DiscoverRetry,
                                        (s, e) => ReloadComplete(handle, stopWatch, start, searching, e, option),
                                        (s, c, m) => ReloadComplete(handle, stopWatch, start, searching, new ReceiverEndpointViewModel[] { }, option)
                                );
                        }
                        catch (Exception)
                        {
                            // Releases the handle taken by TryExecute before rethrowing; the outer
                            // catch then completes with a fresh handle from Execute.
                            _transportsGuard.Complete(handle);
                            throw;
                        }
                        // Published after Discover returns, which may be before results arrive
                        // through the callback.
                        EventAggregator.Publish(new SenderEvent(SenderActionType.Discovering));

                    }
                    else
                    {
                        EventAggregator.Publish(new ToastEvent("toast.connect", Properties.Resources.busy));
                    }
                }
                else
                {
                    // Non-search options take a handle through Execute, so ReloadCompleteTask can
                    // release it in its finally block as in the search path.
                    ReloadComplete(_transportsGuard.Execute(), stopWatch, start, searching, new ReceiverEndpointViewModel[] { }, option);
                }
            }
            catch (Exception)
            {
                ReloadComplete(_transportsGuard.Execute(), stopWatch, start, searching, new ReceiverEndpointViewModel[] { }, option);
            }
        }

        /// <summary>
        /// Storage is cleared and rewritten in full, Recent first and then Favorites. When both
        /// lists are empty, the stored data is cleared.
        /// </summary>
        public void SaveRecentAndFavorite()
        {
            if (_endpointsRecent != null && _endpointsFavorite != null)
            {
                ZalbeRaPersistedIndex storage = _index.Storage;

                if (storage != null)
                {
                    storage.Clear();

                    for (int i = 0; i < _endpointsRecent.Count; i++)
                    {
                        // Each entry keeps its ListType, which PopulateRecentAndFavorite later
                        // reads to put it back into Recent or Favorites.
                        storage.Save((IZalbeRaReceiverEndpoint_AM22)_endpointsRecent[i]);
                    }
                    for (int i = 0; i < _endpointsFavorite.Count; i++)
                    {
                        storage.Save((IZalbeRaReceiverEndpoint_AM22)_endpointsFavorite[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the suggestion index in full. Recent entries go first, then favorites, then
        /// discovered entries that are on neither list. Duplicates are then removed keeping the
        /// first, so a receiver that is both recent and favorite stays as its Recent copy. The
        /// AmIOn checks go through FindIndex and can drop stale entries from those lists.
        /// </summary>
        public void SaveInMemoryEndpoints()
        {
            ZalbeRaInMemoryIndex save = _index.InMemory;
            save.Clear();
            // A detached working collection, created without a dispatcher, used only to assemble
            // the list handed to the index.
            BindableUiCollectionEx<ScreenEx> everything = new BindableUiCollectionEx<ScreenEx>();
            everything.AddRange(_endpointsRecent);
            everything.AddRange(_endpointsFavorite);
            foreach (ScreenEx item in _endpoints)
            {
                ReceiverEndpointViewModel viewModel = (ReceiverEndpointViewModel)item;
                if (!(AmIOnRecentList(viewModel) || AmIOnFavoriteList(viewModel)))
                {
                    everything.Add(item);
                }
            }
            RemoveDuplicates(everything);
            
            IEnumerable<IZalbeRaReceiverEndpoint_AM22> newList = everything.Cast<IZalbeRaReceiverEndpoint_AM22>();
            save.Save(newList);
        }
        /// <summary>
        /// Delegates matching of the typed text to the in-memory index that SaveInMemoryEndpoints
        /// maintains.
        /// </summary>
        public IEnumerable<IZalbeRaReceiverEndpoint_AM22> GetSuggestedMatches(string text)
        {
            return _index.InMemory.Endpoints(text);
        }

        /// <summary>
        /// Sorts persisted entries into Recent or Favorites by their ListType and ignores any other
        /// type. A null result from storage leaves both lists empty. States only move to Populated
        /// here; a list that is still empty keeps its current state.
        /// </summary>
        private void PopulateRecentAndFavorite()
        {
            IEnumerable<IZalbeRaReceiverEndpoint_AM22> persistedMru = _index.Storage.Endpoints_AM22();
            if (persistedMru != null)
            {
                foreach (IZalbeRaReceiverEndpoint_AM22 persistedEndpoint in persistedMru)
                {
                    if(persistedEndpoint.ListType == ConnectionState.CSRBStates.Recent)
                    {
                        _endpointsRecent.Add(new ReceiverEndpointViewModel(persistedEndpoint));
                    }
                    else if (persistedEndpoint.ListType == ConnectionState.CSRBStates.Favorites)
                    {
                        _endpointsFavorite.Add(new ReceiverEndpointViewModel(persistedEndpoint));
                    }
                }
            }

            if(_endpointsRecent.Count > 0)
            {
                CSRecentState = ConnectionState.CSRecentFavStates.Populated;
            }
            if (_endpointsFavorite.Count > 0)
            {
                CSFavoriteState = ConnectionState.CSRecentFavStates.Populated;
            }

        }

        /// <summary>
        /// Returns the address when it is not blank, else the hostname, else null.
        /// </summary>
        private string ResolveAddressOrHostName(IZalbeRaReceiverEndpoint_AM22 endpoint)
        {
            if (!string.IsNullOrWhiteSpace(endpoint.Address))
            {
                return endpoint.Address;
            }
            if (!string.IsNullOrWhiteSpace(endpoint.Hostname))
            {
                return endpoint.Hostname;
            }
            return null;
        }

        /// <summary>
        /// Entry name that Start tries to preselect in the list before reloading.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Materializes the discovered endpoints once, logs each one, marks HasSearched and wraps
        /// each endpoint in a view model before queuing processing.
        /// </summary>
        private void ReloadComplete(long handle, Stopwatch stopwatch, TimeSpan start, TimeSpan searching, IEnumerable<IZalbeRaReceiverEndpoint> endpoints, Option option)
        {
            List<IZalbeRaReceiverEndpoint> endpointList = endpoints.ToList();
            foreach (IZalbeRaReceiverEndpoint e in endpointList)
            {
                Logger.Log.Info(Tag, "search.reload.complete  {0}", e);
            }

            HasSearched = true;
            ReloadComplete(handle, stopwatch, start, searching, endpointList.Select(e => new ReceiverEndpointViewModel(e)).ToList(), option); 
        }

        /// <summary>
        /// Re-queues the result onto _work, so processing runs on the work queue rather than on the
        /// thread that delivered the discovery callback.
        /// </summary>
        private void ReloadComplete(long handle, Stopwatch stopwatch, TimeSpan start, TimeSpan searching, IEnumerable<ReceiverEndpointViewModel> endpoints, Option option)
        {
            _work.Queue((Action<long, Stopwatch, TimeSpan, TimeSpan, IEnumerable<ReceiverEndpointViewModel>, Option>)ReloadCompleteTask,
                handle, stopwatch, start, searching, endpoints, option);
        }

        /// <summary>
        /// Fills the discovered collection with discovery results first and room-list entries
        /// second. It tags each entry with its Favorite and Recent status, removes duplicates
        /// keeping the earlier (discovered) copy, refreshes suggestions and schedules selection.
        /// The finally block always releases the guard handle and ends the searching state, even
        /// when processing throws.
        /// </summary>
        private void ReloadCompleteTask(long handle, Stopwatch stopwatch, TimeSpan start, TimeSpan searching, IEnumerable<ReceiverEndpointViewModel> endpoints, Option option)
        {
            try
            {
                Logger.Log.Info(Tag, "search.reload.complete  PROCESS  elapsed= {0}", stopwatch.Elapsed - searching);

                lock (_syncInsertion)
                {
                    _insertingEndpoints = true;
                }
                foreach (ReceiverEndpointViewModel endpoint in endpoints)
                {
                    // Both lookups go through FindIndex, which may drop a stale same-name entry
                    // with a different address from Favorites or Recent.
                    endpoint.IsFavorite = AmIOnFavoriteList(endpoint);
                    endpoint.IsRecent = AmIOnRecentList(endpoint);
                    _endpoints.Add(endpoint);
                }
                // ReloadDeviceFile is lazy, so the room-list file is opened here, on the work
                // queue, as the loop enumerates it.
                foreach (ReceiverEndpointViewModel endpoint in ReloadDeviceFile())
                {
                    endpoint.IsFavorite = AmIOnFavoriteList(endpoint);
                    endpoint.IsRecent = AmIOnRecentList(endpoint);
                    _endpoints.Add(endpoint);
                }
                // The user-entered placeholder is dropped only when real entries exist; with it as
                // the sole entry it stays visible.
                if (_endpoints.Count > 1)
                {
                    _endpoints.Remove(_userEnteredEndpointViewModel); 
                }
                RemoveDuplicates(_endpoints);
                SaveInMemoryEndpoints();

                // Selection is posted to the dispatcher because it moves the current position of a
                // UI-bound view.
                Dispatcher.BeginInvoke((Action)InitializeSelectedEndpoint);
            }
            finally
            {
                _transportsGuard.Complete(handle);
                lock (_syncInsertion)
                {
                    _insertingEndpoints = false;
                }

                // Keeps the searching state visible for at least 1.5 s from start, sleeping in 150
                // ms steps. Example: if processing ends at 0.4 s, eight sleeps follow and the loop
                // exits at about 1.6 s.
                while (stopwatch.Elapsed - start < TimeSpan.FromSeconds(1.5))
                {
                    Thread.Sleep(TimeSpan.FromMilliseconds(150));
                }
                
                stopwatch.Stop();
                // Cleared before UpdateEndpointsCount runs on the dispatcher, so the count text
                // shows the result rather than "refreshing".
                ShowSearching = false;

                Dispatcher.BeginInvoke((Action)RefreshEndpoints);
                Dispatcher.BeginInvoke((Action)UpdateEndpointsCount);

                HideSpinner();
                CanSuggestEndpoint = true;

                // The option is passed along so the matching finished event is published after the
                // list has been refreshed.
                Dispatcher.BeginInvoke((Action<Option>)UpdateDiscoveredState, option);
            }
        }

        /// <summary>
        /// Sets the discovery state from the collection and publishes FinishedDiscovering for the
        /// search options or FinishedOpening for a room-list open. NoSearch publishes nothing, and
        /// any other value throws ArgumentOutOfRangeException.
        /// </summary>
        private void UpdateDiscoveredState(Option option = Option.Search)
        {
            CSDiscoveryState = _endpoints.Count > 0 ? ConnectionState.CSDiscoveryStates.Discovered : ConnectionState.CSDiscoveryStates.NotDiscovered;
            switch (option)
            {
                case Option.OverrideSearch:
                case Option.Search:
                case Option.DelayedSearch:
                    EventAggregator.Publish(new SenderEvent(SenderActionType.FinishedDiscovering));
                    break;
                case Option.OpenRoomList:
                    EventAggregator.Publish(new SenderEvent(SenderActionType.FinishedOpening));
                    break;
                case Option.NoSearch:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(option), option, null);
            }
        }

        /// <summary>
        /// Queues the file load on the work queue; the path and device list change only when the
        /// task runs.
        /// </summary>
        public void LoadDeviceFile(string filename)
        {
            _work.Queue((Action<string>)LoadDeviceFileTask, filename);
        }

        /// <summary>
        /// Records the path and reads the file. An invalid path yields an empty device list, so
        /// MergeDevices removes every file entry that the previous list had added.
        /// </summary>
        public void LoadDeviceFileTask(string filename)
        {
            RoomlistPath = filename;
            IList<Device> old = RoomlistDevices;

            if (!Devices.ValidatePath(filename))
            {
                Logger.Log.Error(Tag, "device.file.load  invalid file  filename= {0}", filename);
                RoomlistDevices = new Device[] { };
            }
            else
            {
                RoomlistDevices = Devices.Open(filename, null, OnOpenDeviceListFailed); 
            }

            MergeDevices(old, RoomlistDevices);
        }

        /// <summary>
        /// Lazy sequence: it yields nothing when no path is set or the path fails validation.
        /// Otherwise it re-reads the file, updates RoomlistDevices as a side effect and yields one
        /// file entry per device.
        /// </summary>
        private IEnumerable<ReceiverEndpointViewModel> ReloadDeviceFile()
        {
            string filename = _roomlistPath;
            if (filename == null)
            {
            }
            else if (!Devices.ValidatePath(filename))
            {
                Logger.Log.Error(Tag, "device.file.reload  invalid file  filename= {0}", filename);
            }
            else
            {
                RoomlistDevices = Devices.Open(filename, null, OnOpenDeviceListFailed);

                foreach (ReceiverEndpointViewModel endpoint in ReloadDeviceEndpoints(RoomlistDevices))
                {
                    yield return endpoint;
                }
            }
        }

        /// <summary>
        /// Failure callback for Devices.Open; it logs the path and message only.
        /// </summary>
        private void OnOpenDeviceListFailed(string path, string message)
        {
            Logger.Log.Error(Tag, "device.list-file.failed  filename= {0}  message= {1}", path, message);
        }

        /// <summary>
        /// Wraps each device in a view model flagged IsFromFile; the Select is deferred until
        /// enumerated.
        /// </summary>
        private IEnumerable<ReceiverEndpointViewModel> ReloadDeviceEndpoints(IEnumerable<Device> devices)
        {
            return devices.Select(x => new ReceiverEndpointViewModel(x) { IsFromFile = true });
        }

        /// <summary>
        /// This is the grouping key for duplicate removal and list lookup. The hostname counts,
        /// and the address stands in for a blank hostname. Only a receiver with neither maps to 0.
        /// String hash codes can also collide, so two different hostnames may end up in the same
        /// group.
        /// </summary>
        private static int UniqueDeviceId(ReceiverEndpointViewModel endpoint)
        {
            string address = endpoint.Address;
            string hostname = endpoint.Hostname;
            if (string.IsNullOrWhiteSpace(endpoint.Hostname))
            {
                return string.IsNullOrWhiteSpace(address) ? 0 : address.GetHashCode();
            }

            return endpoint.Hostname.GetHashCode();
        }

        /// <summary>
        /// Combines the hash codes of Name and Address with a bitwise OR; a blank part contributes
        /// 0.
        /// </summary>
        private static int DeviceHasher(Device device)
        {
            return (string.IsNullOrWhiteSpace(device.Name) ? 0 : device.Name.GetHashCode()) | (string.IsNullOrWhiteSpace(device.Address) ? 0 : device.Address.GetHashCode());
        }

        /// <summary>
        /// Ties a list entry to a room-list device. Discovered entries never match, so removing a
        /// device from the file never removes a discovered receiver. Hostname and address are
        /// compared against the device's name and address in both directions, ignoring case, and
        /// blank entry fields are skipped.
        /// </summary>
        private static bool IsMatched(ReceiverEndpointViewModel model, Device device)
        {
            if (model.IsDiscovered)
            {
                return false;
            }

            return
                (!string.IsNullOrWhiteSpace(model.Hostname) && string.Equals(model.Hostname, device.Name, StringComparison.InvariantCultureIgnoreCase)) ||
                (!string.IsNullOrWhiteSpace(model.Address) && string.Equals(model.Address, device.Address, StringComparison.InvariantCultureIgnoreCase)) ||
                (!string.IsNullOrWhiteSpace(model.Hostname) && string.Equals(model.Hostname, device.Address, StringComparison.InvariantCultureIgnoreCase)) ||
                (!string.IsNullOrWhiteSpace(model.Address) && string.Equals(model.Address, device.Name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Two devices match if any of their names and addresses, compared crosswise and ignoring
        /// case, are equal. string.Equals treats two nulls as equal, so two devices that both lack
        /// a Name also match.
        /// </summary>
        private static bool IsMatched(Device lhs, Device rhs)
        {
            return
                    string.Equals(lhs.Name, rhs.Name, StringComparison.InvariantCultureIgnoreCase) ||
                    string.Equals(lhs.Address, rhs.Address, StringComparison.InvariantCultureIgnoreCase) ||
                    string.Equals(lhs.Name, rhs.Address, StringComparison.InvariantCultureIgnoreCase) ||
                    string.Equals(lhs.Address, rhs.Name, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Nothing is done when the same list instance is passed again. Otherwise both lists are
        /// copied and the merge is posted to the dispatcher at Send priority.
        /// </summary>
        private void MergeDevices(IList<Device> old, IList<Device> @new)
        {
            if (!ReferenceEquals(old, @new))
            {
                Dispatcher.BeginInvoke((Action)(() => MergeDevicesTask(old != null ? old.ToList() : new List<Device>(), @new != null ? @new.ToList() : new List<Device>())), DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// Example: old {A, B} and new {B, C} remove the non-discovered entries matching A and add
        /// C as a file entry, while B is left alone. Afterwards the view is refreshed, and
        /// UpdateDiscoveredState runs with its default Search option, so it publishes
        /// FinishedDiscovering.
        /// </summary>
        private void MergeDevicesTask(List<Device> old, List<Device> @new)
        {
            EqualityComparerMethod<Device> comparer = new EqualityComparerMethod<Device>
            {
                Comparer = IsMatched,
                Hasher = DeviceHasher
            };
            IEnumerable<Device> removed = old.Except(@new, comparer);

            // ToList fixes the removal set before the collection is changed below.
            IEnumerable<ReceiverEndpointViewModel> remove = _endpoints.Cast<ReceiverEndpointViewModel>().Where(x => removed.Any(y => IsMatched(x, y))).ToList();
            IEnumerable<ReceiverEndpointViewModel> add = @new.Except(old, comparer).Select(x => new ReceiverEndpointViewModel(x)).ToList();

            foreach (ReceiverEndpointViewModel endpoint in add)
            {
                endpoint.IsFromFile = true;
            }
            lock (_syncInsertion)
            {
                _insertingEndpoints = true;
            }
            try
            {
                _endpoints.RemoveRange(remove);
                _endpoints.AddRange(add);
                RemoveDuplicates(_endpoints);
            }
            finally
            {
                lock (_syncInsertion)
                {
                    _insertingEndpoints = false;
                }
            }
            RefreshEndpoints();
            UpdateDiscoveredState();
        }

        /// <summary>
        /// Groups entries by UniqueDeviceId and keeps the first of each group in collection order.
        /// Example: "lobby" and "LOBBY" hash differently and both stay. All entries with neither
        /// hostname nor address share id 0, so only the first of those survives.
        /// </summary>
        private void RemoveDuplicates(BindableUiCollectionEx<ScreenEx> endpoints)
        {
            IEnumerable<IGrouping<int, ReceiverEndpointViewModel>> filtered = 
                endpoints.Cast<ReceiverEndpointViewModel>().GroupBy(UniqueDeviceId).Where(group => group.Count() > 1);

            BindableUiCollectionEx<ScreenEx> removed = new BindableUiCollectionEx<ScreenEx>();
            foreach (IGrouping<int, ReceiverEndpointViewModel> group in filtered)
            {
                IEnumerable<ReceiverEndpointViewModel> remove = group.Skip(1);
                removed.AddRange(remove);
            }
            endpoints.RemoveRange(removed);
        }

        /// <summary>
        /// The clear is posted to the dispatcher rather than done inline.
        /// </summary>
        public void OnClearInputClicked()
        {
            Dispatcher.BeginInvoke((Action)(() => { Input = string.Empty; }));
        }

        /// <summary>
        /// Sets SelectedEndpoint to the first visible entry matching the input. It changes neither
        /// IsSelected nor the view's current item, and blank input or no match leaves the selection
        /// unchanged.
        /// </summary>
        private void Select(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return;
            }

            ReceiverEndpointViewModel visible = EndpointsView.Cast<ReceiverEndpointViewModel>().FirstOrDefault(x => Filter(x, input));
            if (visible != null)
            {
                SelectedEndpoint = visible;
            }
        }

        /// <summary>
        /// Order is discovered, recent, favorite; InitializeUserEnteredEndpoint relies on it when
        /// it takes the first match.
        /// </summary>
        private IList<ReceiverEndpointViewModel> GetAllEndPointViewModels()
        {
            List<ReceiverEndpointViewModel> endpoints = new List<ReceiverEndpointViewModel>();
            endpoints.AddRange(_endpoints.Cast<ReceiverEndpointViewModel>());
            endpoints.AddRange(_endpointsRecent.Cast<ReceiverEndpointViewModel>());
            endpoints.AddRange(_endpointsFavorite.Cast<ReceiverEndpointViewModel>());
            return endpoints;
        }

        /// <summary>
        /// Debounces view refreshes: this timer constructor starts the timer right away. Stop then
        /// Start resets the interval, so the refresh fires 350 ms after the latest call at
        /// ApplicationIdle priority.
        /// </summary>
        private void RefreshView()
        {
            if (_refreshViewTimer == null)
            {
                _refreshViewTimer = new DispatcherTimer(
                    TimeSpan.FromMilliseconds(350),
                    DispatcherPriority.ApplicationIdle,
                    (s, a) => RefreshEndpoints(),
                    Dispatcher
                );
            }
            _refreshViewTimer.Stop();
            _refreshViewTimer.Start();
        }

        /// <summary>
        /// Cancels any pending debounce, then counts the entries matching the input. When the
        /// user-entered placeholder is present and fewer than two entries match, the view is left
        /// as is. The view is refreshed only when its count differs from the match count or it
        /// shows an entry outside the matches, and never during a click-initiated connect.
        /// </summary>
        private void RefreshEndpoints()
        {
            if (_refreshViewTimer != null)
            {
                _refreshViewTimer.Stop();
                _refreshViewTimer = null;
            }

            IList<ScreenEx> filtered = _endpoints.Where(Filter).ToList();
            int filteredCount = filtered.Count;

            if (_endpoints.Contains(_userEnteredEndpointViewModel) && filteredCount < 2)
            {
                return;
            }

            int count = _endpointsView.Count;
            if (!_connectSelectedByUser)
            {
                if (filteredCount != count || _endpointsView.Cast<ScreenEx>().Except(filtered).Any())
                {
                    _endpointsView.Refresh();
                }
            }
        }

        /// <summary>
        /// Blank input matches everything; otherwise the input is trimmed before matching. Example:
        /// " lob " matches "Lobby-Main".
        /// </summary>
        private bool Filter(object o)
        {
            string input = Input;
            if (string.IsNullOrWhiteSpace(input))
            {
                return true;
            }

            return Filter((ReceiverEndpointViewModel) o, input.Trim());
        }

        /// <summary>
        /// Hostname matching is a case-insensitive substring test in the current UI culture.
        /// Address matching is a case-sensitive Contains.
        /// </summary>
        private bool Filter(ReceiverEndpointViewModel endpoint, string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return true;
            }

            return CultureInfo.CurrentUICulture.CompareInfo.IndexOf(endpoint.Hostname, input, CompareOptions.IgnoreCase) >= 0 ||
                   endpoint.Address.Contains(input);
        }

        public IList<IZalbeRaReceiverEndpoint_AM22> EndpointMatches
        {
            get { return _endpointMatches; }
            set
            {
                _endpointMatches = value;
                NotifyOfPropertyChange(nameof(EndpointMatches));
            }
        }

        public delegate void OnPresentEndpoint(ConnectViewModel discover, IZalbeRaReceiverEndpoint endpoint);

        /// <summary>
        /// Reload modes; the switch in UpdateDiscoveredState maps each one to its finished event.
        /// </summary>
        public enum Option
        {
            NoSearch,
            Search,
            DelayedSearch,
            OpenRoomList,
            OverrideSearch,

            // Name the shell uses when auto discovery is on
            AutoOnRoomlist = Search
        }

        /// <summary>
        /// Any mouse release closes an open sort popup, except the release belonging to the click
        /// that opened it.
        /// </summary>
        public void OnMouseReleased(MouseButtonEventArgs args)
        {
            bool ignore = _ignoreFirstClick;
            _ignoreFirstClick = false;
            if (ignore)
            {
                return;
            }

            if (IsSortOpen)
            {
                IsSortOpen = false;
            }
        }

        /// <summary>
        /// Items in both the removed and added sets keep their flag. Each added option replaces the
        /// list's CustomSort, so with several added the last one wins.
        /// </summary>
        public void OnEndpointsSortSelectionChanged(ListBox source, SelectionChangedEventArgs args)
        {
            List<DiscoverSortOptionsViewModel> removed = args.RemovedItems != null ? args.RemovedItems.Cast<DiscoverSortOptionsViewModel>().ToList() : new List<DiscoverSortOptionsViewModel>();
            List<DiscoverSortOptionsViewModel> added = args.AddedItems != null ? args.AddedItems.Cast<DiscoverSortOptionsViewModel>().ToList() : new List<DiscoverSortOptionsViewModel>();
            foreach (DiscoverSortOptionsViewModel each in removed.Except(added))
            {
                each.IsSelected = false;
            }

            foreach (DiscoverSortOptionsViewModel each in added)
            {
                each.IsSelected = true;
                _endpointsView.CustomSort = ReceiverEndpointViewModel.Sort(each.Sort, each.Direction);
            }
        }

        /// <summary>
        /// Marks the opening click so that its mouse release does not close the popup at once.
        /// </summary>
        public void OnSortListClicked()
        {
            if (!IsSortOpen)
            {
                _ignoreFirstClick = true;
            }
            IsSortOpen = !IsSortOpen;
        }

        public void ProcessPreviewKeyDown(KeyEventArgs keyEventArgs)
        {
            OnKeyPressed(keyEventArgs);
        }

        /// <summary>
        /// Return and Escape are only recorded here; the action happens on key-up or in the search
        /// box handler. Arrow moves are posted at Background priority. Down stops at the last item,
        /// while Up at the first item moves current to -1, which OnCurrentChanged then resolves.
        /// </summary>
        public void OnKeyPressed(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    if (e.IsRepeat)
                    {
                        break;
                    }

                    _handledPress[e.Key] = true;
                    break;
                case Key.Escape:
                    if (e.IsRepeat)
                    {
                        break;
                    }

                    _handledPress[e.Key] = true;
                    break;
                case Key.Up:
                    if (IsSortOpen)
                    {
                        Execute.Dispatch(DispatcherPriority.Background, (Action)(() => _endpointsSortView.MoveCurrentToPrevious()));
                    }
                    else
                    {
                        Execute.Dispatch(DispatcherPriority.Background, (Action)(() => _endpointsView.MoveCurrentToPrevious()));
                    }
                    return;
                case Key.Down:
                    if (IsSortOpen)
                    {
                        Execute.Dispatch(DispatcherPriority.Background, (Action)(() =>
                        {
                            if (_endpointsSortView.Count > 0 && _endpointsSortView.CurrentPosition != (_endpointsSortView.Count - 1))
                            {
                                _endpointsSortView.MoveCurrentToNext();
                            }
                        }));
                    }
                    else
                    {
                        Execute.Dispatch(DispatcherPriority.Background, (Action)(() =>
                            {
                                if (_endpointsView.Count > 0 && _endpointsView.CurrentPosition != (_endpointsView.Count - 1))
                                {
                                    _endpointsView.MoveCurrentToNext();
                                }
                            }));
                    }
                    return;
                case Key.F5:
                    OnRefreshClicked();
                    e.Handled = true;
                    return;
                default:
                    break;
            }
        }

        /// <summary>
        /// Return marks the typed text for connecting when it is not empty. Tab leaves the
        /// suggestion list as it is, and any other key arms a suggestion refresh for the next Input
        /// change.
        /// </summary>
        public void SearchTextBox_OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    if (!string.IsNullOrEmpty(Input))
                    {
                        _useUserEnteredEndpoint = true;
                    }

                    // Connect only fires if this window also saw the Return key go down. A Return
                    // carried over from another window does not trigger a connect. The press is
                    // taken here, so its key-up (OnKeyReleased) doesn't connect a second time.
                    if (!IsSortOpen && _handledPress.Remove(e.Key))
                    {
                        Execute.Dispatch(DispatcherPriority.ApplicationIdle, (Action)Connect);
                    }
                    // Marked handled in every case, so Return does not reach other handlers of the
                    // search box.
                    e.Handled = true;
                    break;
                case Key.Tab:
                    _updateEndpointMatches = false;
                    break;
                default:
                    _updateEndpointMatches = true;
                    CanSuggestEndpoint = true;
                    break;
            }
        }

        /// <summary>
        /// Picking a suggestion connects at once, posted at ApplicationIdle so the chosen text can
        /// reach Input first.
        /// </summary>
        public void SearchTextBox_OnItemSelected(object sender, RoutedEventArgs e)
        {
            Execute.Dispatch(DispatcherPriority.ApplicationIdle, (Action)Connect);
        }

        /// <summary>
        /// Acts only on presses recorded by OnKeyPressed. Return connects unless the sort popup is
        /// open; Escape closes the popup or else clears the input. Every key is forgotten
        /// afterwards, so a later key-up without a key-down does nothing.
        /// </summary>
        public void OnKeyReleased(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    if (!IsSortOpen && _handledPress.ContainsKey(e.Key))
                    {
                        Execute.Dispatch(DispatcherPriority.ApplicationIdle, (Action)Connect);
                    }
                    break;
                case Key.Escape:
                    if (IsSortOpen)
                    {
                        IsSortOpen = false;
                    }
                    else if (_handledPress.ContainsKey(e.Key))
                    {
                        Execute.Dispatch(DispatcherPriority.ApplicationIdle, (Action)OnCancelClicked);
                    }
                    break;
                case Key.Up:
                    break;
                case Key.Down:
                    break;
            }

            _handledPress.Remove(e.Key);
        }

        /// <summary>
        /// Removes the matching entry from Recent only, rebuilds suggestions and marks Recent
        /// unpopulated when it becomes empty. The storage is not written here.
        /// </summary>
        public void OnRemoveClicked(ReceiverEndpointViewModel viewModel)
        {
            Logger.Log.Info(Tag, "OnRemoveClicked viewModel={0}", viewModel);
            int index = FindIndex(_endpointsRecent, viewModel);
            if (index >= 0)
            {
                _endpointsRecent.RemoveAt(index);
                SaveInMemoryEndpoints();
                if (_endpointsRecent.Count == 0)
                {
                    CSRecentState = ConnectionState.CSRecentFavStates.UnPopulated;
                }
            }
        }

        /// <summary>
        /// Reads viewModel.IsFavorite as the state to apply. For an item not on the Favorites list,
        /// a Favorites copy is added or removed to match it. The flag is then copied to the same
        /// receiver's entries in the other lists. Unfavoriting an item on the Favorites list also
        /// removes it there.
        /// </summary>
        public void OnIsFavoriteClicked(ReceiverEndpointViewModel viewModel)
        {
            Logger.Log.Info(Tag, "OnIsFavoriteClicked viewModel={0}", viewModel);
            if (viewModel.ListType != ConnectionState.CSRBStates.Favorites)
            {
                if (FindIndex(_endpointsFavorite, viewModel) < 0 && viewModel.IsFavorite)
                {
                    ReceiverEndpointViewModel temp = new ReceiverEndpointViewModel(viewModel);
                    temp.ListType = ConnectionState.CSRBStates.Favorites;
                    _endpointsFavorite.Add(temp);
                    if (_endpointsFavorite.Count == 1)
                    {
                        CSFavoriteState = ConnectionState.CSRecentFavStates.Populated;
                    }
                }
                if (!viewModel.IsFavorite)
                {
                    int favListIndex = FindIndex(_endpointsFavorite, viewModel);
                    if (favListIndex >= 0)
                    {
                        _endpointsFavorite.RemoveAt(favListIndex);
                        if (_endpointsFavorite.Count == 0)
                        {
                            CSFavoriteState = ConnectionState.CSRecentFavStates.UnPopulated;
                        }
                    }
                }
            }

            // Searched by id and exact address without any removal, unlike FindIndex, which the
            // next two lookups use.
            int discoveredListIndex = _endpoints.Cast<ReceiverEndpointViewModel>().ToList().FindIndex(x => UniqueDeviceId(x) == UniqueDeviceId(viewModel) && x.Address == viewModel.Address);
            // These indexes are taken after the add or remove above, so they reflect the updated
            // lists.
            int recentListIndex = FindIndex(_endpointsRecent, viewModel);
            int favoriteListIndex = FindIndex(_endpointsFavorite, viewModel);
            
            Logger.Log.Info(Tag, "OnIsFavoriteClicked idxDiscovery={0} idxRecent={1} idxFavorites={2}", discoveredListIndex, recentListIndex, favoriteListIndex);
            
            switch (viewModel.ListType)
            {
                case ConnectionState.CSRBStates.Discovered:
                    if (recentListIndex >= 0)
                    {
                        ((ReceiverEndpointViewModel)_endpointsRecent[recentListIndex]).IsFavorite = viewModel.IsFavorite;
                    }
                    if (favoriteListIndex >= 0)
                    {
                        ((ReceiverEndpointViewModel)_endpointsFavorite[favoriteListIndex]).IsFavorite = viewModel.IsFavorite;
                    }
                    break;
                case ConnectionState.CSRBStates.Favorites:
                    if (!viewModel.IsFavorite)
                    {
                        if (recentListIndex >= 0)
                        {
                            ((ReceiverEndpointViewModel)_endpointsRecent[recentListIndex]).IsFavorite = viewModel.IsFavorite;
                        }
                        if (discoveredListIndex >= 0)
                        {
                            ((ReceiverEndpointViewModel)_endpoints[discoveredListIndex]).IsFavorite = viewModel.IsFavorite;
                        }
                        if (favoriteListIndex >= 0)
                        {
                            _endpointsFavorite.RemoveAt(favoriteListIndex);
                            if (_endpointsFavorite.Count == 0)
                            {
                                CSFavoriteState = ConnectionState.CSRecentFavStates.UnPopulated;
                            }
                        }
                    }
                    break;
                case ConnectionState.CSRBStates.Recent:
                    if (discoveredListIndex >= 0)
                    {
                        ((ReceiverEndpointViewModel)_endpoints[discoveredListIndex]).IsFavorite = viewModel.IsFavorite;
                    }
                    if (favoriteListIndex >= 0)
                    {
                        ((ReceiverEndpointViewModel)_endpointsFavorite[favoriteListIndex]).IsFavorite = viewModel.IsFavorite;
                    }
                    break;
                default:
                    break;
            }
            SaveInMemoryEndpoints();
        }

        /// <summary>
        /// A click on a row connects to that row, overriding any typed text; the flag around
        /// Connect keeps RefreshEndpoints from refreshing the view during it.
        /// </summary>
        public void OnConnectClicked(ReceiverEndpointViewModel viewModel)
        {
            _useUserEnteredEndpoint = false;
            if (SelectedEndpoint != viewModel)
            {
                SelectedEndpoint = viewModel;
            }

            _connectSelectedByUser = true;
            Connect();
            _connectSelectedByUser = false;
        }

        /// <summary>
        /// Chooses the target from the typed text or the selection, shows a spinner and hands it
        /// on. When the address is the user-entered placeholder text, the hostname is sent as the
        /// address. A "present:host?code=…" address publishes the parsed host and code instead.
        /// With nothing chosen, it does nothing.
        /// </summary>
        public void Connect()
        {
            Logger.Log.Info(Tag, "connect");
            // Suggestions stay hidden from the connect until the next search completes or the user
            // types again.
            CanSuggestEndpoint = false;
            // Brings the view up to date first, before the target is chosen.
            RefreshEndpoints();

            ReceiverEndpointViewModel endpoint = null;
            string address = null;

            if (_useUserEnteredEndpoint)
            {
                _useUserEnteredEndpoint = false;
                // Re-reads Input at connect time, so text changed since the key press is what
                // counts.
                InitializeUserEnteredEndpoint(Input);

                if (_userEnteredEndpointViewModel.ProxyEndpointViewModel != null)
                {
                    endpoint = _userEnteredEndpointViewModel.ProxyEndpointViewModel;
                    address = endpoint.Address == Properties.Resources.AM22_User_Entered_Endpoint ? endpoint.Hostname : endpoint.Address;
                }
                else
                {
                    endpoint = _userEnteredEndpointViewModel;
                    address = endpoint.Hostname;
                }
            }
            else if (SelectedEndpoint != null)
            {
                endpoint = SelectedEndpoint;
                if (endpoint.Address == Properties.Resources.AM22_User_Entered_Endpoint)
                {
                    address = endpoint.Hostname;
                }
                else
                {
                    // An entry with a blank address falls back to its hostname.
                    address = string.IsNullOrWhiteSpace(endpoint.Address) ? endpoint.Hostname : endpoint.Address;
                }
            }

            if (endpoint != null)
            {
                // Remembered so that a later ReportSuccessfulConnection can add this entry to
                // Recent.
                _endpointViewModelPendingConnection = endpoint;

                ShowSpinner(Properties.Resources.AM22_Enter_Code_Busy + ' ' + address);

                MatchCollection matches = PresentExpression.Matches(address);
                if (matches.Count == 0)
                {
                    IZalbeRaReceiverEndpoint senderEndpoint = endpoint.Endpoint;
                    // The handler path needs a discovered endpoint with a Service; otherwise a
                    // presentation request is published with the entry's code and login flag.
                    if (_presentEndpoint != null && senderEndpoint?.Service != null)
                    {
                        Logger.Log.Info(Tag, "connect  DISCOVERED  endpoint= {0}", endpoint);
                        _presentEndpoint(this, senderEndpoint);
                        return;
                    }

                    Logger.Log.Info(Tag, "connect  SELECTED  endpoint= {0}", endpoint);

                    PublishPresentationRequest(endpoint.Hostname, address, endpoint.Code, endpoint.IsLoginRequired);
                }
                else
                {
                    Logger.Log.Info(Tag, "connect  URL  {0}", address);

                    Match match = matches[0];
                    Group hostName = match.Groups["hostname"];
                    Group code = match.Groups["code"];

                    // A URL connect uses the parsed host as both hostname and address and never
                    // asks for login.
                    PublishPresentationRequest(hostName.Value, hostName.Value, code.Value, false);
                }
            }
        }

        /// <summary>
        /// Adds the pending entry to Recent when the connected address equals the pending
        /// endpoint's address. A user-entered entry also qualifies when its hostname equals that
        /// address. Any other connection leaves the pending entry in place.
        /// </summary>
        public void ReportSuccessfulConnection(IZalbeRaReceiverEndpoint senderEndpoint)
        {
            if (_endpointViewModelPendingConnection == null)
            {
                return;
            }

            if (_endpointViewModelPendingConnection.Endpoint.Address == senderEndpoint.Address ||
                (_endpointViewModelPendingConnection.Address == Properties.Resources.AM22_User_Entered_Endpoint &&
                _endpointViewModelPendingConnection.Hostname == senderEndpoint.Address))
            {
                AddRecentEndpointIfNecessary(_endpointViewModelPendingConnection);
                _endpointViewModelPendingConnection = null;
            }
        }

        /// <summary>
        /// Adds a copy flagged Recent with ListType Recent, so the entry in the other lists is
        /// untouched; a receiver already found by FindIndex is not added twice.
        /// </summary>
        private void AddRecentEndpointIfNecessary(ReceiverEndpointViewModel viewModel)
        {
            if (FindIndex(_endpointsRecent, viewModel) < 0)
            {
                Logger.Log.Info(Tag, "OnConnectClicked adding  endpoint= {0} to recent", viewModel);

                ReceiverEndpointViewModel temp = new ReceiverEndpointViewModel(viewModel);
                temp.ListType = ConnectionState.CSRBStates.Recent;
                temp.IsRecent = true;
                _endpointsRecent.Add(temp);
                if (_endpointsRecent.Count == 1)
                {
                    CSRecentState = ConnectionState.CSRecentFavStates.Populated;
                }
            }
        }

        /// <summary>
        /// Removing the handler before adding it keeps a repeated initialize from subscribing
        /// twice.
        /// </summary>
        private void InitializeSpinner()
        {
            Spinner = IoC.Get<SpinnerViewModel>();
            Spinner.PropertyChanged -= SpinnerOnPropertyChanged;
            Spinner.PropertyChanged += SpinnerOnPropertyChanged;
        }

        /// <summary>
        /// Spinner changes are posted to the dispatcher because callers such as ReloadTask run on
        /// the work queue.
        /// </summary>
        private void ShowSpinner(string message)
        {
            Dispatcher.BeginInvoke((Action)(() =>
                {
                    Spinner.Message = message;
                    Spinner.IsVisible = true;
                }));
        }

        private void HideSpinner()
        {
            Dispatcher.BeginInvoke((Action)(() =>
                {
                    Spinner.IsVisible = false;
                }));
        }

        /// <summary>
        /// Looks for a receiver in the list by its UniqueDeviceId. This method has a side
        /// effect: when the first entry with the same hash has a different Address, that entry is
        /// removed from the list and -1 is returned. That makes a call such as AmIOnRecentList drop
        /// a stale copy of a receiver whose address has changed. Callers must not rely on the list
        /// keeping its count across a call.
        /// </summary>
        private int FindIndex(BindableUiCollectionEx<ScreenEx> list, ReceiverEndpointViewModel viewModel)
        {
            int index = -1;
            // A receiver whose hostname is null or whitespace is identified by its address.
            int id = UniqueDeviceId(viewModel);
            for (int i = 0; i < list.Count; i++)
            {
                if (id == UniqueDeviceId((ReceiverEndpointViewModel)list[i]))
                {
                    if (viewModel.Address != ((ReceiverEndpointViewModel)list[i]).Address)
                    {
                        list.Remove(list[i]);
                        break;
                    }
                    else
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }
        
        /// <summary>
        /// Goes through FindIndex, so the check can drop a stale entry with the same id but a
        /// different address.
        /// </summary>
        private bool AmIOnRecentList(ReceiverEndpointViewModel endpoint)
        {
            int index = FindIndex(_endpointsRecent, endpoint);
            return index >= 0 ? true : false;
        }

        private bool AmIOnFavoriteList(ReceiverEndpointViewModel endpoint)
        {
            int index = FindIndex(_endpointsFavorite, endpoint);
            return index >= 0 ? true : false;
        }

        public void OnCancelClicked()
        {
            Input = string.Empty;
        }

        /// <summary>
        /// Null input is treated like empty text by InitializeUserEnteredEndpoint and Filter.
        /// </summary>
        public void OnDeleteUserEnteredEndpoint_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Input = null;
        }

        public void OnValidateDraggedFiles(DragEventArgs args)
        {
            DeviceConfigs.ValidateDraggedFiles(args);
        }

        /// <summary>
        /// A dropped room-list file is merged into the list, a dropped single-device file is
        /// presented at once, and failures are logged.
        /// </summary>
        public void OnFileDropped(DragEventArgs args)
        {
            DeviceConfigs.FileDropped(args, OnOpenedDeviceList, OnOpenedDevice, OnOpenDroppedFileFailed);
            // Handled here, so the shell's own drop handler doesn't open the file a second time.
            args.Handled = true;
        }

        private void OnOpenedDeviceList(string path, IList<Device> devices)
        {
            _work.Queue((Action<string, IList<Device>>)OnOpenedDeviceListTask, path, devices);
        }

        /// <summary>
        /// Replaces the room-list path and devices and merges the difference into the discovered
        /// collection.
        /// </summary>
        private void OnOpenedDeviceListTask(string path, IList<Device> devices)
        {
            Logger.Log.Info(Tag, "device.list-file.open  filename= {0}", path);

            RoomlistPath = path;
            IList<Device> old = RoomlistDevices;
            RoomlistDevices = devices;

            MergeDevices(old, devices);
        }
        
        /// <summary>
        /// Publishes the request directly without setting _endpointViewModelPendingConnection, so
        /// this connect is not added to Recent through ReportSuccessfulConnection.
        /// </summary>
        private void OnOpenedDevice(string path, Device device)
        {
            Logger.Log.Info(Tag, "device.file.open  filename= {0}", path);

            PublishPresentationRequest(device.Name, device.Address, device.Code, false);
            Input = string.Empty;
        }

        private void OnOpenDroppedFileFailed(DeviceConfigs.Result result, string path, string message)
        {
            Logger.Log.Error(Tag, "device.dropped-file.failed  result= {0}  filename= {1}  message= {2}", result, path, message);
        }

        /// <summary>
        /// Keeps search-box focus the inverse of spinner visibility.
        /// </summary>
        private void SpinnerOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Spinner.IsVisible):
                    SearchBoxHasFocus = !Spinner.IsVisible;
                    break;
            }
        }

        public void OnDiscoverButtonClick(object sender, MouseButtonEventArgs e)
        {
            OnRefreshClicked();
        }

        /// <summary>
        /// Common way out for every connect path: it wraps the target in a PresentationRequestEvent
        /// for the event aggregator.
        /// </summary>
        private void PublishPresentationRequest(string hostname, string address, string code, bool loginRequired)
        {
            EventAggregator.Publish(new PresentationRequestEvent
            {
                HostName = hostname,
                Address = address,
                Code = code,
                LoginRequired = loginRequired
            });
        }
    }
}
