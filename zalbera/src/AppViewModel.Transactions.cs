/*
 * Holds part of the main view model's state, including connection, tooltip, volume and clock
 * fields, plus a small handle-based guard and launch-string parsing. CommandGuard gives out
 * nonzero numbered handles under one lock. TryExecute hands one out only while none is
 * outstanding, and Complete releases it. GetUriPathAndCode first calls ParseUriScheme to check the
 * input and split it into scheme, path and query collection. It then walks the query keys to pick
 * out the code, show and close values, returning false on any rejection or exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Timers;
using System.Web;
using System.Windows;
using Caliburn.Micro;
using CSharp.Toolkit;
using CSharp.Toolkit.Commands;
using CSharp.Toolkit.Extensions;
using CSharp.Toolkit.Helpers;
using CSharp.Toolkit.Logging;
using CSharp.Toolkit.Mvvm;
using CSharp.Toolkit.Networking;
using CSharp.Toolkit.Collections;
using CSharp.Toolkit.Tasks;
using CSharp.Toolkit.Windows.Input;
using Caliburn.Micro.Toolkit.ComponentModel;
using zalbera.app;
using zalbera.app.models;
using zalbera.app.Exceptions;
using zalbera.app.Settings;
using zalbera.audio;
using zalbera.helpers;
using zalbera.plugins;
using zalbera.plugins.vncviewer;
using zalbera.updater;
using zalbera.updater.models;
using zalbera.utilities;
using zalbera.utilities.controls;
using zalbera.utilities.controls.progress;
using zalbera.utilities.metrics;
using LiveCharts;
using LiveCharts.Configurations;
using zalbera.utilities.pointmapper;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using NetworkSettings = zalbera.utilities.NetworkSettings;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using zalbera.service;
using System.Diagnostics.CodeAnalysis;
using MessageBox = DialogBox.MessageBox;
using zalbera.utilities.updater;
using m360.Networking;

namespace zalbera
{
    public partial class AppViewModel : ScreenEx, IMMNotificationClient
    {
        private enum CleanupState
        {
            None,
            CleanupRequested,
            CleanupCompleted
        }

        private enum SenderOpeningMode
        {
            None,
            Inputfile,
            UriPath,
            SetupIpAddress,
            ShowConnectDialog
        }

        /// <summary>
        /// Category strings passed as the first argument to Log.Info; of these, only App is used in
        /// this part.
        /// </summary>
        private static class Tag
        {
            public const string Sender = "sender";
            public const string App = "view";
            public const string System = "system";
            public const string Video = "video";
            public const string Audio = "audio";
            public const string Canvas = "canvas"; 
        }

        private readonly CommandGuard _transportsGuard = new CommandGuard();

        /// <summary>
        /// Tracks outstanding handles in a list guarded by _sync, so every member sees a consistent
        /// count across threads.
        /// </summary>
        private class CommandGuard
        {
            /// <summary>
            /// Returns false with handle 0 while any handle is still outstanding; otherwise issues
            /// one through Execute. The nested lock in Execute is safe because Monitor locks are
            /// reentrant on the same thread. Presetting 0 works as the failure value since Execute
            /// never returns 0.
            /// </summary>
            public bool TryExecute(out long handle)
            {
                lock (_sync)
                {
                    handle = 0;

                    if (_handles.Count != 0)
                        return false;

                    handle = Execute();
                    return true;
                }
            }

            /// <summary>
            /// Issues a handle even when others are outstanding, so only TryExecute enforces
            /// exclusivity.
            /// </summary>
            public long Execute()
            {
                lock (_sync)
                {
                    // In the default unchecked context the counter wraps from long.MaxValue to
                    // long.MinValue and later climbs through -1 to 0. The skip below turns that 0
                    // into 1, keeping 0 free to mean no handle.
                    _handle++;
                    if (_handle == 0)
                        _handle++;

                    _handles.Add(_handle);
                    return _handle;
                }
            }

            /// <summary>
            /// Removing a handle that was never issued, or was already completed, leaves the list
            /// unchanged.
            /// </summary>
            public void Complete(long handle)
            {
                lock (_sync)
                {
                    _handles.Remove(handle);
                }
            }

            private readonly object _sync = new object();
            private readonly List<long> _handles = new List<long>();
            private long _handle;
        }

        private readonly object _cleanupSync = new object();
        private readonly object _videoSourceLock = new object();
        private int _cleanupRetriesAllowed = 10;

        private readonly BackgroundTaskQueue _work = new BackgroundTaskQueue("task.main.work");

        // =====  INITIALIZATION  =====

        #region Init Method Region

        private bool _isInitializing = true;

        #endregion

        private ModeType _mode = ModeType.Released;
        private bool _allowFileDrop = true;

        private readonly ProgressBarViewModel _progressBar = new ProgressBarViewModel();
        private readonly TaskbarIcon _taskbarIcon = new TaskbarIcon();

        // notifyicon

        #region NotifyIcon region
        private string _audioProjectionTooltip = Properties.Resources.tooltip_audio_projection;
        private string _videoSourceTooltip = Properties.Resources.tooltip_video_source;
        private string _screenPositionTooltip = Properties.Resources.tooltip_screen_position;
        private string _remoteViewTooltip = Properties.Resources.tooltip_remote_view;
        private string _identifyVideoSourcesTooltip = Properties.Resources.identify_video_sources;
        #endregion

        #region Connection control

        private readonly ExponentialSmoothingTimeSpanAverage _averageResponseTime = new ExponentialSmoothingTimeSpanAverage(56);

        #region IsScreenPositionsEnabled

        private bool _isScreenPositionsEnabled = true;

        #endregion

        #region Username

        private string _username = string.Empty;

        #endregion

        #region Address

        private string _address = string.Empty;

        #endregion

        #region PreviousAddress

        private string _previousAddress = string.Empty;

        #endregion

        #region Code

        private string _code = string.Empty;

        #endregion

        #region ConnectionStatus

        private string _connectionStatus = Properties.Resources.connection_status_disconnected;

        #endregion

        #region IsStopped

        private bool _isStopped = true;

        #endregion

        #region IsRemoteViewSettable

        private bool _isRemoteViewSettable = true;

        #endregion

        #region IsRemoteViewEnabled

        private bool _isRemoteViewEnabled = true;

        #endregion

        #region more/less button for going to minified mode
        private string _expandText = Properties.Resources.more_details;
        #endregion

        #region volume controller
        private double _volumeControlLevel = 100;
        private double _volumeControlMaxLevel = 100;
        private double _volumeControlStep = 5;
        #endregion

        #region Clock

        /// <summary>
        /// The clock strings start at zero to match the new Stopwatch, which is created stopped
        /// with zero elapsed time.
        /// </summary>
        private string _clockHour = "00";
        private string _clockMinute = "00";
        private string _clockSecond = "00";
        private readonly Stopwatch _clock = new Stopwatch();
        private string _statusClock = "00:00:00";

        #endregion

        #endregion


        #region Mode

        #region Window mode

        /// <summary>
        /// Every out value starts as null, so a caller can tell an absent parameter from a present
        /// one. Scheme and path are filled even when the input has no query.
        /// </summary>
        public static bool GetUriPathAndCode(string input, out string scheme, out string path, out string code,
            out string show, out string close)
        {
            scheme = code = path = code = show = close = null;
            try
            {
                string schemeval;
                string pathval;
                NameValueCollection queryCollection;
                if (!ParseUriScheme(input, out schemeval, out pathval, out queryCollection))
                    return false;
                path = pathval;
                scheme = schemeval;
                // ParseUriScheme leaves the collection null when the URI has no query, so this
                // check covers both a missing query and an empty one.
                if (queryCollection != null && queryCollection.Count > 0)
                {
                    var allKeys = queryCollection.AllKeys;
                    // Values are fetched by index with Get(i) so they line up with AllKeys[i]. If
                    // a key appears twice, the later match overwrites the earlier one.
                    for (var i = 0; i < allKeys.Length; i++)
                    {
                        // HttpUtility.ParseQueryString files bare items without an equals sign
                        // under a null key, so such items are skipped here.
                        if (allKeys[i] == null)
                            continue;
                        var param = allKeys[i].Trim();
                        if (!string.IsNullOrWhiteSpace(param))
                        {
                            // Keys are trimmed and lowercased before comparison, so "?Code=x" and
                            // "? code=x" both set code to "x".
                            param = param.ToLower();
                            if (param == UpdaterViewModel.ParamCode)
                            {
                                code = queryCollection.Get(i);
                                continue;
                            }
                            if (param == UpdaterViewModel.ParamShow)
                            {
                                show = queryCollection.Get(i);
                                continue;
                            }
                            if (param == UpdaterViewModel.ParamClose)
                            {
                                close = queryCollection.Get(i);
                                // An empty close value still signals that the parameter was given.
                                // For example, "...?close=" yields a non-empty close, so callers
                                // that test for whitespace treat it as present.
                                if  (string.IsNullOrWhiteSpace(close))
                                    close = "123"; // arbitrary 
                            }
                        }
                    } // for 
                } // if
            }
            catch(Exception exc)
            {
                // Any exception during key handling is logged with a timestamp and reported as
                // failure. Values already assigned to the out parameters remain set.
                Log.Info(Tag.App,"GetSchemeUriPathAndCode timestamp = {0}  exception= {1}",DateTime.Now.ToUsEnglish(), exc);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Outputs start as empty strings and a null collection, and keep those values whenever
        /// false is returned early.
        /// </summary>
        private static bool ParseUriScheme(string input, out string uriScheme, out string uriPath,
            out NameValueCollection queryCollection)
        {
            Log.Info(Tag.App,"ParseUriScheme  input = {0}",input);
            uriScheme = uriPath = string.Empty;
            queryCollection = null;
            try
            {
                // The prefix check lowercases only the input, so an entry in UriSchemes matches
                // only if it is itself lowercase. Input with leading spaces passes here because of
                // Trim, but it may then fail the well-formed check.
                if (string.IsNullOrWhiteSpace(input) || !Uri.IsWellFormedUriString(input, UriKind.RelativeOrAbsolute) ||
                    !UpdaterViewModel.UriSchemes.Any(input.Trim().ToLower().StartsWith))
                    return false;
                Uri uri;
                // Reading Scheme on a relative Uri throws InvalidOperationException. That
                // exception lands in the catch below and makes the method return false.
                if (!Uri.TryCreate(input, UriKind.RelativeOrAbsolute, out uri))
                    return false;
                uriScheme = uri.Scheme;
                // For an input like "scheme:somepath" with no authority, Host is empty, so
                // AbsolutePath ("somepath") is used as the path instead.
                uriPath = uri.Host;
                if (string.IsNullOrEmpty(uriPath)) 
                    uriPath = uri.AbsolutePath;
                Log.Info(Tag.App,"ParseUriScheme  uri scheme = {0}, uriPath = {1}",uriScheme,uriPath);
                var query = uri.Query;
                if (!string.IsNullOrEmpty(query))
                {
                    // ParseQueryString accepts the leading '?' that Uri.Query includes and
                    // URL-decodes the keys and values.
                    queryCollection = HttpUtility.ParseQueryString(query);
                } //if
            }
            catch (Exception exc)
            {
                Log.Info(Tag.App,"ParseUriScheme timestamp= {0}, input= {1}, exception= {2}",DateTime.Now.ToUsEnglish(), input, exc);
                return false;
            }
            return true;
        }

        private readonly object _videoSourceSync = new object();

        #endregion

        #endregion
      } //class AppViewModel
    } //namespace
