/*
 * Carries an error for the client as a data contract, built either from a native structure read
 * through a pointer or directly from its parts. GetReport reuses CreateReport and then replaces
 * its local-time stamp with the native occurrence time.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Crestron.Zalbera.PeripheralLib
{
    /// <summary>
    /// Error sent to the client through ICrestronStreamerCallback.ErrorEvent; the type tells the
    /// client whether to only report it, stop or restart wireless conferencing.
    /// </summary>
    [DataContract]
    public class ErrorReport
    {
        [DataContract(Name = "ErrorReport.ErrorTypeEnum")]
        public enum ErrorTypeEnum
        {
            [EnumMember]
            ReportOnly = 0,
            [EnumMember]
            ReportAndStopWC = 1,
            [EnumMember]
            ReportAndRestartWC = 2,
        }

        [DataMember]
        public string Contents { get; set; }

        [DataMember]
        public DateTime DateTime { get; set; }

        [DataMember]
        public string ErrorId { get; set; }

        [DataMember]
        public string ErrorInfo { get; set; }

        [DataMember]
        public ErrorTypeEnum ErrorType { get; set; }

        /// <summary>
        /// Reads an ErrorReportForNative; its occurrence time holds seconds since 1970 (UTC).
        /// </summary>
        public static ErrorReport GetReport(IntPtr dataPtr)
        {
            ErrorReportForNative native = (ErrorReportForNative)Marshal.PtrToStructure(dataPtr, typeof(ErrorReportForNative));
            ErrorReport report = CreateReport((ErrorTypeEnum)native.errorType, native.errorId, native.errorInfo);
            // Overwrites the DateTime.Now set by CreateReport. The seconds are read as UTC and
            // converted to local time, and values outside the DateTimeOffset range throw
            // ArgumentOutOfRangeException.
            report.DateTime = DateTimeOffset.FromUnixTimeSeconds(native.occurrenceTime.ToInt64()).LocalDateTime;
            return report;
        }

        public static ErrorReport CreateReport(ErrorTypeEnum errorType, string errorId, string errorInfo)
        {
            // Contents joins the enum name, id and info. For example, ReportAndStopWC with "E7"
            // and "no signal" gives "ReportAndStopWC E7: no signal", and an undefined type value
            // prints as its number.
            return new ErrorReport
            {
                DateTime = DateTime.Now,
                ErrorType = errorType,
                ErrorId = errorId,
                ErrorInfo = errorInfo,
                Contents = $"{errorType} {errorId}: {errorInfo}"
            };
        }
    }
}
