/*
 * Opens and runs the diagnostics dialog as a Caliburn.Micro screen. Launch checks the static
 * IsShowing flag, then asks the window manager to show a fixed-size, non-resizable window around a
 * new instance. When the screen initializes, it builds the tab collection and its default
 * collection view, adds one performance page and makes that page active. Activation sets
 * IsShowing. Deactivation clears it, drops the active tab and deactivates every page. Changing
 * ActiveTab deactivates the previous page and activates the new one.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Data;
using zalbera.app.Settings;
using zalbera.dialogs.diagnostics.pages;
using zalbera.Properties;
using Settings = zalbera.app.Settings.Settings;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using Crestron.Zalbera.Common.Impl.Logger;
using Wpf.Toolkit.Extensions;
using Log = Crestron.Zalbera.Common.Impl.Logger.Log;

namespace zalbera.dialogs.diagnostics
{
    [Export(typeof(DiagnosticsViewModel))]
	public class DiagnosticsViewModel : ScreenEx
	{
		#region private fields
        private static object _sync = new object();
        /// <summary>
        /// Static, so it is shared by every instance; OnActivate sets it and OnDeactivate clears
        /// it, and Launch uses it to avoid opening a second window.
        /// </summary>
        private static bool _isShowing = false;

	    private DiagnosticPage _activeTab;
		private BindableUiCollectionEx<DiagnosticPage> _tabs;
        private ListCollectionView _tabsView;

        #endregion

        #region properties

	    public static void Launch()
	    {
            // The flag becomes true only when the new screen's OnActivate runs, so this check
            // stops a second launch only after the first window has activated.
            if (IsShowing)
            {
                return;
            }

            IWindowManager manager = IoC.Get<IWindowManager>();
            Settings settings = IoC.Get<Settings>();
            // The window manager applies these window properties; the title is the menu label with
            // every underscore removed.
            var dictionary = new System.Collections.Generic.Dictionary<string, object>
            {
                {"ShowInTaskbar", false},
                {"WindowStartupLocation", WindowStartupLocation.CenterOwner},
                {"WindowStyle", WindowStyle.SingleBorderWindow},
                {"ResizeMode", ResizeMode.NoResize},
                {"SizeToContent", SizeToContent.WidthAndHeight},
                {"AllowsTransparency", false}, //Must be disabled to receive Zalbera interactions
                {"Background", new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White)},
                {"Title", Resources.menu_diagnostics.Replace("_", string.Empty)},
                {"Left", 10}, {"Top",10},{"Width",480},{"Height", 270},
                {"Topmost", false},
                {"FlowDirection", settings.GetFlowDirection()}
            };
            manager.ShowWindow(new DiagnosticsViewModel(), null, dictionary);

        }

        public static bool IsShowing
        {
            get { return _isShowing; }
            set
            {
                lock (_sync)
                {
                    _isShowing = value;
                }
            }
        }

		/// <summary>
		/// Gets or sets the active item.
		/// </summary>
		/// <value>The active item.</value>
        public DiagnosticPage ActiveTab
		{
            get { return _activeTab; }
            // UpdateReference is given OnActiveTabChanged, which receives the previous and new
            // page so their activation states can be swapped.
            set { UpdateReference(ref _activeTab, value, OnActiveTabChanged); }
        }

		/// <summary>
		/// The old page is deactivated without closing, so it can be activated again later; a null
		/// or non-activatable value on either side is skipped before the change notification.
		/// </summary>
		private void OnActiveTabChanged(ScreenEx old, ScreenEx @new)
		{
			var oldScreenEx = old as IDeactivate;
			if (oldScreenEx != null)
			{
				oldScreenEx.Deactivate(false);

			}
			var newScreenEx = @new as IActivate;
			if (newScreenEx != null)
			{
				newScreenEx.Activate();
			}
            NotifyOfPropertyChange("ActiveTab");
        }

		/// <summary>
		/// Gets or sets ths Tabs.
		/// </summary>
		/// <value>The Tabs.</value>
		public BindableUiCollectionEx<DiagnosticPage> Tabs
		{
			get { return _tabs; }
			set
			{
				UpdateReference(ref _tabs, value,
					"Tabs");
			}
		}

		/// <summary>
		/// Gets or sets the Tabs view.
		/// </summary>
		/// <value>The Tabs view.</value>
		public ListCollectionView TabsView
		{
			get { return _tabsView; }
			set
			{
				UpdateReference(ref _tabsView, value,
					"TabsView");
			}
		}

        #endregion

		#region base class overrides

		protected override void OnInitialize()
		{
			Log.Info(DisplayName, "OnInitialize");

			InitializeTabs();

			base.OnInitialize();
		}

		protected override void OnActivate()
		{
			Log.Info(DisplayName, "OnActivate");

            IsShowing = true;
            base.OnActivate();
		}

		protected override void OnDeactivate(bool close)
		{
            Log.Info(DisplayName, "OnDeactivate  close= {0}", close);
            IsShowing = false;
            // Setting ActiveTab to null deactivates the current page through OnActiveTabChanged;
            // the loop then passes the real close flag to every page, including that one.
            ActiveTab = null;
			foreach (DiagnosticPage screen in Tabs)
			{
				screen.Deactivate(close);
			}
			base.OnDeactivate(close);
		}

		#endregion

        #region private methods

        /// <summary>
        /// Called from OnInitialize, before base initialization. The cast requires the default view
        /// of Tabs to be a ListCollectionView; any other view type throws InvalidCastException.
        /// </summary>
        private void InitializeTabs()
		{
		    Tabs = new BindableUiCollectionEx<DiagnosticPage>();
            TabsView = (ListCollectionView)CollectionViewSource.GetDefaultView(Tabs);
            var page1 = new PerformancePageViewModel();
            Tabs.Add(page1);
            ActiveTab = page1;
		}

        #endregion
	}
}
