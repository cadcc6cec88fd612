/*
 * Keeps the bound list of simulated presenters and creates or tears them down. Each new presenter
 * gets the current endpoint and pincode, a fresh unique device id, a user name and the next colour
 * from an eleven-entry palette that cycles. Removing one presenter or all of them takes them out
 * of the list at once and disposes them on the thread pool, where disposal may wait for each child
 * process. Endpoint must be set before activation for the add button to be enabled.
 */
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using Crestron.Zalbera.Presentation.Core;
using Crestron.Zalbera.Presentation.Core.Interfaces;
using Crestron.Zalbera.Presentation.Core.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using m360.net.ipc;
using m360.net.ipc.commands;
using m360.net.ipc.status;
using Newtonsoft.Json;
using zalbera.utilities.controls.buttons;
using Crestron.Zalbera.Common.Impl;
using zalbera.utilities;
using m360.net.settings;
using WebSocketSharp;
using Color = System.Drawing.Color;

namespace zalbera.ViewModels.tools
{
    [Export]
    public class PresentersToolViewModel : ConductedViewModelBase
    {
        private static int _generator = 0;
        private static readonly object _generatorSync = new object();

        /// <summary>
        /// Returns the next value of a counter shared by all instances, taken under a lock. Past
        /// int.MaxValue the increment wraps negative and the counter restarts at 1, so the ids
        /// handed out are always positive.
        /// </summary>
        private static int GeneratorId
        {
            get
            {
                lock (_generatorSync)
                {
                    _generator++;
                    _generator = _generator > 0 ? _generator : _generator = 1;
                    return _generator;
                }
            }
        }

        /// <summary>
        /// Index into _colorArray of the colour the next presenter gets. Every AddPresenter call
        /// advances it, and it wraps to 0 after the last entry.
        /// </summary>
        private int _currentColor = 0;
        /// <summary>
        /// Maps the indexes 0 to 10 to a colour name and the application brush resource key that
        /// are passed to each presenter.
        /// </summary>
        private Dictionary<int, KeyValuePair<string, string>> _colorArray = new Dictionary<int, KeyValuePair<string, string>>();

        private readonly BindableUiCollectionEx<PresenterToolViewModel> _presenters;

        public IZalbeRaReceiverEndpoint Endpoint { get; set; }
        public string Pincode { get; set; }

        public ListCollectionView PresentersView { get; }

        private SelectButtonViewModel _disconnectAllButton;
        public SelectButtonViewModel DisconnectAllButton
        {
            get { return _disconnectAllButton; }
            set { UpdateReference(ref _disconnectAllButton, value); }
        }

        private SelectButtonViewModel _addPresenterButton;

        public SelectButtonViewModel AddPresenterButton
        {
            get { return _addPresenterButton; }
            set { UpdateReference(ref _addPresenterButton, value); }
        }

        private Visibility _popupvisibility = Visibility.Collapsed;
        public Visibility PopupVisibility { get { return _popupvisibility; } set { UpdateProperty(ref _popupvisibility, value); } }

        private Visibility _listboxvisibility;
        public Visibility ListboxVisibility { get { return _listboxvisibility; } set { UpdateProperty(ref _listboxvisibility, value); } }

        private string _username;
        public string Username { get { return _username; } set { UpdateProperty(ref _username, value); } }

        /// <summary>
        /// The default view is fetched through the dispatcher because WPF collection views belong
        /// to the thread that creates them. The palette order below fixes the colour sequence.
        /// </summary>
        public PresentersToolViewModel(System.Windows.Threading.Dispatcher dispatcher)
        {
            _presenters = new BindableUiCollectionEx<PresenterToolViewModel>();
            PresentersView = dispatcher.Invoke(
                () => (ListCollectionView)CollectionViewSource.GetDefaultView(_presenters));

            KeyValuePair<string, string>[] _kvpArray = {
                new KeyValuePair<string, string>(  Color.Red.Name,          "AM22_RedBrush"         ),
                new KeyValuePair<string, string>(  Color.Green.Name,        "AM22_GreenBrush"       ),
                new KeyValuePair<string, string>(  Color.DodgerBlue.Name,   "AM22_DodgerBlueBrush"  ),
                new KeyValuePair<string, string>(  Color.Gold.Name,         "AM22_GoldBrush"        ),
                new KeyValuePair<string, string>(  Color.Magenta.Name,      "AM22_MagentaBrush"     ),
                new KeyValuePair<string, string>(  Color.Orange.Name,       "AM22_OrangeBrush"      ),
                new KeyValuePair<string, string>(  Color.YellowGreen.Name,  "AM22_YellowGreenBrush" ),
                new KeyValuePair<string, string>(  Color.Blue.Name,         "AM22_BlueBrush"        ),
                new KeyValuePair<string, string>(  Color.Yellow.Name,       "AM22_YellowBrush"      ),
                new KeyValuePair<string, string>(  Color.Violet.Name,       "AM22_VioletBrush"      ),
                new KeyValuePair<string, string>(  Color.DimGray.Name,      "AM22_DimGrayBrush"     )
            };
            for (int i = 0; i < _kvpArray.Length; i++)
            {
                _colorArray.Add(i, _kvpArray[i]);
            }
        }

