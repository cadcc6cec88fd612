/*
 * Callbacks the streaming host pushes to its client: heartbeats, performance metrics and error
 * reports.
 */
using System;
using System.ServiceModel;

namespace Crestron.Zalbera.PeripheralLib
{
    [ServiceContract]
    public interface ICrestronStreamerCallback
    {
        /// <summary>
        /// One-way, so the host sends without waiting for a reply from the client.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Heartbeat(DateTime dateTime);

        [OperationContract(IsOneWay = true)]
        void PMetricEvent(PerfMetric[] perfMetrics);

        [OperationContract(IsOneWay = true)]
        void ErrorEvent(ErrorReport errorReport);
    }
}
