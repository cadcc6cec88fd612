/*
 * Represents one display as a selectable video source. The constructor fixes the screen, the
 * extended flag and the display number. Setting Id then derives the default name, image and icon,
 * and selection or name changes rebuild two labels: one marks the current source and one marks the
 * default read from the application settings. SetAsDefault saves this source's name as the default
 * and asks the shell to refresh. The static Show and OnHideHints pair share the source list and a
 * timer to open a transparent hint window over each non-extended display, then close them all on a
 * second Show, a hint click or after ten seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;
using zalbera.utilities;
using zalbera.utilities.controls;
using Crestron.Zalbera.Presentation.Core;
using Caliburn.Micro;
using Crestron.Zalbera.Common.Impl;
using Rectangle = System.Drawing.Rectangle;
using Screen = System.Windows.Forms.Screen;
using AspectRatio = Crestron.Zalbera.Presentation.Core.DisplayManager.AspectRatio;
using System.Windows.Shapes;
using System.ComponentModel.Composition;
using System.Text.RegularExpressions;
using Wpf.Toolkit.Extensions;
using App = System.Windows.Application;
using SystemControlType = System.Windows.Forms.Control;
using VisibilityType = System.Windows.Visibility;
using zalbera.ViewModels;
using Crestron.Zalbera.Presentation.Core.Enums;
using Logger = Crestron.Zalbera.Common.Impl.Logger;

namespace zalbera.services.properties
{
    [Export]
    public class VideoSourceViewModel : ItemViewModel
    {
        /// <summary>
        /// Logging category passed to every log call in this class.
        /// </summary>
        private const string Tag = "video.sources";

        /// <summary>
        /// Shared by all instances; holds the list given to Show while hints are visible and is
        /// null otherwise.
        /// </summary>
        private static IEnumerable<VideoSourceViewModel> _sources;

        private readonly Screen _screen;
        private readonly bool _isExtended;
        private int _id;
        private VideoSource _display;
        private Path _image;
        private Geometry _icon;
        private Size? _dpi;
        private readonly string _monitorDevicePath;
        /// <summary>
        /// One-shot flag: the first UpdateConfiguredSourceName call after construction consumes it
        /// and selects this source if it is the saved default.
        /// </summary>
        private bool _setDefaultFromConfig;
        /// <summary>
        /// While true, OnIsSelectedChanged skips refreshing the default label; SetAsDefault sets it
        /// only around its own label update.
        /// </summary>
        private bool _setDefaultFromMenuClick;
        /// <summary>
        /// Set while UpdateConfiguredSourceName itself selects the source, so the IsSelected change
        /// it causes does not run that method again.
        /// </summary>
        private bool _isSelectedReentryGuard;
        private string _name = string.Empty;
        private string _nameSelected = string.Empty;
        private static IEnumerable<VideoSourceViewModel> Sources
        {
            // Reads filter out extended sources, so hints are opened and closed only for
            // non-extended ones; writes store the list as given.
            get { return _sources.Where( x => !x.IsExtended ); }
            set { _sources = value; }
        }
        private string _configuredSourceNameView;
        /// <summary>
        /// Captures the digits after \\.\DISPLAY in a device name, e.g. \\.\DISPLAY2 yields 2,
        /// while the virtual pseudo name leaves the group empty.
        /// </summary>
        private static readonly Regex PresentExpression = new Regex( @"\\\\\.\\DISPLAY(?<number>\d*)", RegexOptions.IgnoreCase );

        /// <summary>
        /// Non-null exactly while hints are showing; Show uses it to decide between opening and
        /// closing them.
        /// </summary>
        private static DispatcherTimer HideHintTimer { get; set; }

        public static void Show( IEnumerable<VideoSourceViewModel> sources )
        {
            // A second Show while hints are up works as a toggle and closes them instead of
            // opening more.
            if( HideHintTimer != null )
            {
                OnHideHints();
                return;
            }

            Sources = sources;
            // This constructor starts the timer, so the hints close by themselves after ten
            // seconds unless closed earlier.
            HideHintTimer = new DispatcherTimer( TimeSpan.FromSeconds( 10 ), DispatcherPriority.Background, ( s, e ) => OnHideHints(), Dispatcher.CurrentDispatcher );
            foreach( var source in Sources ) source.Show();
        }

        private static void OnHideHints()
        {
            // Stopped first so a tick cannot fire again while the windows close or after a click
            // has already closed them.
            if( HideHintTimer != null ) HideHintTimer.Stop();

            try
            {
                foreach( var source in Sources )
                {
                    try
                    {
                        // Each close is guarded on its own so one failing window does not keep the
                        // rest open.
                        source.TryClose();
                    }
                    catch( Exception ) { }
                }
            }
            finally
            {
                // Cleared in finally so the next Show starts fresh even if enumerating the sources
                // threw.
                HideHintTimer = null;
                Sources = null;

                IoC.Get<ShellViewModel>().BringAppToForeground();
            }
        }

        public int Id
        {
            get { return _id; }
            // Changing Id drives naming and artwork through OnIdChanged.
            set { UpdateProperty( ref _id, value, OnIdChanged ); }
        }

        /// <summary>
        /// A screenless instance reports a fixed pseudo device name; ExtractDisplay finds no digits
        /// after DISPLAY in it and returns InvalidSource.
        /// </summary>
        public string DeviceName => _screen != null ? _screen.DeviceName : IsVirtual ? @"\\.\DISPLAY\VIRTUAL" : string.Empty;

        public bool IsPrimary => _screen != null && _screen.Primary;

        public bool IsExtended => _isExtended;

        public bool IsVirtual => _screen == null;

        public int BitsPerPixel => _screen != null ? _screen.BitsPerPixel : 0;

        public Rectangle Bounds => _screen != null ? _screen.Bounds : Rectangle.Empty;

        public Rectangle WorkingArea => _screen != null ? _screen.WorkingArea : Rectangle.Empty;

        public VideoSource Display
        {
            get { return _display; }
            set { UpdateProperty( ref _display, value, "Display" ); }
        }

        public Path Image
        {
            get { return _image; }
            set { UpdateReference( ref _image, value, "Image" ); }
        }

        public Geometry Icon
        {
            get { return _icon; }
            set { UpdateReference( ref _icon, value, "Icon" ); }
        }

        public AspectRatio AspectRatio => _screen != null ? _screen.GetAspectRatio() : AspectRatio.Empty;

        public string MonitorDevicePath => _monitorDevicePath;

        public bool IsCrestronVirtualDisplay { get; set; }

        public Size Dpi
        {
            get
            {
                // Computed on first read and then fixed; a screenless source uses 96 x 96, others
                // the monitor's effective DPI.
                if( !_dpi.HasValue )
                {
                    if( _screen == null ) _dpi = new Size( 96.0, 96.0 );
                    else
                    {
                        var size = _screen.GetCapabilities().MonitorEffectiveDpiSize;
                        _dpi = new Size( size.X, size.Y );
                    }
                }

                return (Size)_dpi;
            }
        }

        public Rectangle ShowBounds
        {
            get
            {
                // Converts device pixels to WPF units by dividing by the scale factor and
                // flooring, e.g. bounds 1920,0 1920x1080 at factor 1.5 give 1280,0 1280x720.
                var scaleFactor = WpfExtension.DpiScaleFactor;
                var b = Bounds;
                return new Rectangle( (int)Math.Floor( b.Left / scaleFactor ), (int)Math.Floor( b.Top / scaleFactor ), (int)Math.Floor( b.Width / scaleFactor ), (int)Math.Floor( b.Height / scaleFactor ) );
            }
        }

        /// <summary>
        /// Selection refreshes the current-source label and, unless a menu-driven default update is
        /// running, the default label too.
        /// </summary>
        protected override void OnIsSelectedChanged( bool old, bool @new )
        {
            base.OnIsSelectedChanged( old, @new );

            UpdateSourceName( SourceName, @new );

            // ReSharper disable once RedundantBoolCompare
            if( _setDefaultFromMenuClick == false ) UpdateConfiguredSourceName( SourceName );
        }

        public string SourceName
        {
            get { return _name; }
            set { UpdateProperty( ref _name, value, OnSourceNameChanged ); }
        }

        /// <summary>
        /// A rename rebuilds both labels from the new name.
        /// </summary>
        private void OnSourceNameChanged( string old, string @new )
        {
            NotifyOfPropertyChange( "SourceName" );

            UpdateSourceName( @new, IsSelected );
            UpdateConfiguredSourceName( SourceName );
        }

        public string SourceNameView
        {
            get { return _nameSelected; }
            protected set { UpdateProperty( ref _nameSelected, value, OnSourceNameViewChanged ); }
        }

        private void OnSourceNameViewChanged( string old, string @new )
        {
            NotifyOfPropertyChange( "SourceNameView" );
        }

        /// <summary>
        /// Appends the localized current-source text in parentheses when selected; otherwise the
        /// label is the bare name.
        /// </summary>
        private void UpdateSourceName( string name, bool selected )
        {
            SourceNameView = name + ( selected ? " (" + Properties.Resources.video_source_current + ")" : "" );
        }

        public string ConfiguredSourceNameView
        {
            get { return _configuredSourceNameView; }
            protected set { UpdateProperty( ref _configuredSourceNameView, value, OnConfiguredSourceNameViewChanged ); }
        }

        private void OnConfiguredSourceNameViewChanged( string old, string @new )
        {
            NotifyOfPropertyChange( "ConfiguredSourceNameView" );
        }

        /// <summary>
        /// Sets IsDefault by comparing the name with the saved default display, then builds the
        /// menu label with the localized default suffix when they match. Returns at once while the
        /// reentry guard is set.
        /// </summary>
        private void UpdateConfiguredSourceName( string name )
        {
            if( _isSelectedReentryGuard ) return;
            var settings = IoC.Get<app.Settings.Settings>();
            IsDefault = settings.DefaultDisplay == name;
            // Consumed on the first call, so the saved default is auto-selected only on the first
            // refresh after construction.
            if( _setDefaultFromConfig )
            {
                _setDefaultFromConfig = false;
                if( IsDefault )
                {
                    try
                    {
                        _isSelectedReentryGuard = true;
                        IsSelected = true; // will not re-enter UpdateConfiguredSourceName since the reentry guard is true
                    }
                    finally
                    {
                        _isSelectedReentryGuard = false;
                    }
                }
            }

            var nameDefault = name + ( IsDefault ? " (" + Properties.Resources.video_source_default + ")" : "" );
            Logger.Log.Info( Tag, "VideoSource[" + SourceName + "].UpdateConfiguredSourceName. Video Source Option menu name: " + nameDefault );
            ConfiguredSourceNameView = nameDefault;
        }

        public bool IsDefault { get; set; }
        public bool CrestronVirtualReady { get; set; }

        public void OnMenuVideoSourceClicked()
        {
            SetAsDefault( true );
        }

        /// <summary>
        /// Saves this source's name as the default before relabeling, so the following
        /// UpdateConfiguredSourceName reads the new value and sets IsDefault to true.
        /// </summary>
        public void SetAsDefault( bool setFromMenuClick = false )
        {
            Logger.Log.Info( Tag, "VideoSource[{0}].OnMenuVideoSourceClicked", SourceName );
            var settings = IoC.Get<app.Settings.Settings>();
            settings.DefaultDisplay = SourceName;
            settings.Save();

            if( setFromMenuClick )
            {
                // Keeps OnIsSelectedChanged from refreshing the label again if this update selects
                // the source; it is cleared before the selection at the end of the method.
                _setDefaultFromMenuClick = true;
                try
                {
                    UpdateConfiguredSourceName( SourceName );
                }
                finally
                {
                    _setDefaultFromMenuClick = false;
                }
            }
            else
            {
                UpdateConfiguredSourceName( SourceName );
            }
            // Selecting after the flag is cleared lets OnIsSelectedChanged refresh both labels
            // when the selection actually changes.
            IsSelected = true;
            IoC.Get<ShellViewModel>().UpdateVideoSourceDefaultStatus();
        }

        /// <summary>
        /// Recomputes IsDefault and the default label from the currently saved setting.
        /// </summary>
        public void UpdateDefaultStatus()
        {
            UpdateConfiguredSourceName( SourceName );
        }

        private void OnIdChanged( int old, int @new )
        {

            NotifyOfPropertyChange( "Id" );
            // Primary displays are renamed on every Id change, others only when they have no name
            // yet, and sources flagged as virtual displays keep their name.
            if( IsPrimary || string.IsNullOrEmpty( SourceName ) )
            {
                if( IsCrestronVirtualDisplay == false )
                {
                    // Primary takes precedence over extended; otherwise the new Id fills the
                    // display label's placeholder, e.g. Id 3 is formatted into it as 3.
                    SourceName = IsPrimary
                                     ? Properties.Resources.video_source_primary
                                     : IsExtended
                                           ? Properties.Resources.video_source_extended
                                           : string.Format( Properties.Resources.video_source_display, @new );
                }
            }
            Image = AppResources.GetAppResource<Path>( ImageName( IsExtended, @new ) );
            Icon = AppResources.GetAppResource<Geometry>( IconName( IsExtended, @new ), Geometry.Empty );
        }

        /// <summary>
        /// Maps Ids 1 to 9 to numbered menu image keys; extended sources and any other Id, such as
        /// 0 or 10, get the extended image.
        /// </summary>
        private static string ImageName( bool isExtended, int id )
        {
            if( isExtended ) return "MenuIconMonitorExtended";
            switch( id )
            {
                case 1: return "MenuIconMonitorOne";
                case 2: return "MenuIconMonitorTwo";
                case 3: return "MenuIconMonitorThree";
                case 4: return "MenuIconMonitorFour";
                case 5: return "MenuIconMonitorFive";
                case 6: return "MenuIconMonitorSix";
                case 7: return "MenuIconMonitorSeven";
                case 8: return "MenuIconMonitorEight";
                case 9: return "MenuIconMonitorNine";
                default: return "MenuIconMonitorExtended";
            }
        }

        /// <summary>
        /// Same mapping as ImageName, for the icon resource keys.
        /// </summary>
        private static string IconName( bool isExtended, int id )
        {
            if( isExtended ) return "IconMonitorExtended";
            switch( id )
            {
                case 1: return "IconMonitorOne";
                case 2: return "IconMonitorTwo";
                case 3: return "IconMonitorThree";
                case 4: return "IconMonitorFour";
                case 5: return "IconMonitorFive";
                case 6: return "IconMonitorSix";
                case 7: return "IconMonitorSeven";
                case 8: return "IconMonitorEight";
                case 9: return "IconMonitorNine";
                default: return "IconMonitorExtended";
            }
        }

        /// <summary>
        /// The public constructors all build non-extended sources; a null screen makes a virtual
        /// one.
        /// </summary>
        public VideoSourceViewModel( Screen screen, string monitorDevicePath, bool setDefaultFromConfig ) : this( screen, false, monitorDevicePath, setDefaultFromConfig ) { }
        public VideoSourceViewModel( Screen screen, string monitorDevicePath ) : this( screen, false, monitorDevicePath, false ) { }
        public VideoSourceViewModel( Screen screen ) : this( screen, false, null, false ) { }
        /// <summary>
        /// For derived classes building the extended source: no screen, extended, no device path.
        /// </summary>
        protected VideoSourceViewModel() : this( null, true, null, false ) { }
        protected VideoSourceViewModel( Screen screen, bool isExtended, string monitorDevicePath = null, bool setDefaultFromConfig = false )
        {
            _screen = screen;
            _isExtended = isExtended;
            // Extended sources get the value one past VideoSource.Last; others parse it from
            // DeviceName, which reads _screen, so _screen must be assigned first.
            Display = isExtended ? (VideoSource)( (int)VideoSource.Last + 1 ) : ExtractDisplay( DeviceName );
            _monitorDevicePath = monitorDevicePath;
            _setDefaultFromConfig = setDefaultFromConfig;
        }

        /// <summary>
        /// Returns the display number as a VideoSource, or InvalidSource when nothing matches, the
        /// digits are empty or parsing throws; e.g. \\.\DISPLAY12 gives 12, while a number too
        /// large for int.Parse is caught and logged.
        /// </summary>
        public static VideoSource ExtractDisplay( string name )
        {
            try
            {
                var matches = PresentExpression.Matches( name );
                if( matches.Count == 0 )
                {
                    Logger.Log.Error( Tag, "VideoSource.ExtractDisplayNumber  name= {0}  NO MATCHES", name );
                    return VideoSource.InvalidSource;
                }
                var numberGroup = matches[0].Groups["number"];
                var number = numberGroup.Value;

                if( string.IsNullOrWhiteSpace( number ) )
                {
                    Logger.Log.Warn( Tag, "VideoSource.ExtractDisplayNumber  name= {0}  NO VALID VALUES", name );
                    return VideoSource.InvalidSource;
                }

                var displayNumber = int.Parse( number );
                Logger.Log.Debug( Tag, "VideoSource.ExtractDisplayNumber  name= {0}  number= {1}", name, displayNumber );
                return (VideoSource)displayNumber;
            }
            catch( Exception ex )
            {
                Logger.Log.Error( Tag, "VideoSource.ExtractDisplayNumber  name= {0}  EXCEPTION  {1}", name, ex );
            }
            return VideoSource.InvalidSource;
        }

        /// <summary>
        /// Diagnostic text that reads capabilities from the screen, so it expects an instance with
        /// a screen.
        /// </summary>
        public override string ToString()
        {
            var capabilities = _screen.GetCapabilities();
            return $"VideoSource[{SourceName}|{Id}|{Display}|{DeviceName}|{BitsPerPixel}|bounds{ToAspectRatioString( Bounds )}|area{ToString( WorkingArea )}|properties<{capabilities}>]";
        }

        private static string ToString( Rectangle rectangle )
        {
            return string.Format( "<{0} , {1} , {2} , {3}> <{4} x {5}>",
                                  rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom, rectangle.Width, rectangle.Height );
        }

        /// <summary>
        /// Adds the recognized aspect ratio label to the rectangle text; when AspectRatio.Get
        /// yields a blank label the plain format is used.
        /// </summary>
        private static string ToAspectRatioString( Rectangle rectangle )
        {
            var aspectRatio = AspectRatio.Get( rectangle.Width, rectangle.Height );
            return string.IsNullOrWhiteSpace( aspectRatio.Label )
                       ? ToString( rectangle )
                       : string.Format( "<{0} , {1} , {2} , {3}> <{4} x {5}> <{6}>",
                                        rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom, rectangle.Width, rectangle.Height, aspectRatio.Label );
        }

        /// <summary>
        /// Opens a borderless, transparent, topmost window with no taskbar entry that covers this
        /// display's ShowBounds, using the Hint view context with this view model as its model.
        /// </summary>
        private void Show()
        {
            var windowManager = IoC.Get<IWindowManager>();
            var settings = IoC.Get<app.Settings.Settings>();

            var bounds = ShowBounds;
            Logger.Log.Debug( Tag, "VideoSource[{0}].Show  in= {1}  out= {2}", SourceName, ToAspectRatioString( Bounds ), ToAspectRatioString( bounds ) );

            var settingsDictionary = new Dictionary<string, object>
                           {
                               {"ShowInTaskbar", false},
                               {"WindowStartupLocation", WindowStartupLocation.Manual},
                               {"WindowStyle", WindowStyle.None},
                               {"ResizeMode", ResizeMode.NoResize},
                               { "SizeToContent", SizeToContent.Manual },
                               {"AllowsTransparency", true},
                               {"Background", new SolidColorBrush(Colors.Transparent)},
                               {"Title", SourceName},
                               {"Left", bounds.Left},
                               {"Top", bounds.Top},
                               {"Width", bounds.Width},
                               {"Height", bounds.Height},
                               {"Topmost", true},
                               { "FlowDirection", settings.GetFlowDirection() }
                           };

            windowManager.ShowWindow( this, "@view.Hint", settingsDictionary );
        }

        public void OnHintClicked()
        {
            OnHideHints();
        }

        /// <summary>
        /// Two sources are equal when their device names match ordinally, so all screenless sources
        /// compare equal to each other.
        /// </summary>
        public override bool Equals( object obj )
        {
            var source = obj as VideoSourceViewModel;
            if( source == null ) return false;
            return string.CompareOrdinal( source.DeviceName, DeviceName ) == 0;
        }

        /// <summary>
        /// Mixes the screen's hash with the device name's hash; a screenless source contributes 0
        /// for the screen part.
        /// </summary>
        public override int GetHashCode()
        {
            return ( ( _screen != null ? _screen.GetHashCode() : 0 ) * 397 ) ^ DeviceName.GetHashCode();
        }
    }
}
