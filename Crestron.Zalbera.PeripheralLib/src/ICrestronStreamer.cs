/*
 * WCF duplex contract for driving a streaming host: plugging and unplugging audio and video
 * drivers, connecting, controlling the stream and choosing a default device, with each operation
 * reporting success as a bool.
 */
using Crestron.Zalbera.Common.Impl.Peripheral;
using System.ServiceModel;

namespace Crestron.Zalbera.PeripheralLib
{
    /// <summary>
    /// CallbackContract ties the service to ICrestronStreamerCallback, so clients must open it over
    /// a duplex-capable binding.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ICrestronStreamerCallback))]
    public interface ICrestronStreamer
    {
        [OperationContract]
        bool PlugAvDrivers(VideoInfo[] videoInfos, AudioInfo[] audioInfos);

        [OperationContract]
        bool UnplugAvDrivers();

        [OperationContract]
        bool Connect(string strConnectionString, string certificate, int heartBeatInterval, int type, VideoInfo[] videoInfos, AudioInfo[] audioInfos, WCRuntimeSettings settings);

        [OperationContract]
        bool StartStream(int type);

        [OperationContract]
        bool PauseStream(int type);

        [OperationContract]
        bool PlayStream(int type);

        [OperationContract]
        bool Disconnect(int type);

        [OperationContract]
        bool SetAsDefaultDevice(string id);

    }
}
