/*
 * Reports the processor core count and processor id from Win32_Processor through the Wmi helper.
 * Both are loaded once on first access and cached under ClassSync. If the query throws, Cores
 * falls back to Environment.ProcessorCount, which counts logical processors and can differ from
 * physical cores. ProcessorId then stays null.
 */
using System;
using System.Management;
using Crestron.Zalbera.Common.Impl.Logger;

namespace Crestron.Zalbera.Presentation.Core.Utilities.wmi
{
    // ReSharper disable once InconsistentNaming
    public static class WmiProcessor
    {
        #region const

        private static readonly object ClassSync = new object();

        #endregion const

        #region private

        /// <summary>
        /// Set in finally, so a failed query is not retried on later reads.
        /// </summary>
        private static bool _readClassInfo = false;
        private static uint _cores;
        private static string _processorId;

        #endregion private

        #region public

        public static uint Cores
        {
            get
            {
                UpdateClassInformation();
                return _cores;
            }
        }

        public static string ProcessorId
        {
            get
            {
                UpdateClassInformation();
                return _processorId;
            }
        }

        //==================================================================================================================
        private static void UpdateClassInformation()
        {
            lock (ClassSync)
            {
                if (_readClassInfo) return;
                try
                {
                    Wmi.Singleton("Win32_Processor", ReadClassInformation);
                }
                catch (Exception ex)
                {
                    Log.Error("wmi", "WmiProcessor  EXCEPTION  {0}", ex);
                    // Fallback when the query fails. Values the callback already set before the
                    // failure are kept, except Cores, which is overwritten here.
                    _cores = (uint) Environment.ProcessorCount;
                }
                finally
                {
                    _readClassInfo = true;
                }
            }
        }

        private static void ReadClassInformation(ManagementBaseObject management)
        {
            // Environment.ProcessorCount is passed as the default if NumberOfCores can't be read.
            _cores       = Wmi.Value(management, "NumberOfCores", (uint) Environment.ProcessorCount);
            _processorId = Wmi.Value(management, "ProcessorId",   string.Empty);
        }

        #endregion public
    }
}