        /// <summary>
        /// Stores the name in Username even when nothing is added. With no Endpoint no presenter is
        /// created, but the colour index still advances, so that call uses up a colour. Example:
        /// eleven additions use indexes 0 to 10 and the twelfth returns to 0 (Red).
        /// </summary>
        private void AddPresenter(string username)
        {
            Username = username;

            var endpoint = Endpoint;
            var pincode = Pincode;
            if (endpoint != null)
            {
                _presenters.Add(new PresenterToolViewModel(
                    endpoint,
                    pincode,
                    SystemInfo.Computer.GenerateUniqueId(),
                    username,
                    _colorArray[_currentColor].Key,
                    _colorArray[_currentColor].Value
                ));
            }
            _currentColor++;
            if (_currentColor >= _colorArray.Count)
            {
                _currentColor = 0;
            }
        }

        public void RemovePresenter(PresenterToolViewModel presenter)
        {

        }

        public void OnAddPresenterClicked()
        {
            // Default names come from the shared counter, giving User 1, User 2 and so on across
            // all instances of this view model.
            AddPresenter("User " + GeneratorId.ToString());
        }

        /// <summary>
        /// The presenter leaves the list at once; its Dispose runs later on the thread pool.
        /// </summary>
        public void OnDisconnectClicked(PresenterToolViewModel presenter)
        {
            _presenters.Remove(presenter);
            ClosePresenter(presenter);
        }

        public void DisconnectAll()
        {
            OnDisconnectAllClicked();
        }

        /// <summary>
        /// Takes a snapshot before clearing, so the list empties at once while the copies are
        /// closed on a worker thread. Each close queues its own Dispose, so presenters can shut
        /// down concurrently.
        /// </summary>
        public void OnDisconnectAllClicked()
        {
            List<PresenterToolViewModel> presenters = _presenters.ToList();
            _presenters.Clear();

            ThreadPool.QueueUserWorkItem(state => ClosePresenters((IEnumerable<PresenterToolViewModel>)state), presenters);
        }

        /// <summary>
        /// Adds a presenter and hides the popup only when Username, bound from the popup, is
        /// non-empty; with an empty name the popup stays open. The press is marked handled either
        /// way so it is routed no further.
        /// </summary>
        public void OnPopupOkButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ( !Username.IsNullOrEmpty() ) {
                ListboxVisibility = Visibility.Visible;
                PopupVisibility = Visibility.Collapsed;
                AddPresenter(Username);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Hides the popup without adding anything; Username keeps whatever was typed.
        /// </summary>
        public void OnPopupCancelButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListboxVisibility = Visibility.Visible;
            PopupVisibility = Visibility.Collapsed;
            e.Handled = true;
        }

        private void ClosePresenters(IEnumerable<PresenterToolViewModel> presenters)
        {
            foreach (var presenter in presenters)
            {
                ClosePresenter(presenter);
            }
        }

        /// <summary>
        /// Null is ignored. Otherwise Dispose, which can wait on the child process, is queued so
        /// the caller is not blocked.
        /// </summary>
        private void ClosePresenter(PresenterToolViewModel presenter)
        {
            if (presenter != null)
            {
                ThreadPool.QueueUserWorkItem(state => ((PresenterToolViewModel)state).Dispose(), presenter);
            }
        }

        /// <summary>
        /// The buttons are created here rather than in the constructor. The CollectionChanged
        /// handler keeps the clear-all button enabled exactly while at least one presenter is
        /// listed.
        /// </summary>
        protected override void OnInitialize()
        {
            DisconnectAllButton = new SelectButtonViewModel
            {
                IsEnabled = false,                
                UnselectedText = "clear",
                UnselectedIcon = "AM22_PresentingDisconnectGeometry".GetAppResource(Geometry.Empty),
                SelectedText = "clear",
                SelectedIcon = "AM22_PresentingDisconnectGeometry".GetAppResource(Geometry.Empty)
            };

            AddPresenterButton = new SelectButtonViewModel
            {
                IsEnabled = true,
                UnselectedText = "add",
                UnselectedIcon = "AM22_Presenter_Tool_Add".GetAppResource(Geometry.Empty),
                SelectedText = "add",
                SelectedIcon = "AM22_Presenter_Tool_Add".GetAppResource(Geometry.Empty)
            };
            _presenters.CollectionChanged += (sender, args) =>
            {
                DisconnectAllButton.IsEnabled = _presenters.Any(presenter => true);
            };

            base.OnInitialize();
        }

        /// <summary>
        /// This is re-evaluated on every activation, so setting Endpoint changes the add button
        /// only at the next activation.
        /// </summary>
        protected override void OnActivate()
        {
            AddPresenterButton.IsEnabled = Endpoint != null;
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
        }
    }
}
