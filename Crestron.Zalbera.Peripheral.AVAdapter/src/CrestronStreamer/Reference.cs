namespace Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="VideoInfo", Namespace="http://schemas.datacontract.org/2004/07/Crestron.Zalbera.PeripheralLib")]
    [System.SerializableAttribute()]
    public class VideoInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int FramesPerSecondField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int VHeightField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int VWidthField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int FramesPerSecond {
            get {
                return this.FramesPerSecondField;
            }
            set {
                if ((this.FramesPerSecondField.Equals(value) != true)) {
                    this.FramesPerSecondField = value;
                    this.RaisePropertyChanged("FramesPerSecond");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int VHeight {
            get {
                return this.VHeightField;
            }
            set {
                if ((this.VHeightField.Equals(value) != true)) {
                    this.VHeightField = value;
                    this.RaisePropertyChanged("VHeight");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int VWidth {
            get {
                return this.VWidthField;
            }
            set {
                if ((this.VWidthField.Equals(value) != true)) {
                    this.VWidthField = value;
                    this.RaisePropertyChanged("VWidth");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AudioInfo", Namespace="http://schemas.datacontract.org/2004/07/Crestron.Zalbera.PeripheralLib")]
    [System.SerializableAttribute()]
    public class AudioInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ChannelCountField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SampleFormatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int SampleRateField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ChannelCount {
            get {
                return this.ChannelCountField;
            }
            set {
                if ((this.ChannelCountField.Equals(value) != true)) {
                    this.ChannelCountField = value;
                    this.RaisePropertyChanged("ChannelCount");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SampleFormat {
            get {
                return this.SampleFormatField;
            }
            set {
                if ((object.ReferenceEquals(this.SampleFormatField, value) != true)) {
                    this.SampleFormatField = value;
                    this.RaisePropertyChanged("SampleFormat");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int SampleRate {
            get {
                return this.SampleRateField;
            }
            set {
                if ((this.SampleRateField.Equals(value) != true)) {
                    this.SampleRateField = value;
                    this.RaisePropertyChanged("SampleRate");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PerfMetric", Namespace="http://schemas.datacontract.org/2004/07/Crestron.Zalbera.PeripheralLib")]
    [System.SerializableAttribute()]
    public class PerfMetric : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ContentsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime DateTimeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ElementNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.PerfMetric.MetricTypeEnum MetricTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MetricValueTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SinkPadNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SrcPadNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.PerfMetric.TimeBasedMetricEnum TimeBasedMetricField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private long ValueField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Contents {
            get {
                return this.ContentsField;
            }
            set {
                if ((object.ReferenceEquals(this.ContentsField, value) != true)) {
                    this.ContentsField = value;
                    this.RaisePropertyChanged("Contents");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime DateTime {
            get {
                return this.DateTimeField;
            }
            set {
                if ((this.DateTimeField.Equals(value) != true)) {
                    this.DateTimeField = value;
                    this.RaisePropertyChanged("DateTime");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ElementName {
            get {
                return this.ElementNameField;
            }
            set {
                if ((object.ReferenceEquals(this.ElementNameField, value) != true)) {
                    this.ElementNameField = value;
                    this.RaisePropertyChanged("ElementName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.PerfMetric.MetricTypeEnum MetricType {
            get {
                return this.MetricTypeField;
            }
            set {
                if ((this.MetricTypeField.Equals(value) != true)) {
                    this.MetricTypeField = value;
                    this.RaisePropertyChanged("MetricType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MetricValueType {
            get {
                return this.MetricValueTypeField;
            }
            set {
                if ((object.ReferenceEquals(this.MetricValueTypeField, value) != true)) {
                    this.MetricValueTypeField = value;
                    this.RaisePropertyChanged("MetricValueType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SinkPadName {
            get {
                return this.SinkPadNameField;
            }
            set {
                if ((object.ReferenceEquals(this.SinkPadNameField, value) != true)) {
                    this.SinkPadNameField = value;
                    this.RaisePropertyChanged("SinkPadName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SrcPadName {
            get {
                return this.SrcPadNameField;
            }
            set {
                if ((object.ReferenceEquals(this.SrcPadNameField, value) != true)) {
                    this.SrcPadNameField = value;
                    this.RaisePropertyChanged("SrcPadName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.PerfMetric.TimeBasedMetricEnum TimeBasedMetric {
            get {
                return this.TimeBasedMetricField;
            }
            set {
                if ((this.TimeBasedMetricField.Equals(value) != true)) {
                    this.TimeBasedMetricField = value;
                    this.RaisePropertyChanged("TimeBasedMetric");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long Value {
            get {
                return this.ValueField;
            }
            set {
                if ((this.ValueField.Equals(value) != true)) {
                    this.ValueField = value;
                    this.RaisePropertyChanged("Value");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.Runtime.Serialization.DataContractAttribute(Name="PerfMetric.MetricTypeEnum", Namespace="http://schemas.datacontract.org/2004/07/Crestron.Zalbera.PeripheralLib")]
        public enum MetricTypeEnum {
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            Framerate = 0,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            ScheduleTime = 1,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            Bitrate = 2,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            Interlatency = 3,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            Buffer = 4,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            ProcessTime = 5,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            QueueLevelBytes = 6,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            QueueLevelBuffers = 7,
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.Runtime.Serialization.DataContractAttribute(Name="PerfMetric.TimeBasedMetricEnum", Namespace="http://schemas.datacontract.org/2004/07/Crestron.Zalbera.PeripheralLib")]
        public enum TimeBasedMetricEnum {
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            NotApplicable = 0,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            Seconds = 1,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            Milliseconds = 2,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            Microseconds = 3,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            Nanoseconds = 4,
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ErrorReport", Namespace="http://schemas.datacontract.org/2004/07/Crestron.Zalbera.PeripheralLib")]
    [System.SerializableAttribute()]
    public class ErrorReport : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ContentsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime DateTimeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ErrorIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ErrorInfoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.ErrorReport.ErrorTypeEnum ErrorTypeField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Contents {
            get {
                return this.ContentsField;
            }
            set {
                if ((object.ReferenceEquals(this.ContentsField, value) != true)) {
                    this.ContentsField = value;
                    this.RaisePropertyChanged("Contents");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime DateTime {
            get {
                return this.DateTimeField;
            }
            set {
                if ((this.DateTimeField.Equals(value) != true)) {
                    this.DateTimeField = value;
                    this.RaisePropertyChanged("DateTime");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorId {
            get {
                return this.ErrorIdField;
            }
            set {
                if ((object.ReferenceEquals(this.ErrorIdField, value) != true)) {
                    this.ErrorIdField = value;
                    this.RaisePropertyChanged("ErrorId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorInfo {
            get {
                return this.ErrorInfoField;
            }
            set {
                if ((object.ReferenceEquals(this.ErrorInfoField, value) != true)) {
                    this.ErrorInfoField = value;
                    this.RaisePropertyChanged("ErrorInfo");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.ErrorReport.ErrorTypeEnum ErrorType {
            get {
                return this.ErrorTypeField;
            }
            set {
                if ((this.ErrorTypeField.Equals(value) != true)) {
                    this.ErrorTypeField = value;
                    this.RaisePropertyChanged("ErrorType");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.Runtime.Serialization.DataContractAttribute(Name="ErrorReport.ErrorTypeEnum", Namespace="http://schemas.datacontract.org/2004/07/Crestron.Zalbera.PeripheralLib")]
        public enum ErrorTypeEnum {
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            ReportOnly = 0,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            ReportAndStopWC = 1,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            ReportAndRestartWC = 2,
            
            // Names used by AVAdapter.ProcessPHError; the host never sends Restart.
            Report = ReportOnly,
            
            Restart = 3,
        }
    }


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="CrestronStreamer.ICrestronStreamer", CallbackContract=typeof(global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.ICrestronStreamerCallback))]
    public interface ICrestronStreamer {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICrestronStreamer/PlugAvDrivers", ReplyAction="http://tempuri.org/ICrestronStreamer/PlugAvDriversResponse")]
        bool PlugAvDrivers(global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.VideoInfo[] videoInfos, global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.AudioInfo[] audioInfos);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICrestronStreamer/PlugAvDrivers", ReplyAction="http://tempuri.org/ICrestronStreamer/PlugAvDriversResponse")]
        System.Threading.Tasks.Task<bool> PlugAvDriversAsync(global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.VideoInfo[] videoInfos, global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.AudioInfo[] audioInfos);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICrestronStreamer/UnplugAvDrivers", ReplyAction="http://tempuri.org/ICrestronStreamer/UnplugAvDriversResponse")]
        bool UnplugAvDrivers();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICrestronStreamer/UnplugAvDrivers", ReplyAction="http://tempuri.org/ICrestronStreamer/UnplugAvDriversResponse")]
        System.Threading.Tasks.Task<bool> UnplugAvDriversAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICrestronStreamer/Connect", ReplyAction="http://tempuri.org/ICrestronStreamer/ConnectResponse")]
        bool Connect(string strConnectionString, string certificate, int heartBeatInterval, int type, global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.VideoInfo[] videoInfos, global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.AudioInfo[] audioInfos, Crestron.Zalbera.Common.Impl.Peripheral.WCRuntimeSettings settings);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICrestronStreamer/Connect", ReplyAction="http://tempuri.org/ICrestronStreamer/ConnectResponse")]
        System.Threading.Tasks.Task<bool> ConnectAsync(string strConnectionString, string certificate, int heartBeatInterval, int type, global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.VideoInfo[] videoInfos, global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.AudioInfo[] audioInfos, Crestron.Zalbera.Common.Impl.Peripheral.WCRuntimeSettings settings);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICrestronStreamer/StartStream", ReplyAction="http://tempuri.org/ICrestronStreamer/StartStreamResponse")]
        bool StartStream(int type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICrestronStreamer/StartStream", ReplyAction="http://tempuri.org/ICrestronStreamer/StartStreamResponse")]
        System.Threading.Tasks.Task<bool> StartStreamAsync(int type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICrestronStreamer/PauseStream", ReplyAction="http://tempuri.org/ICrestronStreamer/PauseStreamResponse")]
        bool PauseStream(int type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICrestronStreamer/PauseStream", ReplyAction="http://tempuri.org/ICrestronStreamer/PauseStreamResponse")]
        System.Threading.Tasks.Task<bool> PauseStreamAsync(int type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICrestronStreamer/PlayStream", ReplyAction="http://tempuri.org/ICrestronStreamer/PlayStreamResponse")]
        bool PlayStream(int type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICrestronStreamer/PlayStream", ReplyAction="http://tempuri.org/ICrestronStreamer/PlayStreamResponse")]
        System.Threading.Tasks.Task<bool> PlayStreamAsync(int type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICrestronStreamer/Disconnect", ReplyAction="http://tempuri.org/ICrestronStreamer/DisconnectResponse")]
        bool Disconnect(int type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICrestronStreamer/Disconnect", ReplyAction="http://tempuri.org/ICrestronStreamer/DisconnectResponse")]
        System.Threading.Tasks.Task<bool> DisconnectAsync(int type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICrestronStreamer/SetAsDefaultDevice", ReplyAction="http://tempuri.org/ICrestronStreamer/SetAsDefaultDeviceResponse")]
        bool SetAsDefaultDevice(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICrestronStreamer/SetAsDefaultDevice", ReplyAction="http://tempuri.org/ICrestronStreamer/SetAsDefaultDeviceResponse")]
        System.Threading.Tasks.Task<bool> SetAsDefaultDeviceAsync(string id);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ICrestronStreamerCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ICrestronStreamer/Heartbeat")]
        void Heartbeat(System.DateTime dateTime);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ICrestronStreamer/PMetricEvent")]
        void PMetricEvent(global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.PerfMetric[] perfMetrics);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ICrestronStreamer/ErrorEvent")]
        void ErrorEvent(global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.ErrorReport errorReport);
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CrestronStreamerClient : System.ServiceModel.DuplexClientBase<ICrestronStreamer>, ICrestronStreamer {
        
        public CrestronStreamerClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public CrestronStreamerClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public CrestronStreamerClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public CrestronStreamerClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public CrestronStreamerClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public bool PlugAvDrivers(global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.VideoInfo[] videoInfos, global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.AudioInfo[] audioInfos) {
            return base.Channel.PlugAvDrivers(videoInfos, audioInfos);
        }
        
        public System.Threading.Tasks.Task<bool> PlugAvDriversAsync(global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.VideoInfo[] videoInfos, global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.AudioInfo[] audioInfos) {
            return base.Channel.PlugAvDriversAsync(videoInfos, audioInfos);
        }
        
        public bool UnplugAvDrivers() {
            return base.Channel.UnplugAvDrivers();
        }
        
        public System.Threading.Tasks.Task<bool> UnplugAvDriversAsync() {
            return base.Channel.UnplugAvDriversAsync();
        }
        
        public bool Connect(string strConnectionString, string certificate, int heartBeatInterval, int type, global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.VideoInfo[] videoInfos, global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.AudioInfo[] audioInfos, Crestron.Zalbera.Common.Impl.Peripheral.WCRuntimeSettings settings) {
            return base.Channel.Connect(strConnectionString, certificate, heartBeatInterval, type, videoInfos, audioInfos, settings);
        }
        
        public System.Threading.Tasks.Task<bool> ConnectAsync(string strConnectionString, string certificate, int heartBeatInterval, int type, global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.VideoInfo[] videoInfos, global::Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.AudioInfo[] audioInfos, Crestron.Zalbera.Common.Impl.Peripheral.WCRuntimeSettings settings) {
            return base.Channel.ConnectAsync(strConnectionString, certificate, heartBeatInterval, type, videoInfos, audioInfos, settings);
        }
        
        public bool StartStream(int type) {
            return base.Channel.StartStream(type);
        }
        
        public System.Threading.Tasks.Task<bool> StartStreamAsync(int type) {
            return base.Channel.StartStreamAsync(type);
        }
        
        public bool PauseStream(int type) {
            return base.Channel.PauseStream(type);
        }
        
        public System.Threading.Tasks.Task<bool> PauseStreamAsync(int type) {
            return base.Channel.PauseStreamAsync(type);
        }
        
        public bool PlayStream(int type) {
            return base.Channel.PlayStream(type);
        }
        
        public System.Threading.Tasks.Task<bool> PlayStreamAsync(int type) {
            return base.Channel.PlayStreamAsync(type);
        }
        
        public bool Disconnect(int type) {
            return base.Channel.Disconnect(type);
        }
        
        public System.Threading.Tasks.Task<bool> DisconnectAsync(int type) {
            return base.Channel.DisconnectAsync(type);
        }
        
        public bool SetAsDefaultDevice(string id) {
            return base.Channel.SetAsDefaultDevice(id);
        }
        
        public System.Threading.Tasks.Task<bool> SetAsDefaultDeviceAsync(string id) {
            return base.Channel.SetAsDefaultDeviceAsync(id);
        }
    }

    public enum StreamType : int
    {
        Invalid = 0,
        AudioRender = (Invalid+1),
        AudioPlayback = (AudioRender*2),
        VideoPlayback = (AudioPlayback*2),
        All = AudioRender | AudioPlayback | VideoPlayback,
        StreamTypeBoth = AudioPlayback | VideoPlayback,
    }
}
