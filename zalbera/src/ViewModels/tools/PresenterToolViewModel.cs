/*
 * Runs one simulated presenter. It starts a named inter-process server and launches a separate
 * client executable with that name as its argument, then drives that client with JSON messages.
 * When the client connects, the settings, connect and login commands go out in that order. Status
 * messages coming back enable the play and rotate buttons, mirror the streaming state onto the
 * play button and trigger a single automatic start. Dispose detaches both event sources, closes
 * the server and then waits briefly for the child process before killing it.
 */
using zalbera.utilities.controls;
using zalbera.utilities.controls.buttons;
using zalbera.utilities;
using Crestron.Zalbera.Common.Impl;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Presentation.Core;
using Crestron.Zalbera.Presentation.Core.Interfaces;
using Crestron.Zalbera.Presentation.Core.Utilities;
using m360.net.ipc;
using m360.net.ipc.commands;
using m360.net.ipc.status;
using m360.net.settings;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace zalbera.ViewModels.tools
{
    public class PresenterToolViewModel : ItemViewModel, IDisposable
    {
        /// <summary>
        /// One-shot flag: it is cleared by the first status that reports connected and logged in,
        /// so only that status sends an automatic StartClient.
        /// </summary>
        private bool AutoPlayUponConnect { get; set; } = true;

        private static string Tag = "presenter.tool";

        /// <summary>
        /// The server is named by _instance, and the child process is started with that same name
        /// as its only argument.
        /// </summary>
        private readonly InterProcessServer _ipc;
        private readonly string _instance;

        /// <summary>
        /// LaunchChildProcess sets this and ChildProcessCleanup nulls it, which is why Dispose
        /// copies it before cleaning up.
        /// </summary>
        private Process _childProcess = null;

        private SolidColorBrush _fillColorBrush = (SolidColorBrush)Application.Current.FindResource("AM22_BackgroundBrush");
        public SolidColorBrush FillColorBrush
        {
            get { return _fillColorBrush; }
            set { UpdateProperty(ref _fillColorBrush, value); }
        }

        public IZalbeRaReceiverEndpoint Endpoint { get; }
        public string Pincode { get; }
        public string DeviceId { get; }
        public string DeviceIdFormatted { get; }
        public string Username { get; }
        public string ColorName { get; private set; }
        public int ColorValue { get; private set; }
        public ClientSettings Settings { get; }
        public SelectButtonViewModel DisconnectButton { get; }
        public SelectButtonViewModel PlayStopButton { get; }
        public SelectButtonViewModel RotateButton { get; }

        /// <summary>
        /// Sets every property and builds the IPC server synchronously, then queues Initialize on
        /// the thread pool so that starting the server and launching the child run off the caller's
        /// thread. The IPC handlers are attached before Start is called.
        /// </summary>
        public PresenterToolViewModel(IZalbeRaReceiverEndpoint endpoint, string pincode, string deviceId, string username, string colorName, string colorBrush)
        {
            Endpoint = endpoint;
            Pincode = pincode;
            DeviceId = deviceId;
            DeviceIdFormatted = "(" + deviceId + ")";
            Username = username;
            ColorName = colorName;
            FillColorBrush = (SolidColorBrush)Application.Current.FindResource(colorBrush);
            // Packs the brush colour as 0x00RRGGBB: the bytes are given blue first and
            // BitConverter reads them little-endian. For example, R=255, G=128, B=0 gives the
            // bytes {0,128,255,0} and the value 0x00FF8000 (16744448).
            ColorValue = BitConverter.ToInt32(new byte[] { FillColorBrush.Color.B, FillColorBrush.Color.G, FillColorBrush.Color.R, 0 }, 0);
            DisconnectButton = new SelectButtonViewModel
            {
                IsEnabled = true,
                UnselectedText = "disconnect",
                UnselectedIcon = "AM22_PresentingDisconnectGeometry".GetAppResource(Geometry.Empty),
                SelectedText = "disconnect",
                SelectedIcon = "AM22_PresentingDisconnectGeometry".GetAppResource(Geometry.Empty),
                ShowText = false
            };
            // Selected means a click sends StartClient. OnIpcStatus unselects it only while the
            // client reports Transmitting. It stays disabled until a status reports connected and
            // logged in.
            PlayStopButton = new SelectButtonViewModel
            {
                IsEnabled = false,
                IsSelected = true,
                UnselectedText = "dock",
                UnselectedIcon = "AM22_PresentingDockGeometry".GetAppResource(Geometry.Empty),
                SelectedText = "play",
                SelectedIcon = "AM22_PresentingPlayGeometry".GetAppResource(Geometry.Empty),
                ShowText = false
            };
            // Selected stands for the unrotated 640x360 size held in Settings. OnRotateClicked
            // toggles it, and it stays disabled until a status reports connected and logged in.
            RotateButton = new SelectButtonViewModel
            {
                IsEnabled = false,
                IsSelected = true,
                UnselectedText = "landscape",
                UnselectedIcon = "AM22_Rotate_To_Landscape".GetAppResource(Geometry.Empty),
                SelectedText = "portrait",
                SelectedIcon = "AM22_Rotate_To_Portrait".GetAppResource(Geometry.Empty),
                ShowText = false
            };
            // The initial size is 640 by 360. The 4 and 2000 pass unchanged into every later
            // settings message, rotated ones included.
            Settings = new ClientSettings(Username, DeviceId, 640, 360, 4, 2000, ColorValue);
            // A device id such as A|B yields the name zalbera.A-B, used for both the server and
            // the child's argument.
            _instance = String.Format("zalbera.{0}", deviceId.Replace("|", "-"));
            _ipc = new InterProcessServer(_instance);
            _ipc.Connected += OnIpcConnected;
            _ipc.Disconnected += OnIpcDisconnected;
            _ipc.Received += OnIpcReceivedMessage;

            ThreadPool.QueueUserWorkItem(state => Initialize());
        }

        private void Initialize()
        {
            Log.Warn(Tag, "initialize[" + Username + "]");
            IpcStart();
            LaunchChildProcess();
        }

        /// <summary>
        /// Chooses the command from the button's current selection but does not change the
        /// selection itself; the button only flips when the next ClientStatus arrives.
        /// </summary>
        public void OnPlayStopClicked()
        {
            if (PlayStopButton.IsSelected)
                IpcWrite(InterProcessMessageType.StartClient, new StartClientCommand(Endpoint.Address, Pincode));
            else
                IpcWrite(InterProcessMessageType.StopClient, new StopClientCommand());
        }

        /// <summary>
        /// Toggles first, then builds the size from Settings, which is never modified, so clicks
        /// alternate between 640x360 and 360x640 instead of swapping repeatedly. From the initial
        /// selected state, the first click unselects the button and sends 360x640.
        /// </summary>
        public void OnRotateClicked()
        {
            RotateButton.IsSelected = !RotateButton.IsSelected;
            var rotate = !RotateButton.IsSelected;
            var settings = Settings;
            IpcWriteSettings(
                   rotate
                   ? new ClientSettings(settings.Username, settings.DeviceId, settings.Height, settings.Width, settings.Fps, settings.Bitrate, ColorValue)
                   : new ClientSettings(settings.Username, settings.DeviceId, settings.Width, settings.Height, settings.Fps, settings.Bitrate, ColorValue)
            );
        }

        private void IpcStart()
        {
            _ipc.Start();
        }

        /// <summary>
        /// Every connection sends the original Settings (640x360) even if rotation was toggled
        /// earlier. The login also carries the pincode, username, build version and serialized
        /// system info.
        /// </summary>
        private void OnIpcConnected(InterProcessServer ipc)
        {
            IpcWriteSettings(Settings);
            IpcWrite(InterProcessMessageType.ConnectClient, new ConnectClientCommand(Endpoint.Address, Pincode));
            SystemInfo.SystemInfoSerialize systemInfo = SystemInfo.ToSerial();
            IpcWrite(InterProcessMessageType.LoginClient, new LoginClientCommand(Pincode, Username, BuildSystem.Version, systemInfo));
            DisconnectButton.IsEnabled = true;
        }

        /// <summary>
        /// Only the disconnect button reacts here; play and rotate keep their state until a status
        /// arrives or the child exits.
        /// </summary>
        private void OnIpcDisconnected(InterProcessServer ipc)
        {
            DisconnectButton.IsEnabled = false;
        }

        public Task IpcWriteSettings(ClientSettings settings)
        {
            return IpcWrite(InterProcessMessageType.ClientSettings, settings);
        }

        /// <summary>
        /// Serializes the data to compact JSON that omits null members, and writes every message on
        /// the Base channel with transaction 1. The returned Task is already complete and carries
        /// no outcome of the write.
        /// </summary>
        private Task IpcWrite<T>(InterProcessMessageType type, T data)
        {
            string message = JsonConvert.SerializeObject(data, Formatting.None, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MaxDepth = 128,
            });
            _ipc.Write(1, InterProcessChannel.Base, type, message);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Every message is logged, but only ClientStatus is acted on; other types are just logged.
        /// </summary>
        private void OnIpcReceivedMessage(InterProcessServer ipc, int transaction, InterProcessChannel channel, InterProcessMessageType type, string message)
        {
            Log.Warn(Tag, string.Format("process[{0}].msg  transaction= {1}  channel= {2}  type= {3}  message= {4}", Username, transaction, channel, type, message));
            if (type == InterProcessMessageType.ClientStatus)
            {
                OnIpcStatus(JsonConvert.DeserializeObject<ClientStatus>(message));
            }
        }

        /// <summary>
        /// Play and rotate are enabled once a status is connected and logged in, but nothing here
        /// disables them again. PlayStop is unselected only while Transmitting, so any other
        /// streaming state shows play again.
        /// </summary>
        private void OnIpcStatus(ClientStatus status)
        {
            if (status.IsConnected && status.IsLoggedIn)
            {
                PlayStopButton.IsEnabled = true;
                RotateButton.IsEnabled = true;
            }
            var streaming = status.Streaming;
            if (streaming == StreamingStatus.Transmitting)
                PlayStopButton.IsSelected = false;
            else
                PlayStopButton.IsSelected = true;
            if (AutoPlayUponConnect && status.IsConnected && status.IsLoggedIn)
            {
                AutoPlayUponConnect = false;
                IpcWrite(InterProcessMessageType.StartClient, new StartClientCommand(Endpoint.Address, Pincode));
            }
        }

        /// <summary>
        /// Detaches the handlers before Close so that no further IPC callbacks reach this object
        /// through them.
        /// </summary>
        private void IpcCleanup()
        {
            if (_ipc == null)
                return;
            _ipc.Connected -= OnIpcConnected;
            _ipc.Disconnected -= OnIpcDisconnected;
            _ipc.Received -= OnIpcReceivedMessage;
            _ipc.Close();
        }

        /// <summary>
        /// Starts the client executable by bare file name without the shell, passing the server
        /// name. Process.Start can return null, and only a non-null process gets the exit handler.
        /// </summary>
        private void LaunchChildProcess()
        {
            Log.Warn(Tag, "process[" + Username + "].launch");
            var info = new ProcessStartInfo
            {
                FileName = "m360.net.client.exe",
                Arguments = _instance,
                UseShellExecute = false,
            };
            _childProcess = Process.Start(info);
            if (_childProcess != null)
            {
                _childProcess.Exited += OnChildProcessExited;
            }
        }

        /// <summary>
        /// Returns disconnect and play to their pre-connection state (disabled, play selected),
        /// then detaches from the process and closes the IPC server. The child is not relaunched.
        /// </summary>
        private void OnChildProcessExited(object sender, EventArgs e)
        {
            Log.Warn(Tag, "process[" + Username + "].exited");
            DisconnectButton.IsEnabled = false;
            PlayStopButton.IsEnabled = false;
            PlayStopButton.IsSelected = true;
            ChildProcessCleanup();
            IpcCleanup();
        }

        private void ChildProcessCleanup()
        {
            if (_childProcess == null)
                return;
            _childProcess.Exited -= OnChildProcessExited;
            _childProcess = null;
        }

        /// <summary>
        /// Waits up to 1250 ms for the process to end on its own and kills it if it is still
        /// running. This blocks the calling thread for that time; the owning view model queues
        /// Dispose on the thread pool.
        /// </summary>
        private void ChildProcessClose(Process childProcess)
        {
            if (childProcess == null)
                return;
            childProcess.WaitForExit(1250);
            if (childProcess.HasExited == false)
            {
                Log.Warn(Tag, "process[" + Username + "].kill");
                childProcess.Kill();
            }
            else
            {
                Log.Warn(Tag, "process[" + Username + "].exited");
            }
        }

        /// <summary>
        /// Copies the process reference before ChildProcessCleanup nulls the field and removes the
        /// Exited handler, so OnChildProcessExited is detached before the process is stopped. The
        /// IPC server is closed before the wait-and-kill step.
        /// </summary>
        public void Dispose()
        {
            Log.Warn(Tag, "dispose[" + Username + "]");
            var childProcess = _childProcess;
            ChildProcessCleanup();
            IpcCleanup();
            ChildProcessClose(childProcess);
        }
    }
}
