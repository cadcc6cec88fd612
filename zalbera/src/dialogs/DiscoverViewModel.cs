/*
 * Runs a dialog for choosing a receiver to connect to, with the choice drawn from network
 * discovery results, entries loaded from a device list file, and a placeholder entry that mirrors
 * whatever the user types. Start, Show, LoadDeviceFile and the file-drop callbacks post their work
 * as *Task methods to the _work queue. Collection changes and selection updates go back through
 * the Dispatcher. Every endpoint lives in _endpoints and is shown through _endpointsView. That
 * view filters on Input, sorts by the chosen sort option, and drives SelectedEndpoint through its
 * current item. Typing refreshes the view after a short delay and builds a completion suggestion.
 * Confirming hands the result to one of the two delegates given to the constructor, then closes
 * the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using zalbera.app.apps;
using zalbera.app.configs;
using zalbera.dialogs.discover;
using zalbera.services.properties;
using zalbera.utilities;
using zalbera.utilities.controls.buttons;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit;
using Caliburn.Micro.Toolkit.ComponentModel;
using CSharp.Toolkit.Tasks;
using Crestron.Zalbera.Common.Impl;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Common.Interfaces.Canvas;
using Crestron.Zalbera.Common.Tasks;
using Crestron.Zalbera.Presentation.Core.Interfaces;
using Crestron.Zalbera.Service;
using Newtonsoft.Json;
using Wpf.Toolkit.Extensions;
using Settings = zalbera.app.Settings.Settings;

namespace zalbera.dialogs
{
    /// <summary>
    /// Registered for MEF composition. Every bindable property below uses the UpdateProperty and
    /// UpdateReference helpers from the ScreenEx base.
    /// </summary>
    [Export]
    public class DiscoverViewModel : ScreenEx
    {
        /// <summary>
        /// Receives a hostname, an address, a code and a login flag. OnOkClicked calls it when
        /// connecting by address or typed input, and OnOpenedDevice calls it for a dropped
        /// single-device file. The dialog passes itself as the first argument.
        /// </summary>
        public delegate void OnPresentAddress(DiscoverViewModel discover, string hostname, string address, string code, bool loginRequired);

        /// <summary>
        /// Receives the raw discovered endpoint. OnOkClicked uses it only when the selected entry
        /// has an Endpoint with a non-null Service and its address does not match
        /// PresentExpression.
        /// </summary>
        public delegate void OnPresentEndpoint(DiscoverViewModel discover, IZalbeRaReceiverEndpoint endpoint);

        /// <summary>
        /// Controls what a start request does. Search runs discovery. DelayedSearch sets
        /// _isSearchDelayed, so the next ShowTask starts a real search. NoSearch reloads only the
        /// device file entries when passed to Start, and only records the path when passed to
        /// StartTask with a blank filename.
        /// </summary>
        public enum Option
        {
            NoSearch,
            Search,
            DelayedSearch
        }

        /// <summary>
        /// Buttons are not created here but in OnInitialize, which is why later code checks each
        /// button for null. The two views are dispatcher-bound objects, so they are created through
        /// dispatcher.Invoke, whichever thread runs the constructor.
        /// </summary>
        public DiscoverViewModel(Dispatcher dispatcher, ZalbeRaService sender, OnPresentAddress presentAddress, OnPresentEndpoint presentEndpoint)
        {
            _sender = sender;
            _presentAddress = presentAddress;
            _presentEndpoint = presentEndpoint;

            _endpoints = new BindableUiCollectionEx<ScreenEx>(dispatcher);
            _endpointsView = dispatcher.Invoke(() => (ListCollectionView) CollectionViewSource.GetDefaultView(_endpoints));
            // The list starts sorted by hostname, ascending. This matches the first sort option,
            // which OnInitialize selects.
            _endpointsView.CustomSort = ReceiverEndpointViewModel.Sort(ReceiverEndpointViewModel.SortOptions.Hostname, ReceiverEndpointViewModel.SortDirection.Ascending);
            // The filter reads Input each time it runs. The view is only re-filtered when
            // RefreshEndpoints calls Refresh, so the visible list can lag behind typing by the
            // debounce delay.
            _endpointsView.Filter = Filter;
            // Every change of the view's current item flows through OnCurrentChanged. That handler
            // keeps SelectedEndpoint, the placeholder entry and the count text in step.
            _endpointsView.CurrentChanged += OnCurrentChanged;

            // One placeholder instance is reused for the life of the dialog. OnInputChanged copies
            // the typed text into its hostname, and it is added to _endpoints only while nothing
            // else is visible.
            _userEnteredEndpoint = new ReceiverEndpointViewModel();

            _endpointsSort = new BindableUiCollectionEx<DiscoverSortOptionsViewModel>(dispatcher);
            _endpointsSortView = dispatcher.Invoke(() => (ListCollectionView) CollectionViewSource.GetDefaultView(_endpointsSort));
            _endpointsSortView.CurrentChanged += OnCurrentSortChanged;
        }

        private void OnCurrentSortChanged(object sender, EventArgs e)
        {
        }

        public string ClearTextTooltip => _clearTextTooltip;

        public string RefreshTooltip => _refresTooltip;

        public string RefreshingTooltip => _refreshinTooltip;

        public string SortReceiverListTooltip => _sortReceiverListTooltip;

        /// <summary>
        /// Taken from the collection, so it is the dispatcher passed to the constructor.
        /// </summary>
        private Dispatcher Dispatcher => _endpoints.Dispatcher;

        public BindableCollectionEx<ScreenEx> Endpoints => _endpoints;

        public ListCollectionView EndpointsView => _endpointsView;

        public ReceiverEndpointViewModel SelectedEndpoint
        {
            get => _selectedEndpoint;
            // Passes a callback instead of a property name. OnSelectedEndpointChanged therefore
            // updates the item flags, moves the view's current position and raises the
            // notification itself.
            set => base.UpdateReference(ref _selectedEndpoint, value, OnSelectedEndpointChanged);
        }

        public ListCollectionView EndpointsSortView => _endpointsSortView;

        public CircleSelectButtonViewModel SortButton
        {
            get => _sortButton;
            set => base.UpdateReference(ref _sortButton, value, "SortButton");
        }

        public CircleSelectButtonViewModel ClearInputButton
        {
            get => _clearInputButton;
            set => base.UpdateReference(ref _clearInputButton, value, "ClearInputButton");
        }

        public CircleSelectButtonViewModel RefreshButton
        {
            get => _refreshButton;
            set => base.UpdateReference(ref _refreshButton, value, "RefreshButton");
        }

        public SelectButtonViewModel OkButton
        {
            get => _okButton;
            set => base.UpdateReference(ref _okButton, value, "OkButton");
        }

        public SelectButtonViewModel CancelButton
        {
            get => _cancelButton;
            set => base.UpdateReference(ref _cancelButton, value, "CancelButton");
        }

        public string Prompt
        {
            get => _prompt;
            set => base.UpdateProperty(ref _prompt, value, "Prompt");
        }

        public string Input
        {
            get => _input;
            // OnInputChanged raises the Input notification and runs the filtering, placeholder and
            // suggestion updates. OnValidateInput is the validation hook.
            set => base.UpdateProperty(ref _input, value, OnInputChanged, OnValidateInput);
        }

        /// <summary>
        /// Holds the typed text plus the rest of the selected endpoint's address or hostname after
        /// the match. On Tab release it is copied into Input.
        /// </summary>
        public string InputSuggestion
        {
            get => _inputSuggestion;
            set => base.UpdateProperty(ref _inputSuggestion, value, "InputSuggestion");
        }

        public bool MoveInputSelectionToEnd
        {
            get => _moveInputSelectionToEnd;
            set => base.UpdateProperty(ref _moveInputSelectionToEnd, value, "MoveInputSelectionToEnd");
        }

        public bool IsSortOpen
        {
            get { return _isSortOpen; }

            set { base.UpdateProperty(ref _isSortOpen, value, "IsSortOpen"); }
        }

        public double SortPopupHorizontalOffset
        {
            get { return _sortPopupHorizontalOffset; }

            set { base.UpdateProperty(ref _sortPopupHorizontalOffset, value, "SortPopupHorizontalOffset"); }
        }

        /// <summary>
        /// True only when more than one item is visible. UpdateEndpointsCount uses it to enable the
        /// sort button. Nothing raises a change notification for this property.
        /// </summary>
        public bool CanSort => _endpointsView != null && _endpointsView.Count > 1;

        /// <summary>
        /// Set from the list selection. It gates the Return key in OnKeyReleased and the branch
        /// OnOkClicked takes.
        /// </summary>
        public bool CanConnect
        {
            get => _canConnect;
            set => base.UpdateProperty(ref _canConnect, value, "CanConnect");
        }

        public bool SetCodeInputFocus
        {
            get { return _setCodeInputFocus; }

            set { base.UpdateProperty(ref _setCodeInputFocus, value, "SetCodeInputFocus"); }
        }

        public bool ShowCodePrompt
        {
            get { return _showCodePrompt; }

            set { base.UpdateProperty(ref _showCodePrompt, value, "ShowCodePrompt"); }
        }

        public bool EnableInputPrompt
        {
            get => _enableInputPrompt;

            set => base.UpdateProperty(ref _enableInputPrompt, value, "EnableInputPrompt");
        }

        public string EndpointsCount
        {
            get { return _endpointsCount; }

            set { base.UpdateProperty(ref _endpointsCount, value, "EndpointsCount"); }
        }

        public bool ShowSelected
        {
            get => _showSelected;

            set => base.UpdateProperty(ref _showSelected, value, "ShowSelected");
        }

        public string SelectedLevel => _selectedLevel;

        public bool ShowSearching
        {
            get => _showSearching;

            // Uses a callback, so OnShowSearchingChanged also raises the notifications for the
            // derived IsSearching and IsNotSearching getters.
            set => base.UpdateProperty(ref _showSearching, value, OnShowSearchingChanged);
        }

        public bool IsSearching => ShowSearching;

        public bool IsNotSearching => !ShowSearching;

        /// <summary>
        /// Set in the ReloadComplete overload that converts raw discovery results.
        /// </summary>
        public bool HasSearched
        {
            get => _hasSearched;

            set => base.UpdateProperty(ref _hasSearched, value, "HasSearched");
        }

        private void OnShowSearchingChanged(bool old, bool @new)
        {
            NotifyOfPropertyChange("ShowSearching");
            NotifyOfPropertyChange("IsSearching");
            NotifyOfPropertyChange("IsNotSearching");
        }

        /// <summary>
        /// ReloadDeviceFile reads the backing field on every reload, so changing this path changes
        /// which file the next search merges in.
        /// </summary>
        public string RoomlistPath
        {
            get { return _roomlistPath; }

            set { base.UpdateProperty(ref _roomlistPath, value, "RoomlistPath"); }
        }

        /// <summary>
        /// Code that replaces this list elsewhere first saves the previous value and passes both to
        /// MergeDevices, which adds or removes only the difference.
        /// </summary>
        public IList<Device> RoomlistDevices
        {
            get => _roomlistDevices;

            set => base.UpdateReference(ref _roomlistDevices, value, "RoomlistDevices");
        }

        public bool AllowFileDrop
        {
            get { return _allowFileDrop; }

            set { base.UpdateProperty(ref _allowFileDrop, value, "AllowFileDrop"); }
        }

        /// <summary>
        /// The order matters. The suggestion and the placeholder's hostname are updated at once,
        /// but collection changes and the view refresh are queued to the dispatcher. Input may be
        /// set from a _work task such as ShowTask.
        /// </summary>
        private void OnInputChanged(string old, string @new)
        {
            NotifyOfPropertyChange("Input");

            UpdateSuggestion(SelectedEndpoint, @new);

            _userEnteredEndpoint.SetHostname(@new);

            var isemppty = string.IsNullOrWhiteSpace(@new);
            if (isemppty)
            {
                // Blank input removes the placeholder, since an empty filter shows every endpoint
                // anyway.
                Dispatcher.BeginInvoke(new Action(RemoveUserEnteredEndpoint));
            }
            else if (_endpointsView.Count == 0 && !_insertingEndpoints)
            {
                // The view count still reflects the last refresh here. The check skips the add
                // while a reload or merge has _insertingEndpoints set, so the placeholder is not
                // mixed into a list being rebuilt.
                Dispatcher.BeginInvoke(new Action(AddUserEnteredEndpoint));
            }

            // The refresh is skipped only when both old and new input are blank. For example, ""
            // to " " refreshes nothing, while "lab" to "" refreshes so the full list comes back.
            if (!string.IsNullOrWhiteSpace(old) || !isemppty)
            {
                Dispatcher.BeginInvoke(new Action(RefreshView));
            }

            // Null until OnInitialize has created the button.
            if (ClearInputButton != null)
            {
                ClearInputButton.IsEnabled = !isemppty;
            }
        }

        private void OnValidateInput(string old, string @new)
        {
        }

        /// <summary>
        /// Scrolls to the first selected item of the list box registered by the Loaded handler. It
        /// returns quietly when the list box is not loaded or nothing is selected, and defers the
        /// scroll to the list box's dispatcher.
        /// </summary>
        private void BringEnpointIntoView()
        {
            if (_endpointsListBox == null || _endpointsListBox.SelectedItems == null)
            {
                return;
            }

            var selected = _endpointsListBox.SelectedItems.Cast<object>().FirstOrDefault();
            if (selected == null)
            {
                return;
            }

            _endpointsListBox.Dispatcher.BeginInvoke(new Action(() => { _endpointsListBox.ScrollIntoView(selected); }));
        }

        /// <summary>
        /// Loaded and Unloaded hold the ListBox reference only while the control is in the visual
        /// tree.
        /// </summary>
        public void OnEndpointsListBoxLoaded(ListBox sender, RoutedEventArgs e)
        {
            _endpointsListBox = sender;
        }

        public void OnEndpointsListBoxUnloaded(ListBox sender, RoutedEventArgs e)
        {
            _endpointsListBox = null;
        }


        /// <summary>
        /// Does nothing when the placeholder is already present. The insertion flag stays set for
        /// the duration of the Add, and selection is initialized afterwards through the dispatcher.
        /// </summary>
        private void AddUserEnteredEndpoint()
        {
            if (_endpoints.Contains(_userEnteredEndpoint))
            {
                return;
            }

            lock (_syncInsertion)
            {
                _insertingEndpoints = true;
            }

            try
            {
                _endpoints.Add(_userEnteredEndpoint);
            }
            finally
            {
                lock (_syncInsertion)
                {
                    _insertingEndpoints = false;
                }
            }

            Dispatcher.BeginInvoke(new Action(InitializeSelectedEndpoint));
        }

        private void RemoveUserEnteredEndpoint()
        {
            _endpoints.Remove(_userEnteredEndpoint);
        }

        /// <summary>
        /// Keeps the placeholder consistent with the view. It is added when the view is empty but
        /// text is typed, and removed once it shares the view with at least one other item.
        /// </summary>
        private void OnCurrentChanged(object sender, EventArgs args)
        {
            if (_endpointsView.Count == 0 && !string.IsNullOrWhiteSpace(Input))
            {
                Dispatcher.BeginInvoke(new Action(AddUserEnteredEndpoint));
            }
            else if (_endpoints.Contains(_userEnteredEndpoint) && _endpointsView.Count > 1)
            {
                Dispatcher.BeginInvoke(new Action(RemoveUserEnteredEndpoint));
            }

            if (_endpointsView.Count > 0)
            {
                // An out-of-range position, such as -1 after Up is pressed on the first item or
                // after a refresh, schedules a fresh selection instead of leaving the list without
                // a current item.
                if (_endpointsView.CurrentPosition < 0 || _endpointsView.CurrentPosition >= _endpointsView.Count)
                {
                    Dispatcher.BeginInvoke(new Action(InitializeSelectedEndpoint));
                }
            }

            // CurrentItem is null, or not a ReceiverEndpointViewModel, when nothing is current,
            // and then the selection is cleared.
            SelectedEndpoint = _endpointsView.CurrentItem as ReceiverEndpointViewModel;
            BringEnpointIntoView();
            UpdateEndpointsCount();
        }

        /// <summary>
        /// Builds the status line from the visible count, the total count and whether the
        /// placeholder is in the list. When the placeholder is present, the total minus one is the
        /// number of real receivers, so the text reports how many receivers the typed value failed
        /// to match.
        /// </summary>
        private void UpdateEndpointsCount()
        {
            if (SortButton != null)
            {
                SortButton.IsEnabled = CanSort;
            }

            // During a search the collection is being cleared and refilled, so a fixed refreshing
            // text is shown instead of counts.
            if (ShowSearching)
            {
                EndpointsCount = Properties.Resources.refreshing;
                return;
            }

            var viewcount = _endpointsView.Count;
            var allcount = _endpoints.Count;
            var hasuser = _endpoints.Contains(_userEnteredEndpoint);

            switch (viewcount)
            {
                case 0:
                    EndpointsCount = Properties.Resources.no_receivers;
                    break;
                case 1:
                    if (hasuser)
                    {
                        // Example: placeholder plus four discovered entries gives allcount 5, and
                        // the resource is formatted with 4.
                        EndpointsCount = allcount <= 1 ? Properties.Resources.showing_user_entered_receiver : string.Format(Properties.Resources.user_entered_matches_none_of_the_receivers, allcount - 1);
                    }
                    else
                    {
                        // viewcount equal to allcount means the filter hides nothing.
                        EndpointsCount = (viewcount == allcount) ? Properties.Resources.showing_1_receiver : string.Format(Properties.Resources.showing_1_of_receivers, allcount);
                    }
                    break;
                default:
                    if (hasuser)
                    {
                        EndpointsCount = allcount <= 1 ? Properties.Resources.showing_user_entered_receiver : string.Format(Properties.Resources.user_entered_matches_none_of_the_receivers, allcount - 1);
                    }
                    else
                    {
                        // Example: 2 visible out of 5 without the placeholder formats
                        // showing_one_of_receivers with 2 and 5.
                        EndpointsCount = (viewcount == allcount) ? string.Format(Properties.Resources.showing_receivers, viewcount) : string.Format(Properties.Resources.showing_one_of_receivers, viewcount, allcount);
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles the ListBox selection event. Every item is cast to ReceiverEndpointViewModel.
        /// Items removed and not re-added lose their flag. Connecting is allowed only while at
        /// least one item is in the added set, so clearing the selection disables Connect.
        /// </summary>
        public void OnEndpointsSelectionChanged(ListBox source, SelectionChangedEventArgs args)
        {
            var removed = args.RemovedItems != null ? args.RemovedItems.Cast<ReceiverEndpointViewModel>().ToList() : new List<ReceiverEndpointViewModel>();
            var added = args.AddedItems != null ? args.AddedItems.Cast<ReceiverEndpointViewModel>().ToList() : new List<ReceiverEndpointViewModel>();

            foreach (var item in removed.Except(added))
            {
                item.IsSelected = false;
            }

            var valid = false;
            foreach (var item in added)
            {
                item.IsSelected = true;
                valid = true;
            }

            CanConnect = valid;
            ShowSelected = valid;

            if (_okButton != null)
            {
                _okButton.IsEnabled = valid;
            }

            Dispatcher.BeginInvoke(new Action(BringEnpointIntoView));
        }

        /// <summary>
        /// Moves the view's current item to the new selection only when it is visible and not
        /// already current. Without that move, keyboard navigation would keep running from the old
        /// position.
        /// </summary>
        private void OnSelectedEndpointChanged(ReceiverEndpointViewModel old, ReceiverEndpointViewModel @new)
        {
            if (old != null)
            {
                old.IsSelected = false;
            }

            if (@new != null)
            {
                @new.IsSelected = true;

                var oldindex = _endpointsView.IndexOf(@new);

                if (oldindex != _endpointsView.CurrentPosition && oldindex >= 0 && oldindex < _endpointsView.Count)
                {
                    _endpointsView.MoveCurrentToPosition(oldindex);
                }
            }

            // The suggestion always follows the selection, so Tab completes toward the endpoint
            // now highlighted.
            UpdateSuggestion(@new, Input);

            NotifyOfPropertyChange("SelectedEndpoint");
        }

        /// <summary>
        /// Picks the first visible endpoint that matches Input, or InputSuggestion when Input is
        /// blank. Otherwise it falls back to the first item in the view's sort order. Example:
        /// Input blank and suggestion "lab-2" selects the first visible entry whose hostname
        /// contains "lab-2" (any case) or whose address contains it.
        /// </summary>
        private void InitializeSelectedEndpoint()
        {
            if (_endpoints.Count == 0)
            {
                return;
            }

            ReceiverEndpointViewModel selected = null;

            var input = Input;
            if (string.IsNullOrWhiteSpace(input))
            {
                input = InputSuggestion;
            }

            if (!string.IsNullOrWhiteSpace(input))
            {
                selected = EndpointsView.Cast<ReceiverEndpointViewModel>().FirstOrDefault(x => Filter(x, input));
            }

            if (selected == null)
            {
                _endpointsView.MoveCurrentToPosition(0);
                selected = _endpointsView.CurrentItem as ReceiverEndpointViewModel;
            }

            if (selected != null)
            {
                selected.IsSelected = true;
            }

            SelectedEndpoint = selected;
            BringEnpointIntoView();
        }

        /// <summary>
        /// The Refresh button and the F5 key both come here and always run a full discovery.
        /// </summary>
        public void OnRefreshClicked()
        {
            Start(Option.Search);
        }

        /// <summary>
        /// Only queues the work. StartTask then records the path and decides whether a reload
        /// happens.
        /// </summary>
        public void Start(string filename, Option option = Option.Search)
        {
            _work.Queue(StartTask, filename, option);
        }

        private void StartTask(string filename, Option option)
        {
            RoomlistPath = filename;

            // A blank filename without Search records the path and stops. With DelayedSearch it
            // also leaves _isSearchDelayed set, so the next ShowTask searches. Search always
            // continues to Start.
            if (string.IsNullOrWhiteSpace(filename) && option != Option.Search)
            {
                if (option == Option.DelayedSearch)
                {
                    _isSearchDelayed = true;
                }
                return;
            }

            Start(option);
        }

        /// <summary>
        /// The searching state and the disabled Refresh button are set on the caller's thread
        /// before ReloadTask is queued. ReloadCompleteTask clears both, however the reload ends.
        /// </summary>
        public void Start(Option option = Option.Search)
        {
            Log.Info(Tag, "search.start");

            if (option == Option.DelayedSearch)
            {
                _isSearchDelayed = true;
            }

            ShowSearching = true;

            if (RefreshButton != null)
            {
                RefreshButton.IsEnabled = !ShowSearching;
            }

            _work.Queue(ReloadTask, option);
        }

        /// <summary>
        /// Every path ends in a ReloadComplete call: discovery callbacks, the no-search branch, and
        /// the catch block. So the searching indicator and Refresh button are always restored, and
        /// device file entries are reloaded even without discovery.
        /// </summary>
        private void ReloadTask(Option option)
        {
            TimeSpan start;
            TimeSpan searching;

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            // start anchors the 1.5 s minimum in ReloadCompleteTask. searching is the time after
            // the list was cleared, used for the elapsed time in the completion log.
            start = stopwatch.Elapsed;
            searching = start;

            try
            {
                Log.Info(Tag, "search.reload");

                if (option == Option.Search)
                {
                    // A real search satisfies any pending delayed search.
                    _isSearchDelayed = false;
                }

                _endpoints.Clear();

                searching = stopwatch.Elapsed;

                if (option == Option.Search)
                {
                    var settings = IoC.Get<Settings>();

                    // Scan time and retry count come from Settings. The three-argument callback is
                    // treated as an empty result, so completion still runs.
                    _sender.Discover(settings.DiscoverScanTime, settings.DiscoverRetry, (s, e) => ReloadComplete(stopwatch, start, searching, e), (s, c, m) => ReloadComplete(stopwatch, start, searching, new ReceiverEndpointViewModel[] {}));
                }
                else
                {
                    ReloadComplete(stopwatch, start, searching, new ReceiverEndpointViewModel[] {});
                }
            }
            catch (Exception)
            {
                ReloadComplete(stopwatch, start, searching, new ReceiverEndpointViewModel[] {});
            }
        }

        /// <summary>
        /// Logs each raw endpoint, wraps it in a view model and forwards it. This is the path that
        /// marks HasSearched.
        /// </summary>
        private void ReloadComplete(Stopwatch stopwatch, TimeSpan start, TimeSpan searching, IEnumerable<IZalbeRaReceiverEndpoint> endpoints)
        {
            foreach (var endpoint in endpoints)
            {
                Log.Info(Tag, "search.reload.complete  {0}", endpoint);
            }

            HasSearched = true;

            ReloadComplete(stopwatch, start, searching, endpoints.Select(e => new ReceiverEndpointViewModel(e)).ToList());
        }

        /// <summary>
        /// Re-queues onto _work, so list processing runs as a queued task and not on the thread
        /// that raised the discovery callback.
        /// </summary>
        private void ReloadComplete(Stopwatch stopwatch, TimeSpan start, TimeSpan searching, IEnumerable<ReceiverEndpointViewModel> endpoints)
        {
            _work.Queue(ReloadCompleteTask, stopwatch, start, searching, endpoints);
        }

        /// <summary>
        /// Discovered entries are added before device file entries. RemoveDuplicates keeps the
        /// first entry per hostname, so a discovered receiver wins over a file entry with the same
        /// hostname.
        /// </summary>
        private void ReloadCompleteTask(Stopwatch stopwatch, TimeSpan start, TimeSpan searching, IEnumerable<ReceiverEndpointViewModel> endpoints)
        {
            try
            {
                Log.Info(Tag, "search.reload.complete  PROCESS  elapsed= {0}", stopwatch.Elapsed - searching);

                lock (_syncInsertion)
                {
                    _insertingEndpoints = true;
                }

                foreach (var endpoint in endpoints)
                {
                    _endpoints.Add(endpoint);
                }

                // Enumerating ReloadDeviceFile is what reads the file and replaces RoomlistDevices
                // at this point.
                foreach (var endpoint in ReloadDeviceFile())
                {
                    _endpoints.Add(endpoint);
                }

                // The placeholder is dropped only when the collection holds more than one entry. A
                // lone placeholder stays, so typed text remains connectable.
                if (_endpoints.Count > 1)
                {
                    _endpoints.Remove(_userEnteredEndpoint);
                }

                RemoveDuplicates();

                // Queued before the RefreshEndpoints and UpdateEndpointsCount calls below.
                // Same-priority dispatcher work runs in order, so selection is chosen first.
                Dispatcher.BeginInvoke(new Action(InitializeSelectedEndpoint));
            }
            finally
            {
                lock (_syncInsertion)
                {
                    _insertingEndpoints = false;
                }

                // Keeps the indicator up for at least 1.5 s. Example: finishing at 0.4 s sleeps
                // eight 150 ms steps, ending near 1.6 s. This blocks the thread running this task
                // for that time.
                while (stopwatch.Elapsed - start < TimeSpan.FromSeconds(1.5))
                {
                    Thread.Sleep(TimeSpan.FromMilliseconds(150));
                }

                stopwatch.Stop();

                // Done in finally, so a failure while adding entries still clears the indicator
                // and re-enables Refresh.
                ShowSearching = false;

                if (RefreshButton != null)
                {
                    RefreshButton.IsEnabled = !ShowSearching;
                }

                Dispatcher.BeginInvoke(new Action(RefreshEndpoints));
                Dispatcher.BeginInvoke(new Action(UpdateEndpointsCount));
            }
        }

        /// <summary>
        /// Only queues LoadDeviceFileTask with the filename.
        /// </summary>
        public void LoadDeviceFile(string filename)
        {
            _work.Queue(LoadDeviceFileTask, filename);
        }

        public void LoadDeviceFileTask(string filename)
        {
            RoomlistPath = filename;

            var old = RoomlistDevices;

            // An invalid path yields an empty list, so the merge below removes every entry that
            // came from the previous file.
            if (!Devices.ValidatePath(filename))
            {
                Log.Error(Tag, "device.file.load  invalid file  filename= {0}", filename);

                RoomlistDevices = new Device[] {};
            }
            else
            {
                RoomlistDevices = Devices.Open(filename, null, OnOpenDeviceListFailed);
            }
            // Compares the old list with the one just loaded. MergeDevices returns at once when
            // both are the same instance.
            MergeDevices(old, RoomlistDevices);
        }

        /// <summary>
        /// Iterator, so nothing runs until ReloadCompleteTask enumerates it. A null path or invalid
        /// file yields nothing. RoomlistDevices is replaced here without a merge, because the list
        /// has just been rebuilt from scratch.
        /// </summary>
        private IEnumerable<ReceiverEndpointViewModel> ReloadDeviceFile()
        {
            var path = _roomlistPath;
            if (path == null)
            {
                yield break;
            }

            if (!Devices.ValidatePath(path))
            {
                Log.Error(Tag, "device.file.reload  invalid file  filename= {0}", path);
                yield break;
            }

            RoomlistDevices = Devices.Open(path, null, OnOpenDeviceListFailed);

            foreach (var endpoint in ReloadDeviceEndpoints(RoomlistDevices))
            {
                yield return endpoint;
            }
        }

        private void OnOpenDeviceListFailed(string path, string message)
        {
            Log.Error(Tag, "device.list-file.failed  filename= {0}  message= {1}", path, message);
        }

        private IEnumerable<ReceiverEndpointViewModel> ReloadDeviceEndpoints(IEnumerable<Device> devices)
        {
            return devices.Select(x => new ReceiverEndpointViewModel(x));
        }

        /// <summary>
        /// Grouping key for RemoveDuplicates. It is the hash of the hostname, so it is
        /// case-sensitive. All entries with a blank hostname share 0 and collapse to the first of
        /// them.
        /// </summary>
        private static int UniqueDeviceId(ReceiverEndpointViewModel endpoint)
        {
            if (string.IsNullOrWhiteSpace(endpoint.Hostname))
            {
                return 0;
            }

            return endpoint.Hostname.GetHashCode();
        }

        /// <summary>
        /// Hasher for the Except calls in MergeDevicesTask. It ORs the hashes of name and address,
        /// and a blank part contributes 0.
        /// </summary>
        private static int DeviceHasher(Device device)
        {
            return ((!string.IsNullOrWhiteSpace(device.Name)) ? device.Name.GetHashCode() : 0) | ((!string.IsNullOrWhiteSpace(device.Address)) ? device.Address.GetHashCode() : 0);
        }

        /// <summary>
        /// Discovered entries never match, so removing devices from a file never removes discovered
        /// receivers. Other entries match on hostname or address, crosswise and ignoring case.
        /// Example: a model with Address "host-a" matches a device named "HOST-A" through the last
        /// clause.
        /// </summary>
        private static bool IsMatched(ReceiverEndpointViewModel model, Device device)
        {
            if (model.IsDiscovered)
            {
                return false;
            }

            return (!string.IsNullOrWhiteSpace(model.Hostname) && string.Equals(model.Hostname, device.Name, StringComparison.InvariantCultureIgnoreCase)) 
                || (!string.IsNullOrWhiteSpace(model.Address) && string.Equals(model.Address, device.Address, StringComparison.InvariantCultureIgnoreCase)) 
                || (!string.IsNullOrWhiteSpace(model.Hostname) && string.Equals(model.Hostname, device.Address, StringComparison.InvariantCultureIgnoreCase))
                || (!string.IsNullOrWhiteSpace(model.Address) && string.Equals(model.Address, device.Name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Two devices match when any of name or address equals the other's name or address,
        /// ignoring case. Used as the comparer for the Except calls in MergeDevicesTask.
        /// </summary>
        private static bool IsMatched(Device lhs, Device rhs)
        {
            return 
                string.Equals(lhs.Name, rhs.Name, StringComparison.InvariantCultureIgnoreCase) 
                || string.Equals(lhs.Address, rhs.Address, StringComparison.InvariantCultureIgnoreCase) 
                || string.Equals(lhs.Name, rhs.Address, StringComparison.InvariantCultureIgnoreCase) 
                || string.Equals(lhs.Address, rhs.Name, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Copies both lists with ToList, turning null into an empty list, before queuing. The task
        /// therefore works on a snapshot taken at call time.
        /// </summary>
        private void MergeDevices(IList<Device> old, IList<Device> @new)
        {
            if (ReferenceEquals(old, @new))
            {
                return;
            }
            
            _work.Queue(MergeDevicesTask, 
                old == null ? new List<Device>() : old.ToList(),
                @new == null ? new List<Device>() : @new.ToList()
            );
        }

        /// <summary>
        /// Example: old {A, B} and new {B, C} remove the entries matching A and add a new entry for
        /// C. B is left untouched.
        /// </summary>
        private void MergeDevicesTask(List<Device> old, List<Device> @new)
        {
            var comparer = new EqualityComparerMethod<Device> {Comparer = IsMatched, Hasher = DeviceHasher};
            var removed = old.Except(@new, comparer).ToList();
            var remove = _endpoints.Cast<ReceiverEndpointViewModel>().Where(x => removed.Any(y => IsMatched(x, y))).ToList();
            var add = @new.Except(old, comparer).Select(x => new ReceiverEndpointViewModel(x)).ToArray();

            lock (_syncInsertion)
            {
                _insertingEndpoints = true;
            }

            try
            {
                _endpoints.RemoveRange(remove);
                _endpoints.AddRange(add);

                RemoveDuplicates();
            }
            finally
            {
                lock (_syncInsertion)
                {
                    _insertingEndpoints = false;
                }
            }

            Dispatcher.BeginInvoke(new Action(RefreshEndpoints));
        }

        /// <summary>
        /// Keeps the first entry in collection order for each hostname key and removes the rest in
        /// one batch.
        /// </summary>
        private void RemoveDuplicates()
        {
            var dupes = _endpoints.Cast<ReceiverEndpointViewModel>().GroupBy(UniqueDeviceId).Where(group => group.Count() > 1);
            var remove = new BindableUiCollectionEx<ScreenEx>();
            foreach (var group in dupes)
            {
                var others = group.Skip(1);
                remove.AddRange(others);
            }

            _endpoints.RemoveRange(remove);
        }

        /// <summary>
        /// Goes through the Input setter on the dispatcher, so OnInputChanged removes the
        /// placeholder, disables the clear button and refreshes the list.
        /// </summary>
        public void OnClearInputClicked()
        {
            Dispatcher.BeginInvoke(new Action(() => { Input = string.Empty; }));
        }

        /// <summary>
        /// Blank input changes nothing. If no visible endpoint matches, the current selection is
        /// kept, but the suggestion is still recomputed from the given text.
        /// </summary>
        private void Select(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return;
            }

            var selected = EndpointsView.Cast<ReceiverEndpointViewModel>().FirstOrDefault(x => Filter(x, input));
            if (selected != null)
            {
                SelectedEndpoint = selected;
            }

            UpdateSuggestion(selected, input);
        }

        /// <summary>
        /// The address is tried first and must contain the trimmed input exactly as typed, case
        /// included. The hostname is then tried ignoring case. The suggestion keeps the user's text
        /// and appends what follows the match. Example: input "lab" against hostname "Room-Lab-2"
        /// matches at 5, appends from index 8, and gives "lab-2". Empty input matches at 0, so the
        /// suggestion becomes the whole address.
        /// </summary>
        private void UpdateSuggestion(ReceiverEndpointViewModel endpoint, string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                input = input.Trim();
            }
            else
            {
                input = string.Empty;
            }

            var exists = false;

            if (endpoint != null)
            {
                if (!string.IsNullOrEmpty(endpoint.Address))
                {
                    var location = endpoint.Address.IndexOf(input);

                    if (location >= 0)
                    {
                        InputSuggestion = input + endpoint.Address.Substring(input.Length + location);
                        exists = true;
                    }
                }

                if (!exists && !string.IsNullOrEmpty(endpoint.Hostname))
                {
                    var location = CultureInfo.CurrentUICulture.CompareInfo.IndexOf(endpoint.Hostname, input, CompareOptions.IgnoreCase);

                    if (location >= 0)
                    {
                        InputSuggestion = input + endpoint.Hostname.Substring(input.Length + location);
                        exists = true;
                    }
                }
            }

            if (!exists)
            {
                InputSuggestion = input;
            }
        }

        /// <summary>
        /// Reuses the current path and device list. MergeDevices then sees the same list instance
        /// and does nothing.
        /// </summary>
        public void Show(string input, string title, string prompt)
        {
            Show(input, title, prompt, RoomlistPath, RoomlistDevices);
        }

        public void Show(string input, string title, string prompt, string roomlistPath, IList<Device> devices)
        {
            _work.Queue(ShowTask, input, title, prompt, roomlistPath, devices);
        }

        /// <summary>
        /// Input is cleared first. The given text is used only to pick a selection and a
        /// suggestion, and is not placed in Input. A pending delayed search runs once, and the
        /// window opens only if the screen is not already active.
        /// </summary>
        public void ShowTask(string input, string title, string prompt, string roomlistPath, IList<Device> devices)
        {
            Input = string.Empty;
            Select(input);
            Prompt = prompt;
            RoomlistPath = roomlistPath;

            var old = RoomlistDevices;
            RoomlistDevices = devices;
            MergeDevices(old, devices);

            if (_isSearchDelayed)
            {
                _isSearchDelayed = false;
                Start();
            }

            if (!IsActive)
            {
                Dispatcher.BeginInvoke(new Action<string>(ShowWindow), title);
            }
        }

        /// <summary>
        /// Window options passed through the window manager. The window is not shown in the
        /// taskbar, is centred on its owner, cannot be resized, and takes its flow direction from
        /// the settings.
        /// </summary>
        private void ShowWindow(string title)
        {
            var windowmanager = IoC.Get<IWindowManager>();
            var settings = IoC.Get<Settings>();

            var settingsdict = new Dictionary<string, object>
            {
                {"ShowInTaskbar", false},
                {"WindowStartupLocation", WindowStartupLocation.CenterOwner},
                {"WindowStyle", WindowStyle.SingleBorderWindow},
                {"ResizeMode", ResizeMode.NoResize},
                {"SizeToContent", SizeToContent.WidthAndHeight},
                {"AllowsTransparency", false},
                {"Background", new SolidColorBrush(Colors.White)},
                {"Title", title},
                {"Left", 10},
                {"Top", 10},
                {"Width", 480},
                {"Height", 270},
                {"Topmost", false},
                {"FlowDirection", settings.GetFlowDirection()}
            };
            windowmanager.ShowWindow(this, null, settingsdict);
        }

        public void Hide()
        {
            TryClose();
        }

        /// <summary>
        /// Debounces filtering. Each call restarts a 350 ms ApplicationIdle timer, and
        /// RefreshEndpoints discards the timer when it runs. Example: three keystrokes 100 ms apart
        /// cause one refresh about 350 ms after the last.
        /// </summary>
        private void RefreshView()
        {
            if (_refershViewTimer == null)
            {
                _refershViewTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(350), DispatcherPriority.ApplicationIdle, (s, a) => { RefreshEndpoints(); }, Dispatcher);
            }

            _refershViewTimer.Stop();
            _refershViewTimer.Start();
        }

        /// <summary>
        /// While the placeholder is in the collection and fewer than two entries pass the filter,
        /// the view is left as it is. Otherwise the costly Refresh happens only if the visible
        /// count changed or a shown item no longer passes.
        /// </summary>
        private void RefreshEndpoints()
        {
            if (_refershViewTimer != null)
            {
                _refershViewTimer.Stop();
                _refershViewTimer = null;
            }

            var update = _endpoints.Where(Filter).ToList();
            var viewCount = update.Count;

            if (_endpoints.Contains(_userEnteredEndpoint) && viewCount < 2)
            {
                return;
            }

            var oldCount = _endpointsView.Count;

            if (viewCount != oldCount || _endpointsView.Cast<ReceiverEndpointViewModel>().Except(update).Any())
            {
                _endpointsView.Refresh();
            }

            UpdateSuggestion(SelectedEndpoint, Input);
        }

        /// <summary>
        /// Blank input shows everything. Otherwise each item is cast to ReceiverEndpointViewModel
        /// and tested against the trimmed text.
        /// </summary>
        private bool Filter(object o)
        {
            var input = Input;

            return string.IsNullOrWhiteSpace(input) || Filter((ReceiverEndpointViewModel) o, input.Trim());
        }

        /// <summary>
        /// The hostname test ignores case using the UI culture, while the address test is a
        /// case-sensitive Contains. Example: "LAB" matches hostname "room-lab" but not address
        /// "lab.local".
        /// </summary>
        private bool Filter(ReceiverEndpointViewModel endpoint, string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return true;
            }

            return CultureInfo.CurrentUICulture.CompareInfo.IndexOf(endpoint.Hostname, input, CompareOptions.IgnoreCase) >= 0 || endpoint.Address.Contains(input);
        }

        protected override void OnInitialize()
        {
            // At a DPI scale factor of 2 the sort popup is offset by 2.5. At any other scale it is
            // offset by -118.5.
            SortPopupHorizontalOffset = Math.Abs(WpfExtension.DpiScaleFactor - 2) < 0.01 ? 2.5 : -118.5;

            SortButton = new CircleSelectButtonViewModel
            {
                IsEnabled = CanSort,
                ShowHighlight = false,
                ShowIcon = true,
                ShowText = false,
                UnselectedIcon = AppResources.GetAppResource("IconSort", Geometry.Empty),
                SelectedIcon = AppResources.GetAppResource("IconSort", Geometry.Empty)
            };

            ClearInputButton = new CircleSelectButtonViewModel
            {
                IsEnabled = !string.IsNullOrWhiteSpace(Input),
                ShowHighlight = false,
                ShowIcon = true,
                ShowText = false,
                UnselectedIcon = AppResources.GetAppResource("IconClose", Geometry.Empty),
                SelectedIcon = AppResources.GetAppResource("IconClose", Geometry.Empty),
                IconMaxWidthSelected = 13.0,
                IconMaxHeightSelected = 13.0,
                IconMaxWidthUnselected = 13.0,
                IconMaxHeightUnselected = 13.0,
            };

            RefreshButton = new CircleSelectButtonViewModel
            {
                IsEnabled = !ShowSearching,
                ShowHighlight = false,
                ShowIcon = true,
                ShowText = false,
                UnselectedIcon = AppResources.GetAppResource("IconRefresh", Geometry.Empty),
                SelectedIcon = AppResources.GetAppResource("IconRefresh", Geometry.Empty)
            };

            // Starts disabled unless a selection already allowed connecting.
            // OnEndpointsSelectionChanged enables it later.
            OkButton = new SquareSelectButtonViewModel
            {
                IsEnabled = CanConnect,
                ShowHighlight = false,
                ShowIcon = false,
                UnselectedText = Properties.Resources.ok_connect,
                UnselectedIcon = Geometry.Empty,
                SelectedText = Properties.Resources.ok_connect,
                SelectedIcon = Geometry.Empty
            };

            CancelButton = new SquareSelectButtonViewModel
            {
                IsEnabled = true,
                ShowHighlight = false,
                ShowIcon = false,
                UnselectedText = Properties.Resources.cancel,
                UnselectedIcon = Geometry.Empty,
                SelectedText = Properties.Resources.cancel,
                SelectedIcon = Geometry.Empty
            };

            OnValidateInput(Input, Input);

            var sortOptions = new DiscoverSortOptionsViewModel { Label = Properties.Resources.name, Id = ReceiverEndpointViewModel.SortOptions.Hostname };
            // Direction changes re-sort only when this option is the selected one. The same
            // handler is attached to all three options.
            sortOptions.DirectionChanged += (s, v) =>
            {
                if (s.IsSelected)
                {
                    _endpointsView.CustomSort = ReceiverEndpointViewModel.Sort(s.Sort, s.Direction);
                }
            };
            _endpointsSort.Add(sortOptions);
            sortOptions = new DiscoverSortOptionsViewModel {Label = Properties.Resources.address, Id = ReceiverEndpointViewModel.SortOptions.Address};
            sortOptions.DirectionChanged += (s, v) =>
            {
                if (s.IsSelected)
                {
                    _endpointsView.CustomSort = ReceiverEndpointViewModel.Sort(s.Sort, s.Direction);
                }
            };
            _endpointsSort.Add(sortOptions);

            sortOptions = new DiscoverSortOptionsViewModel {Label = Properties.Resources.product, Id = ReceiverEndpointViewModel.SortOptions.Product};
            sortOptions.DirectionChanged += (s, v) =>
            {
                if (s.IsSelected)
                {
                    _endpointsView.CustomSort = ReceiverEndpointViewModel.Sort(s.Sort, s.Direction);
                }
            };
            _endpointsSort.Add(sortOptions);

            // Marks name sorting as selected, matching the initial CustomSort set in the
            // constructor.
            _endpointsSort[0].IsSelected = true;

            base.OnInitialize();
        }

        /// <summary>
        /// Closes the sort popup on mouse release. The release that follows the click opening it is
        /// skipped once through _ignoreFirstClick.
        /// </summary>
        public void OnMouseReleased(MouseButtonEventArgs args)
        {
            var wasopen = _ignoreFirstClick;

            _ignoreFirstClick = false;

            if (wasopen)
            {
                return;
            }

            if (IsSortOpen)
            {
                IsSortOpen = false;
            }            
        }

        /// <summary>
        /// Selecting a sort option applies its sort and direction to the endpoint view and clears
        /// the flag on the option left behind.
        /// </summary>
        public void OnEndpointsSortSelectionChanged(ListBox source, SelectionChangedEventArgs args)
        {
            var removed = args.RemovedItems != null ? args.RemovedItems.Cast<DiscoverSortOptionsViewModel>().ToList() : new List<DiscoverSortOptionsViewModel>();
            var added = args.AddedItems != null ? args.AddedItems.Cast<DiscoverSortOptionsViewModel>().ToList() : new List<DiscoverSortOptionsViewModel>();

            foreach (var item in removed.Except(added))
            {
                item.IsSelected = false;
            }

            foreach (var item in added)
            {
                item.IsSelected = true;
                _endpointsView.CustomSort = ReceiverEndpointViewModel.Sort(item.Sort, item.Direction);
            }
        }

        public void OnEndpointsSelectionDoubleClicked(ReceiverEndpointViewModel endpoint)
        {
            // Runs at ApplicationIdle, after pending higher-priority dispatcher work such as the
            // selection change from the click.
            Execute.Dispatch(DispatcherPriority.ApplicationIdle, OnOkClicked);
        }

        public void OnSortListClicked()
        {
            if (!IsSortOpen)
            {
                // Set only when opening, so OnMouseReleased ignores the release belonging to this
                // click.
                _ignoreFirstClick = true;
            }

            IsSortOpen = !IsSortOpen;
        }

        /// <summary>
        /// Return and Escape record only non-repeat presses. Release then acts only for a press
        /// seen by this window, so a key pressed elsewhere and released here does nothing. Up and
        /// Down move the current item of whichever list is open.
        /// </summary>
        public void OnKeyPressed(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                case Key.Return:
                    if (e.IsRepeat)
                    {
                        break;
                    }

                    _handledPress[e.Key] = true;

                    break;
                case Key.Up:
                    if (IsSortOpen)
                    {
                        Execute.Dispatch(DispatcherPriority.Background, () => _endpointsSortView.MoveCurrentToPrevious());
                    }
                    else
                    {
                        Execute.Dispatch(DispatcherPriority.Background, () => _endpointsView.MoveCurrentToPrevious());
                    }
                    break;
                case Key.Down:
                    if (IsSortOpen)
                    {
                        Execute.Dispatch(DispatcherPriority.Background, () =>
                        {
                            // Guards against moving past the last item. On the endpoint list that
                            // would leave the view with no current item.
                            if (_endpointsSortView.Count > 0 && _endpointsSortView.CurrentPosition != _endpointsSortView.Count - 1)
                            {
                                _endpointsSortView.MoveCurrentToNext();
                            }
                        });
                    }
                    else
                    {
                        Execute.Dispatch(DispatcherPriority.Background, () =>
                        {
                            if (_endpointsView.Count > 0 && _endpointsView.CurrentPosition != _endpointsView.Count - 1)
                            {
                                _endpointsView.MoveCurrentToNext();
                            }
                        });
                    }
                    break;
                case Key.Tab:
                    // Marked handled so focus stays in the input. Completion happens on release.
                    e.Handled = true;

                    break;
            }
        }

        public void OnKeyReleased(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    // Connects only with the sort popup closed, a valid selection, and a press
                    // recorded by OnKeyPressed.
                    if (!IsSortOpen && CanConnect && _handledPress.ContainsKey(e.Key))
                    {
                        Execute.Dispatch(DispatcherPriority.ApplicationIdle, OnOkClicked);
                    }

                    break;
                case Key.Escape:
                    // Escape first closes an open sort popup and cancels the dialog only when no
                    // popup is open.
                    if (IsSortOpen)
                    {
                        IsSortOpen = false;
                    }
                    else if (_handledPress.ContainsKey(e.Key))
                    {
                        Execute.Dispatch(DispatcherPriority.ApplicationIdle, OnCancelClicked);
                    }

                    break;
                case Key.F5:
                    OnRefreshClicked();

                    break;
                case Key.Tab:
                    if (!string.Equals(Input, InputSuggestion))
                    {
                        Input = InputSuggestion;

                        // Set to false and then true, so the value changes on every Tab, even when
                        // it was already true.
                        MoveInputSelectionToEnd = false;
                        MoveInputSelectionToEnd = true;
                    }

                    break;
                case Key.Up:

                    break;
                case Key.Down:

                    break;
            }

            // Removed on every release, so each Return or Escape action needs a fresh press.
            _handledPress.Remove(e.Key);
        }

        /// <summary>
        /// Input and selection are captured before RefreshEndpoints, because the refresh can change
        /// the view's current item. The captured input serves as a fallback. Whatever branch runs,
        /// Input is cleared and the window closes afterwards.
        /// </summary>
        public void OnOkClicked()
        {
            Log.Info(Tag, "connect");

            if (_presentAddress != null)
            {
                var isvalid = CanConnect;
                var preinput = Input;
                var preendpoint = SelectedEndpoint;

                RefreshEndpoints();

                var input = Input;
                var endpoint = SelectedEndpoint;

                if (isvalid && endpoint != null)
                {
                    // For the placeholder the typed hostname is used. For other entries the
                    // address is used, falling back to the hostname when the address is blank.
                    var address = ReferenceEquals(endpoint, _userEnteredEndpoint) 
                        ? endpoint.Hostname
                        : !string.IsNullOrWhiteSpace(endpoint.Address)
                            ? endpoint.Address
                            : endpoint.Hostname;

                    // Example: "present:host-a?code=1234" connects to host-a with code 1234.
                    // "present:host-a" gives an empty code, because the unmatched group's Value is
                    // empty.
                    var matches = PresentExpression.Matches(address);
                    if (matches.Count == 0)
                    {
                        var selected = endpoint.Endpoint;

                        if (_presentEndpoint != null && selected != null && selected.Service != null)
                        {
                            Log.Info(Tag, "connect  DISCOVERED  endpoint= {0}", endpoint);
                            _presentEndpoint(this, selected);
                        }
                        else
                        {
                            Log.Info(Tag, "connect  SELECTED  endpoint= {0}", endpoint);
                            _presentAddress(this, endpoint.Hostname, address, endpoint.Code, endpoint.IsLoginRequired);
                        }
                    }
                    else
                    {
                        Log.Info(Tag, "connect  URL  {0}", address);

                        var match = matches[0];
                        var hostname = match.Groups["hostname"];
                        var code = match.Groups["code"];

                        _presentAddress(this, hostname.Value, hostname.Value, code.Value, false);
                    }
                }
                else
                {
                    // Reached when nothing valid was selected. The raw typed text, or the text
                    // captured before the refresh, is sent as both hostname and address with no
                    // code.
                    Log.Debug(Tag, "connect  NO SELECTED ENDPOINT  valid= {0}  endpoint= {1}  pre-endpoint= {2}  input= {3}  pre-input", isvalid, endpoint, preendpoint, input, preinput);

                    if (string.IsNullOrWhiteSpace(input))
                    {
                        input = preinput;
                    }

                    if (!string.IsNullOrWhiteSpace(input))
                    {
                        Log.Info(Tag, "connect  INPUT  endpoint= {0}", input);
                        _presentAddress(this, input, input, string.Empty, false);
                    }
                }
            }
            else
            {
                Log.Info(Tag, "connect  NO VALID HANDLER");
            }

            Input = string.Empty;
            
            TryClose();
        }

        public void OnCancelClicked()
        {
            // Clearing Input before closing also removes the placeholder and resets the filter for
            // the next Show.
            Input = string.Empty;

            TryClose();
        }

        public void OnValidateDraggedFiles(DragEventArgs args)
        {
            DeviceConfigs.ValidateDraggedFiles(args);
        }

        public void OnFileDropped(DragEventArgs args)
        {
            // Receives three callbacks: one for a list of devices, one for a single device, and
            // one for failures.
            DeviceConfigs.FileDropped(args, OnOpenedDeviceList, OnOpenedDevice, OnOpenDroppedFileFailed);
        }

        private void OnOpenedDeviceList(string path, IList<Device> devices)
        {
            _work.Queue(OnOpenedDeviceListTask, path, devices);
        }

        /// <summary>
        /// Same as LoadDeviceFileTask, except the devices are already parsed. Only the difference
        /// from the previous list is merged in.
        /// </summary>
        private void OnOpenedDeviceListTask(string path, IList<Device> devices)
        {
            Log.Info(Tag, "device.list-file.open  filename= {0}", path);

            RoomlistPath = path;
            var old = RoomlistDevices;
            RoomlistDevices = devices;
            MergeDevices(old, devices);
        }

        /// <summary>
        /// A single dropped device connects immediately, with its own name, address and code and no
        /// login requirement, then closes the dialog. Nothing happens when no address handler was
        /// given.
        /// </summary>
        private void OnOpenedDevice(string path, Device device)
        {
            if (_presentAddress == null)
            {
                return;
            }

            Log.Info(Tag, "device.file.open  filename= {0}", path);

            _presentAddress(this, device.Name, device.Address, device.Code, false);
            Input = string.Empty;
            
            TryClose();
        }

        private void OnOpenDroppedFileFailed(DeviceConfigs.Result result, string path, string message)
        {
            Log.Error(Tag, "device.dropped-file.failed  result= {0}  filename= {1}  message= {2}", result, path, message);
        }

        private readonly ZalbeRaService _sender;
        /// <summary>
        /// Typed as ScreenEx, but the filter, selection and merge code cast every item to
        /// ReceiverEndpointViewModel.
        /// </summary>
        private readonly BindableUiCollectionEx<ScreenEx> _endpoints;
        private readonly ListCollectionView _endpointsView;
        private ListBox _endpointsListBox;
        private readonly BindableUiCollectionEx<DiscoverSortOptionsViewModel> _endpointsSort;
        private readonly ListCollectionView _endpointsSortView;
        private SelectButtonViewModel _okButton;
        private SelectButtonViewModel _cancelButton;
        private CircleSelectButtonViewModel _refreshButton;
        private CircleSelectButtonViewModel _clearInputButton;
        private CircleSelectButtonViewModel _sortButton;
        private string _prompt;
        private string _input;
        private readonly OnPresentAddress _presentAddress;
        private readonly OnPresentEndpoint _presentEndpoint;        
        /// <summary>
        /// The queue that all *Task methods are posted to, keeping reloads, merges and show
        /// requests off the caller's thread.
        /// </summary>
        private readonly BackgroundTaskQueue _work = new BackgroundTaskQueue("task.discover.work");
        private bool _setCodeInputFocus;
        private bool _showCodePrompt;
        private bool _enableInputPrompt = true;
        /// <summary>
        /// Null whenever no debounced refresh is pending.
        /// </summary>
        private DispatcherTimer _refershViewTimer;
        private ReceiverEndpointViewModel _selectedEndpoint;
        private readonly ReceiverEndpointViewModel _userEnteredEndpoint;
        private bool _canConnect;
        /// <summary>
        /// Guards writes of _insertingEndpoints. The flag is true while a reload, merge or
        /// placeholder insert is changing _endpoints.
        /// </summary>
        private readonly object _syncInsertion = new object();
        private bool _showSearching;
        private string _endpointsCount;
        private readonly string _selectedLevel = Properties.Resources.selected;
        private readonly string _clearTextTooltip = Properties.Resources.tooltip_clear_text;
        private readonly string _refresTooltip = Properties.Resources.tooltip_refresh;
        private readonly string _refreshinTooltip = Properties.Resources.tooltip_refreshing;
        private readonly string _sortReceiverListTooltip = Properties.Resources.tooltip_sort_receiver_list;
        private string _roomlistPath;
        private IList<Device> _roomlistDevices;
        private bool _insertingEndpoints;
        private bool _allowFileDrop = true;
        private bool _isSortOpen;
        private bool _ignoreFirstClick;
        /// <summary>
        /// Only whether a key is present matters. The stored value is always true.
        /// </summary>
        private readonly Dictionary<Key, bool> _handledPress = new Dictionary<Key, bool>();
        private bool _showSelected;
        private double _sortPopupHorizontalOffset;
        /// <summary>
        /// Set by DelayedSearch and consumed by the next ShowTask, which starts a search. A real
        /// Search clears it.
        /// </summary>
        private bool _isSearchDelayed;
        private bool _hasSearched;
        private bool _moveInputSelectionToEnd;
        private string _inputSuggestion;

        private static string Tag = "zalbera.discover";

        /// <summary>
        /// Matches text beginning with "present:", ignoring case. hostname takes everything up to
        /// an optional "?code=", and code takes the rest.
        /// </summary>
        private static readonly Regex PresentExpression = new Regex(@"^present:(?<hostname>[^?]+)(\?code=(?<code>.*))?", RegexOptions.IgnoreCase);
    }
}
