namespace Crestron.Zalbera.PeripheralLib.ContractTypes
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="System.Diagnostics.PerformanceCounterType", Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute("System.Diagnostics.PerformanceCounterType", Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=false)]
    public enum SystemDiagnosticsPerformanceCounterType
    {
        
        /// <remarks/>
        NumberOfItems32,
        
        /// <remarks/>
        NumberOfItems64,
        
        /// <remarks/>
        NumberOfItemsHEX32,
        
        /// <remarks/>
        NumberOfItemsHEX64,
        
        /// <remarks/>
        RateOfCountsPerSecond32,
        
        /// <remarks/>
        RateOfCountsPerSecond64,
        
        /// <remarks/>
        CountPerTimeInterval32,
        
        /// <remarks/>
        CountPerTimeInterval64,
        
        /// <remarks/>
        RawFraction,
        
        /// <remarks/>
        RawBase,
        
        /// <remarks/>
        AverageTimer32,
        
        /// <remarks/>
        AverageBase,
        
        /// <remarks/>
        AverageCount64,
        
        /// <remarks/>
        SampleFraction,
        
        /// <remarks/>
        SampleCounter,
        
        /// <remarks/>
        SampleBase,
        
        /// <remarks/>
        CounterTimer,
        
        /// <remarks/>
        CounterTimerInverse,
        
        /// <remarks/>
        Timer100Ns,
        
        /// <remarks/>
        Timer100NsInverse,
        
        /// <remarks/>
        ElapsedTime,
        
        /// <remarks/>
        CounterMultiTimer,
        
        /// <remarks/>
        CounterMultiTimerInverse,
        
        /// <remarks/>
        CounterMultiTimer100Ns,
        
        /// <remarks/>
        CounterMultiTimer100NsInverse,
        
        /// <remarks/>
        CounterMultiBase,
        
        /// <remarks/>
        CounterDelta32,
        
        /// <remarks/>
        CounterDelta64,
    }
}
