/*
 * Hosts a WPF client process that a parent process drives over named IPC and that reports client
 * status back to it. Incoming IPC messages are deserialized and pushed either into the settings
 * subject or into the command subject. CreateM360Client turns settings into a replayed stream of
 * settings messages and hands that stream and the command subject to the client. Selected client
 * status updates are fed back as commands or written out over IPC. Startup order matters: PATH is
 * extended before the client exists, and the client exists before IPC messages can arrive.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Reflection;
using System.Text;
using System.Windows;

using Crestron.Zalbera.Common.Impl.Logger;

using m360.net.ipc;
using m360.net.ipc.commands;
using m360.net.ipc.settings;
using m360.net.settings;

using Newtonsoft.Json;

namespace m360.net.client
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Constants

        private const string TAG = "App.Client";

        #endregion

        #region Private Members

        /// <summary>
        /// Seeded with ClientSettings.Default, so the settings pipeline has a value before any IPC
        /// settings message arrives.
        /// </summary>
        private readonly BehaviorSubject<ClientSettings> _settings = new BehaviorSubject<ClientSettings>(ClientSettings.Default);
        /// <summary>
        /// Single command stream that the client consumes; fed both by IPC messages and by the
        /// status subscriptions in CreateM360Client.
        /// </summary>
        private readonly Subject<ClientCommand> _commands = new Subject<ClientCommand>();
        private readonly System.Reactive.Disposables.CompositeDisposable _disposables = new System.Reactive.Disposables.CompositeDisposable();

        private M360Client _client;
        private InterProcessClient _ipc;

        /// <summary>
        /// Captured once per process in the static constructor; LogFile derives its name from it.
        /// </summary>
        private static readonly DateTime Timestamp;

        private static string _applicationPath;
        private static string _dataPath;
        private static string _libraryPath;
        private static string _logfile;

        /// <summary>
        /// EventLoopScheduler runs its work on one dedicated thread.
        /// </summary>
        private static readonly IScheduler _logScheduler;
        private static readonly Subject<LogEntry> _logObserver;

        #endregion

        #region Static Constructor

        static App()
        {
            Timestamp = DateTime.Now;

            _logScheduler = new EventLoopScheduler();
            _logObserver = new Subject<LogEntry>();
        }

        #endregion

        #region Properties

        public static Assembly Host { get { return Assembly.GetExecutingAssembly(); } }

        /// <summary>
        /// Directory of the executing assembly, computed on first read and cached.
        /// </summary>
        public static string ApplicationPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_applicationPath))
                {
                    _applicationPath = Path.GetDirectoryName(Path.GetFullPath(Host.Location));
                }

                return _applicationPath;
            }
        }

        /// <summary>
        /// Folder under the user's roaming application data folder, computed on first read and
        /// cached.
        /// </summary>
        public static string DataPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_dataPath))
                {
                    _dataPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Crestron"), "ZalbeRa");
                }

                return _dataPath;
            }
        }

        /// <summary>
        /// The "lib" subfolder next to the executing assembly.
        /// </summary>
        public static string LibraryPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_libraryPath))
                {
                    _libraryPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Host.Location)), "lib");
                }

                return _libraryPath;
            }
        }


        #endregion

        #region Methods - Protected Overrides

        protected override void OnStartup(StartupEventArgs e)
        {
            Log.Highlight(TAG, "app.startup  " + string.Join(" , ", e.Args));

            // Runs before the client is created, so native libraries loaded afterwards can be
            // found through the extended PATH.
            AddLibraryPath();

            base.OnStartup(e);

            CreateM360Client();

            // The first command-line argument names the IPC instance; without it the app runs with
            // no IPC, and status writes are dropped.
            var name = e?.Args.FirstOrDefault();
            if (!string.IsNullOrEmpty(name))
            {
                Log.Highlight(TAG, "app.ipc");
                IpcCreate(name);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Log.Highlight(TAG, "app.exit");

            IpcCleanup();

            _disposables?.Dispose();
            _commands?.OnCompleted();

            _client?.Dispose();

            base.OnExit(e);
        }

        #endregion

        #region Methods

        #region IPC

        private void IpcCreate(string instance)
        {
            // The instance name passed on the command line selects which IPC endpoint this client
            // joins.
            _ipc = new InterProcessClient(instance);

            _ipc.Connect();

            _ipc.Connected += OnIpcConnected;
            _ipc.Disconnected += OnIpcDisconnected;

            _ipc.Received += OnIpcMessageReceived;
        }

        private void OnIpcConnected(InterProcessClient ipc) { }

        private void OnIpcDisconnected(InterProcessClient ipc)
        {
            Log.Highlight(TAG, "app.close");
            // Shutdown is queued at Background priority, so pending higher-priority dispatcher
            // work runs first; OnExit then performs cleanup.
            Dispatcher.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Background);
        }

        private void OnIpcMessageReceived(
            InterProcessClient ipc, int transaction, InterProcessChannel channel, InterProcessMessageType type, string message)
        {
            Log.Info(TAG, $"OnIpcMessageReceived channel= {channel} type={type}");

            // Message types not listed here are ignored.
            switch (type)
            {
                case InterProcessMessageType.CommandClientStart:
                    var start = JsonConvert.DeserializeObject<StartClientCommand>(message);
                    _commands.OnNext(start);
                    break;
                case InterProcessMessageType.CommandClientStop:
                    var stop = JsonConvert.DeserializeObject<StopClientCommand>(message);
                    _commands.OnNext(stop);
                    break;
                case InterProcessMessageType.ClientSettings:
                    var settings = JsonConvert.DeserializeObject<ClientSettings>(message);
                    // Builds a fresh ClientSettings from the seven deserialized values rather than
                    // forwarding the deserialized instance.
                    _settings.OnNext(new ClientSettings(settings.Username, settings.DeviceId, settings.Width, settings.Height, settings.Fps, settings.Bitrate, settings.ClientColor));
                    break;
                case InterProcessMessageType.CommandClientLogin:
                    var login = JsonConvert.DeserializeObject<LoginClientCommand>(message);
                    _commands.OnNext(login);
                    break;
                case InterProcessMessageType.CommandClientConnect:
                    var connect = JsonConvert.DeserializeObject<ConnectClientCommand>(message);
                    _commands.OnNext(connect);
                    break;
            }
        }

        private void IpcCleanup()
        {
            // The field is cleared before teardown, so a second call returns early. Handlers are
            // removed before Close, so closing cannot raise OnIpcDisconnected or deliver more
            // messages.
            var ipc = _ipc;
            if (ipc == null)
            {
                return;
            }

            _ipc = null;

            ipc.Connected -= OnIpcConnected;
            ipc.Disconnected -= OnIpcDisconnected;

            ipc.Received -= OnIpcMessageReceived;

            ipc.Close();
        }

        #endregion

        private void CreateM360Client()
        {
            // Distinct drops any settings value equal to one already seen, not only consecutive
            // repeats. Scan starts from ClientSettingsMessage.Default and builds each message from
            // the previous message's To value and the new settings.
            var settings = _settings
                .Distinct() // handle potential duplication
                .Scan(ClientSettingsMessage.Default, (current, @new) =>
                {
                    return new ClientSettingsMessage(current.To, @new);
                });


            // A BehaviorSubject seeded with the default message replays the latest settings
            // message to each new subscriber. Connect starts the flow at once, so the initial
            // default settings are processed before the client subscribes.
            var unicast = settings.Multicast(new BehaviorSubject<ClientSettingsMessage>(ClientSettingsMessage.Default));

            unicast.Connect();

            _client = new M360Client(unicast, _commands);

            // When a status reports the client as both loaded and closed, an initialize command is
            // fed back into the command stream the client reads.
            _disposables?.Add(
                _client.StatusUpdate
                .Where(x => x.To.IsLoaded && x.To.IsClosed)
                .Subscribe(x =>
                {
                    _commands.OnNext(new InitializeClientCommand());
                }));

            // Only statuses that report the client as initialized are forwarded to the parent
            // process.
            _disposables?.Add(
                _client.StatusUpdate
                .Where(x => x.To.IsInitialized)
                .Subscribe(x =>
                {
                    IpcWriteStatus(x.To);
                }));
        }

        private System.Threading.Tasks.Task IpcWriteStatus(m360.net.ipc.status.ClientStatus status)
        {
            return IpcWrite(InterProcessMessageType.ClientStatus, status);
        }

        private System.Threading.Tasks.Task IpcWrite<T>(InterProcessMessageType type, T data)
        {
            // Compact JSON with null properties omitted.
            var message = JsonConvert.SerializeObject(data, Formatting.None,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, });

            // Always uses transaction 1 on the MCC channel; the completed task is returned whether
            // or not anything was written.
            _ipc?.Write(transaction: 1, channel: InterProcessChannel.MCC, type, message);

            return System.Threading.Tasks.Task.CompletedTask;
        }

        #endregion

        #region Logging - Method

        /// <summary>
        /// Prepends folders to this process's PATH. For an app in C:\App with no workingDir, the
        /// result is C:\App\lib\m360;C:\App;C:\App\lib; followed by the old PATH. Errors are logged
        /// and swallowed, so startup continues with PATH unchanged.
        /// </summary>
        private static void AddLibraryPath(string workingDir = null)
        {
            void AddPath(StringBuilder sb, string value)
            {
                // Adds a separator only between entries, never before the first.
                if (sb.Length > 0)
                {
                    sb.Append(";");
                }

                sb.Append(value);
            }

            try
            {
                var sb = new StringBuilder();

                var searchPath = new[]
                {
                    "m360",
                };


                foreach (var path in searchPath)
                {
                    AddPath(sb, Path.Combine(workingDir ?? LibraryPath, path));
                }

                AddPath(sb, ApplicationPath);
                AddPath(sb, LibraryPath);

                AddPath(sb, Environment.GetEnvironmentVariable("PATH"));

                Environment.SetEnvironmentVariable("PATH", sb.ToString());
            }
            catch (Exception error)
            {
                Log.Error(TAG, $"process.directory.path.set  EXCEPTION  {error}");
            }
        }

        #region Application Logging Class

        /// <summary>
        /// Immutable record of one log line: its level, time, thread id, module tag and text.
        /// </summary>
        private class LogEntry
        {
            internal LogEntry(Log.MessageType type, DateTime timestamp, int id, string module, string message)
            {
                Type = type;
                Timestamp = timestamp;
                ThreadId = id;
                Module = module;
                Message = message;
            }

            internal Log.MessageType Type { get; }

            internal DateTime Timestamp { get; }

            internal int ThreadId { get; }

            internal string Module { get; }

            internal string Message { get; }
        }

        #endregion

        /// <summary>
        /// Maps each level to its lowercase name; any value not listed yields an empty string.
        /// </summary>
        private static string ToString(Log.MessageType type)
        {
            switch (type)
            {
                case Log.MessageType.Verbose: return "verbose";
                case Log.MessageType.Debug: return "debug";
                case Log.MessageType.Info: return "info";
                case Log.MessageType.Head: return "head";
                case Log.MessageType.Warn: return "warn";
                case Log.MessageType.Error: return "error";
            }

            return string.Empty;
        }

        private static string LogFile
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_logfile))
                {
                    // The log file name holds the process start year and month, for example
                    // zalbera-2024-03.log, so a process running across a month boundary keeps
                    // writing to the first file.
                    _logfile = Path.Combine(DataPath, $"zalbera-{Timestamp.Year:0000}-{Timestamp.Month:00}.log");
                }

                return _logfile;
            }
        }

        #endregion
    }
}
