using System.Xml.Serialization;

namespace Crestron.Zalbera.PeripheralLib.ContractTypes
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=false)]
    public enum FilterResult {
    
        [System.Xml.Serialization.XmlEnumAttribute("Neutral")]
        Neutral,
    
        [System.Xml.Serialization.XmlEnumAttribute("Log")]
        Log,
    
        [System.Xml.Serialization.XmlEnumAttribute("Ignore")]
        Ignore,
    
        [System.Xml.Serialization.XmlEnumAttribute("LogFinal")]
        LogFinal,
    
        [System.Xml.Serialization.XmlEnumAttribute("IgnoreFinal")]
        IgnoreFinal,
    }
        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum Items1ChoiceType
    {

        name,
        optimizeBufferReuse,
        returnToFirstOnSuccess,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum Items1ChoiceType1
    {
        batchSize,
        forceLockingQueue,
        fullBatchSizeWriteLimit,
        name,
        optimizeBufferReuse,
        overflowAction,
        queueLimit,
        timeToSleepBetweenBatches,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum Items1ChoiceType10
    {

        domain,

        impersonationLevel,

        logOnProvider,

        logOnType,

        name,

        optimizeBufferReuse,

        password,

        revertToSelf,

        userName,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum Items1ChoiceType11
    {

        interval,

        messageLimit,

        name,

        optimizeBufferReuse,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum Items1ChoiceType12
    {
        defaultFilter,
        name,
        optimizeBufferReuse,
        when,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum Items1ChoiceType13
    {

        name,
        optimizeBufferReuse,
        repeatCount,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum Items1ChoiceType14
    {

        name,
        optimizeBufferReuse,
        retryCount,
        retryDelayMilliseconds,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum Items1ChoiceType2
    {
        asyncFlush,
        condition,
        flushOnConditionOnly,
        name,
        optimizeBufferReuse,
    }
        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum Items1ChoiceType3
    {
        bufferSize,
        flushTimeout,
        name,
        optimizeBufferReuse,
        overflowAction,
        slidingTimeout,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum Items1ChoiceType4
    {
        column,
        customColumnDelimiter,
        delimiter,
        footer,
        header,
        layout,
        quoteChar,
        quoting,
        withHeader,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum Items1ChoiceType5
    {

        attribute,
        escapeForwardSlash,
        excludeEmptyProperties,
        excludeProperties,
        includeAllProperties,
        includeGdc,
        includeMdc,
        includeMdlc,
        maxRecursionLimit,
        renderEmptyObject,
        suppressSpaces,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum Items1ChoiceType6
    {

        footer,

        header,

        layout,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum Items1ChoiceType7
    {

        includeAllProperties,
        includeCallSite,
        includeMdc,
        includeMdlc,
        includeNdc,
        includeNdlc,
        includeSourceInfo,
        parameter,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum Items1ChoiceType8
    {

        attribute,
        element,
        elementEncode,
        elementName,
        elementValue,
        excludeProperties,
        includeAllProperties,
        includeEmptyValue,
        includeMdc,
        includeMdlc,
        indentXml,
        maxRecursionLimit,
        propertiesCollectionItemName,
        propertiesElementKeyAttribute,
        propertiesElementName,
        propertiesElementValueAttribute,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum Items1ChoiceType9
    {
        condition,
        filter,
        name,
        optimizeBufferReuse,
    }
        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType
    {

        [System.Xml.Serialization.XmlEnumAttribute("compound-target")]
        compoundtarget,

        [System.Xml.Serialization.XmlEnumAttribute("compound-target-ref")]
        compoundtargetref,

        target,

        [System.Xml.Serialization.XmlEnumAttribute("target-ref")]
        targetref,

        [System.Xml.Serialization.XmlEnumAttribute("wrapper-target")]
        wrappertarget,

        [System.Xml.Serialization.XmlEnumAttribute("wrapper-target-ref")]
        wrappertargetref,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType1
    {

        [System.Xml.Serialization.XmlEnumAttribute("compound-target")]
        compoundtarget,

        [System.Xml.Serialization.XmlEnumAttribute("compound-target-ref")]
        compoundtargetref,

        target,

        [System.Xml.Serialization.XmlEnumAttribute("target-ref")]
        targetref,

        [System.Xml.Serialization.XmlEnumAttribute("wrapper-target")]
        wrappertarget,

        [System.Xml.Serialization.XmlEnumAttribute("wrapper-target-ref")]
        wrappertargetref,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType10
    {
        autoFlush,
        detectConsoleAvailable,
        detectOutputRedirected,
        enableAnsiOutput,
        encoding,
        errorStream,
        footer,
        header,
        [System.Xml.Serialization.XmlEnumAttribute("highlight-row")]
        highlightrow,
        [System.Xml.Serialization.XmlEnumAttribute("highlight-word")]
        highlightword,
        layout,
        name,
        optimizeBufferReuse,
        useDefaultRowHighlightingRules,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType11
    {

        autoFlush,
        detectConsoleAvailable,
        encoding,
        error,
        footer,
        header,
        layout,
        name,
        optimizeBufferReuse,
        writeBuffer,
    }
        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType12
    {
        culture,
        format,
        layout,
        name,
        propertyType,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType13
    {

        allowDbNull,

        culture,

        dbType,

        format,

        layout,

        name,

        parameterType,

        precision,

        scale,

        size,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType14
    {

        commandType,

        connectionString,

        ignoreFailures,

        parameter,

        text,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType15
    {

        commandText,

        commandType,

        commandproperty,

        connectionString,

        connectionStringName,

        connectionproperty,

        dbDatabase,

        dbHost,

        dbPassword,

        dbProvider,

        dbUserName,

        [System.Xml.Serialization.XmlEnumAttribute("install-command")]
        installcommand,

        installConnectionString,

        isolationLevel,

        keepConnection,

        name,

        optimizeBufferReuse,

        parameter,

        [System.Xml.Serialization.XmlEnumAttribute("uninstall-command")]
        uninstallcommand,

        useTransactions,
    
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType16
    {
        footer,
        header,
        layout,
        name,
        optimizeBufferReuse,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType17
    {

        category,

        entryType,

        eventId,

        layout,

        log,

        machineName,

        maxKilobytes,

        maxMessageLength,

        name,

        onOverflow,

        optimizeBufferReuse,

        source,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType18
    {

        archiveAboveSize,

        archiveDateFormat,

        archiveEvery,

        archiveFileKind,

        archiveFileName,

        archiveNumbering,

        archiveOldFileOnStartup,

        archiveOldFileOnStartupAboveSize,

        autoFlush,

        bufferSize,

        cleanupFileName,

        concurrentWriteAttemptDelay,

        concurrentWriteAttempts,

        concurrentWrites,

        createDirs,

        deleteOldFileOnStartup,

        discardAll,

        enableArchiveFileCompression,

        enableFileDelete,

        encoding,

        fileAttributes,

        fileName,
        fileNameKind,
        footer,

        forceManaged,

        forceMutexConcurrentWrites,

        header,

        keepFileOpen,

        layout,

        lineEnding,

        maxArchiveDays,

        maxArchiveFiles,

        maxLogFilenames,

        name,

        networkWrites,

        openFileCacheSize,

        openFileCacheTimeout,

        openFileFlushTimeout,

        optimizeBufferReuse,

        replaceFileContentsOnEachWrite,

        writeBom,

        writeFooterOnArchivingOnly,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType19
    {
        layout,
        name,
        parameterType,
        type,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType2
    {
        encode,
        escapeForwardSlash,
        escapeUnicode,
        includeEmptyValue,
        layout,
        name,
    
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType20
    {

        clientId,
        endpointAddress,
        endpointConfigurationName,
        includeEventProperties,
        name,
        optimizeBufferReuse,
        parameter,
        useBinaryEncoding,
        useOneWayContract,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType21
    {
        addNewLines,
        bcc,
        body,
        cc,
        deliveryMethod,
        enableSsl,
        encoding,
        footer,
        from,
        header,
        html,
        layout,
        name,
        optimizeBufferReuse,
        pickupDirectoryLocation,
        priority,
        replaceNewlineWithBrTagInHtml,
        smtpAuthentication,
        smtpPassword,
        smtpPort,
        smtpServer,
        smtpUserName,
        subject,
        timeout,
        to,
        useSystemNetMailSettings,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType22
    {
        layout,
        maxLogsCount,
        name,
        optimizeBufferReuse,
    }
        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType23
    {
        className,
        methodName,
        name,
        optimizeBufferReuse,
        parameter,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType24
    {

        address,

        connectionCacheSize,

        encoding,

        keepAliveTimeSeconds,

        keepConnection,

        layout,

        lineEnding,

        maxConnections,

        maxMessageSize,

        maxQueueSize,

        name,

        newLine,

        onConnectionOverflow,

        onOverflow,

        optimizeBufferReuse,

        sslProtocols,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType25
    {

        address,

        appInfo,

        connectionCacheSize,

        encoding,

        includeAllProperties,

        includeCallSite,

        includeMdc,

        includeMdlc,

        includeNLogData,

        includeNdc,

        includeNdlc,

        includeSourceInfo,

        keepAliveTimeSeconds,

        keepConnection,

        layout,

        lineEnding,

        loggerName,

        maxConnections,

        maxMessageSize,

        maxQueueSize,

        name,

        ndcItemSeparator,

        ndlcItemSeparator,

        newLine,

        onConnectionOverflow,

        onOverflow,

        optimizeBufferReuse,

        parameter,

        sslProtocols,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType26
    {

        formatMessage,

        layout,

        name,

        optimizeBufferReuse,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType27
    {

        autoCreate,

        categoryName,

        counterHelp,

        counterName,

        counterType,

        incrementValue,

        instanceName,

        name,

        optimizeBufferReuse,
    }
        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType28
    {
        enableTraceFail,
        layout,
        name,
        optimizeBufferReuse,
        rawWrite,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType29
    {

        encoding,

        escapeDataNLogLegacy,

        escapeDataRfc3986,

        header,

        includeBOM,

        methodName,

        name,

        @namespace,

        optimizeBufferReuse,

        parameter,

        preAuthenticate,

        protocol,

        proxyAddress,

        proxyType,

        url,

        xmlRoot,

        xmlRootNamespace,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType3
    {

        encode,

        includeEmptyValue,

        layout,

        name,
    }
        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType30
    {

        [System.Xml.Serialization.XmlEnumAttribute("compound-target")]
        compoundtarget,

        [System.Xml.Serialization.XmlEnumAttribute("default-target-parameters")]
        defaulttargetparameters,

        [System.Xml.Serialization.XmlEnumAttribute("default-wrapper")]
        defaultwrapper,

        target,

        [System.Xml.Serialization.XmlEnumAttribute("wrapper-target")]
        wrappertarget,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType4
    {

        attribute,

        element,

        encode,

        excludeProperties,

        includeAllProperties,

        includeEmptyValue,

        includeMdc,

        includeMdlc,

        indentXml,

        maxRecursionLimit,

        name,

        propertiesCollectionItemName,

        propertiesElementKeyAttribute,

        propertiesElementName,

        propertiesElementValueAttribute,

        value,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType5
    {

        action,

        defaultFilterCacheSize,

        filterCountMessageAppendFormat,

        filterCountPropertyName,

        includeFirst,

        layout,

        maxFilterCacheSize,

        maxLength,
        optimizeBufferDefaultLength,
        optimizeBufferReuse,
        timeoutSeconds,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType6
    {

        exists,

        filter,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "9.0.30729.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IncludeInSchema=false)]
    public enum ItemsChoiceType7
    {

        address,

        appInfo,

        connectionCacheSize,

        encoding,

        includeAllProperties,

        includeCallSite,

        includeMdc,

        includeMdlc,

        includeNLogData,

        includeNdc,

        includeNdlc,

        includeSourceInfo,

        keepAliveTimeSeconds,

        keepConnection,

        layout,

        lineEnding,

        loggerName,

        maxConnections,

        maxMessageSize,

        maxQueueSize,

        name,

        ndcItemSeparator,

        ndlcItemSeparator,

        newLine,

        onConnectionOverflow,

        onOverflow,

        optimizeBufferReuse,

        parameter,
        
        sslProtocols,
    }
}
