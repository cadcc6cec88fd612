namespace Crestron.Zalbera.PeripheralLib.ContractTypes {
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("MSBuild", "17.12.12+1cce77968bca1366760f361c837ffbc3a6af70f0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.nlog-project.org/schemas/NLog.xsd", IsNullable=true)]
    public class File : Target {
        
        private object[] itemsField;

        private ItemsChoiceType18[] itemsElementNameField;

        private string nameField;

        private string layoutField;

        private string headerField;

        private string footerField;

        private string encodingField;

        private LineEndingMode lineEndingField;

        private bool lineEndingFieldSpecified;

        private string maxArchiveDaysField;

        private bool enableArchiveFileCompressionField;

        private bool enableArchiveFileCompressionFieldSpecified;

        private NLogTargetsArchiveNumberingMode archiveNumberingField;

        private bool archiveNumberingFieldSpecified;

        private string archiveFileNameField;

        private NLogTargetsFilePathKind archiveFileKindField;

        private bool archiveFileKindFieldSpecified;

        private NLogTargetsFileArchivePeriod archiveEveryField;

        private bool archiveEveryFieldSpecified;

        private long archiveAboveSizeField;

        private bool archiveAboveSizeFieldSpecified;

        private string maxArchiveFilesField;

        private bool writeFooterOnArchivingOnlyField;

        private bool writeFooterOnArchivingOnlyFieldSpecified;

        private string maxLogFilenamesField;

        private bool deleteOldFileOnStartupField;

        private bool deleteOldFileOnStartupFieldSpecified;

        private NLogTargetsWin32FileAttributes fileAttributesField;

        private bool fileAttributesFieldSpecified;

        private bool createDirsField;

        private bool createDirsFieldSpecified;

        private bool cleanupFileNameField;

        private bool cleanupFileNameFieldSpecified;

        private long archiveOldFileOnStartupAboveSizeField;

        private bool archiveOldFileOnStartupAboveSizeFieldSpecified;

        private bool archiveOldFileOnStartupField;

        private bool archiveOldFileOnStartupFieldSpecified;

        private string archiveDateFormatField;

        private bool enableFileDeleteField;

        private bool enableFileDeleteFieldSpecified;

        private bool writeBomField;

        private bool writeBomFieldSpecified;

        private bool replaceFileContentsOnEachWriteField;

        private bool replaceFileContentsOnEachWriteFieldSpecified;

        private bool forceMutexConcurrentWritesField;

        private bool forceMutexConcurrentWritesFieldSpecified;

        private bool forceManagedField;

        private bool forceManagedFieldSpecified;

        private NLogTargetsFilePathKind fileNameKindField;

        private bool fileNameKindFieldSpecified;

        private string fileNameField;

        private bool optimizeBufferReuseField;

        private bool optimizeBufferReuseFieldSpecified;

        private bool networkWritesField;

        private bool networkWritesFieldSpecified;

        private string openFileCacheTimeoutField;

        private string openFileCacheSizeField;

        private bool keepFileOpenField;

        private bool keepFileOpenFieldSpecified;

        private bool discardAllField;

        private bool discardAllFieldSpecified;

        private bool concurrentWritesField;

        private bool concurrentWritesFieldSpecified;

        private string concurrentWriteAttemptsField;

        private string concurrentWriteAttemptDelayField;

        private string bufferSizeField;

        private string openFileFlushTimeoutField;

        private bool autoFlushField;

        private bool autoFlushFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute("archiveAboveSize", typeof(long))]
        [System.Xml.Serialization.XmlElementAttribute("archiveDateFormat", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("archiveEvery", typeof(NLogTargetsFileArchivePeriod))]
        [System.Xml.Serialization.XmlElementAttribute("archiveFileKind", typeof(NLogTargetsFilePathKind))]
        [System.Xml.Serialization.XmlElementAttribute("archiveFileName", typeof(Layout))]
        [System.Xml.Serialization.XmlElementAttribute("archiveNumbering", typeof(NLogTargetsArchiveNumberingMode))]
        [System.Xml.Serialization.XmlElementAttribute("archiveOldFileOnStartup", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("archiveOldFileOnStartupAboveSize", typeof(long))]
        [System.Xml.Serialization.XmlElementAttribute("autoFlush", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("bufferSize", typeof(string), DataType="integer")]
        [System.Xml.Serialization.XmlElementAttribute("cleanupFileName", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("concurrentWriteAttemptDelay", typeof(string), DataType="integer")]
        [System.Xml.Serialization.XmlElementAttribute("concurrentWriteAttempts", typeof(string), DataType="integer")]
        [System.Xml.Serialization.XmlElementAttribute("concurrentWrites", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("createDirs", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("deleteOldFileOnStartup", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("discardAll", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("enableArchiveFileCompression", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("enableFileDelete", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("encoding", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("fileAttributes", typeof(NLogTargetsWin32FileAttributes))]
        [System.Xml.Serialization.XmlElementAttribute("fileName", typeof(Layout))]
        [System.Xml.Serialization.XmlElementAttribute("fileNameKind", typeof(NLogTargetsFilePathKind))]
        [System.Xml.Serialization.XmlElementAttribute("footer", typeof(Layout))]
        [System.Xml.Serialization.XmlElementAttribute("forceManaged", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("forceMutexConcurrentWrites", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("header", typeof(Layout))]
        [System.Xml.Serialization.XmlElementAttribute("keepFileOpen", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("layout", typeof(Layout))]
        [System.Xml.Serialization.XmlElementAttribute("lineEnding", typeof(LineEndingMode))]
        [System.Xml.Serialization.XmlElementAttribute("maxArchiveDays", typeof(string), DataType="integer")]
        [System.Xml.Serialization.XmlElementAttribute("maxArchiveFiles", typeof(string), DataType="integer")]
        [System.Xml.Serialization.XmlElementAttribute("maxLogFilenames", typeof(string), DataType="integer")]
        [System.Xml.Serialization.XmlElementAttribute("name", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("networkWrites", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("openFileCacheSize", typeof(string), DataType="integer")]
        [System.Xml.Serialization.XmlElementAttribute("openFileCacheTimeout", typeof(string), DataType="integer")]
        [System.Xml.Serialization.XmlElementAttribute("openFileFlushTimeout", typeof(string), DataType="integer")]
        [System.Xml.Serialization.XmlElementAttribute("optimizeBufferReuse", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("replaceFileContentsOnEachWrite", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("writeBom", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("writeFooterOnArchivingOnly", typeof(bool))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemsChoiceType18[] ItemsElementName {
            get {
                return this.itemsElementNameField;
            }
            set {
                this.itemsElementNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string layout {
            get {
                return this.layoutField;
            }
            set {
                this.layoutField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string header {
            get {
                return this.headerField;
            }
            set {
                this.headerField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string footer {
            get {
                return this.footerField;
            }
            set {
                this.footerField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string encoding {
            get {
                return this.encodingField;
            }
            set {
                this.encodingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public LineEndingMode lineEnding {
            get {
                return this.lineEndingField;
            }
            set {
                this.lineEndingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lineEndingSpecified {
            get {
                return this.lineEndingFieldSpecified;
            }
            set {
                this.lineEndingFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string maxArchiveDays {
            get {
                return this.maxArchiveDaysField;
            }
            set {
                this.maxArchiveDaysField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool enableArchiveFileCompression {
            get {
                return this.enableArchiveFileCompressionField;
            }
            set {
                this.enableArchiveFileCompressionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool enableArchiveFileCompressionSpecified {
            get {
                return this.enableArchiveFileCompressionFieldSpecified;
            }
            set {
                this.enableArchiveFileCompressionFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public NLogTargetsArchiveNumberingMode archiveNumbering {
            get {
                return this.archiveNumberingField;
            }
            set {
                this.archiveNumberingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool archiveNumberingSpecified {
            get {
                return this.archiveNumberingFieldSpecified;
            }
            set {
                this.archiveNumberingFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string archiveFileName {
            get {
                return this.archiveFileNameField;
            }
            set {
                this.archiveFileNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public NLogTargetsFilePathKind archiveFileKind {
            get {
                return this.archiveFileKindField;
            }
            set {
                this.archiveFileKindField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool archiveFileKindSpecified {
            get {
                return this.archiveFileKindFieldSpecified;
            }
            set {
                this.archiveFileKindFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public NLogTargetsFileArchivePeriod archiveEvery {
            get {
                return this.archiveEveryField;
            }
            set {
                this.archiveEveryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool archiveEverySpecified {
            get {
                return this.archiveEveryFieldSpecified;
            }
            set {
                this.archiveEveryFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long archiveAboveSize {
            get {
                return this.archiveAboveSizeField;
            }
            set {
                this.archiveAboveSizeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool archiveAboveSizeSpecified {
            get {
                return this.archiveAboveSizeFieldSpecified;
            }
            set {
                this.archiveAboveSizeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string maxArchiveFiles {
            get {
                return this.maxArchiveFilesField;
            }
            set {
                this.maxArchiveFilesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool writeFooterOnArchivingOnly {
            get {
                return this.writeFooterOnArchivingOnlyField;
            }
            set {
                this.writeFooterOnArchivingOnlyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool writeFooterOnArchivingOnlySpecified {
            get {
                return this.writeFooterOnArchivingOnlyFieldSpecified;
            }
            set {
                this.writeFooterOnArchivingOnlyFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string maxLogFilenames {
            get {
                return this.maxLogFilenamesField;
            }
            set {
                this.maxLogFilenamesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool deleteOldFileOnStartup {
            get {
                return this.deleteOldFileOnStartupField;
            }
            set {
                this.deleteOldFileOnStartupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool deleteOldFileOnStartupSpecified {
            get {
                return this.deleteOldFileOnStartupFieldSpecified;
            }
            set {
                this.deleteOldFileOnStartupFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public NLogTargetsWin32FileAttributes fileAttributes {
            get {
                return this.fileAttributesField;
            }
            set {
                this.fileAttributesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool fileAttributesSpecified {
            get {
                return this.fileAttributesFieldSpecified;
            }
            set {
                this.fileAttributesFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool createDirs {
            get {
                return this.createDirsField;
            }
            set {
                this.createDirsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool createDirsSpecified {
            get {
                return this.createDirsFieldSpecified;
            }
            set {
                this.createDirsFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool cleanupFileName {
            get {
                return this.cleanupFileNameField;
            }
            set {
                this.cleanupFileNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool cleanupFileNameSpecified {
            get {
                return this.cleanupFileNameFieldSpecified;
            }
            set {
                this.cleanupFileNameFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long archiveOldFileOnStartupAboveSize {
            get {
                return this.archiveOldFileOnStartupAboveSizeField;
            }
            set {
                this.archiveOldFileOnStartupAboveSizeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool archiveOldFileOnStartupAboveSizeSpecified {
            get {
                return this.archiveOldFileOnStartupAboveSizeFieldSpecified;
            }
            set {
                this.archiveOldFileOnStartupAboveSizeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool archiveOldFileOnStartup {
            get {
                return this.archiveOldFileOnStartupField;
            }
            set {
                this.archiveOldFileOnStartupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool archiveOldFileOnStartupSpecified {
            get {
                return this.archiveOldFileOnStartupFieldSpecified;
            }
            set {
                this.archiveOldFileOnStartupFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string archiveDateFormat {
            get {
                return this.archiveDateFormatField;
            }
            set {
                this.archiveDateFormatField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool enableFileDelete {
            get {
                return this.enableFileDeleteField;
            }
            set {
                this.enableFileDeleteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool enableFileDeleteSpecified {
            get {
                return this.enableFileDeleteFieldSpecified;
            }
            set {
                this.enableFileDeleteFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool writeBom {
            get {
                return this.writeBomField;
            }
            set {
                this.writeBomField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool writeBomSpecified {
            get {
                return this.writeBomFieldSpecified;
            }
            set {
                this.writeBomFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool replaceFileContentsOnEachWrite {
            get {
                return this.replaceFileContentsOnEachWriteField;
            }
            set {
                this.replaceFileContentsOnEachWriteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool replaceFileContentsOnEachWriteSpecified {
            get {
                return this.replaceFileContentsOnEachWriteFieldSpecified;
            }
            set {
                this.replaceFileContentsOnEachWriteFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool forceMutexConcurrentWrites {
            get {
                return this.forceMutexConcurrentWritesField;
            }
            set {
                this.forceMutexConcurrentWritesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool forceMutexConcurrentWritesSpecified {
            get {
                return this.forceMutexConcurrentWritesFieldSpecified;
            }
            set {
                this.forceMutexConcurrentWritesFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool forceManaged {
            get {
                return this.forceManagedField;
            }
            set {
                this.forceManagedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool forceManagedSpecified {
            get {
                return this.forceManagedFieldSpecified;
            }
            set {
                this.forceManagedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public NLogTargetsFilePathKind fileNameKind {
            get {
                return this.fileNameKindField;
            }
            set {
                this.fileNameKindField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool fileNameKindSpecified {
            get {
                return this.fileNameKindFieldSpecified;
            }
            set {
                this.fileNameKindFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string fileName {
            get {
                return this.fileNameField;
            }
            set {
                this.fileNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool optimizeBufferReuse {
            get {
                return this.optimizeBufferReuseField;
            }
            set {
                this.optimizeBufferReuseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool optimizeBufferReuseSpecified {
            get {
                return this.optimizeBufferReuseFieldSpecified;
            }
            set {
                this.optimizeBufferReuseFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool networkWrites {
            get {
                return this.networkWritesField;
            }
            set {
                this.networkWritesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool networkWritesSpecified {
            get {
                return this.networkWritesFieldSpecified;
            }
            set {
                this.networkWritesFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string openFileCacheTimeout {
            get {
                return this.openFileCacheTimeoutField;
            }
            set {
                this.openFileCacheTimeoutField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string openFileCacheSize {
            get {
                return this.openFileCacheSizeField;
            }
            set {
                this.openFileCacheSizeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool keepFileOpen {
            get {
                return this.keepFileOpenField;
            }
            set {
                this.keepFileOpenField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool keepFileOpenSpecified {
            get {
                return this.keepFileOpenFieldSpecified;
            }
            set {
                this.keepFileOpenFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool discardAll {
            get {
                return this.discardAllField;
            }
            set {
                this.discardAllField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool discardAllSpecified {
            get {
                return this.discardAllFieldSpecified;
            }
            set {
                this.discardAllFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool concurrentWrites {
            get {
                return this.concurrentWritesField;
            }
            set {
                this.concurrentWritesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool concurrentWritesSpecified {
            get {
                return this.concurrentWritesFieldSpecified;
            }
            set {
                this.concurrentWritesFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string concurrentWriteAttempts {
            get {
                return this.concurrentWriteAttemptsField;
            }
            set {
                this.concurrentWriteAttemptsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string concurrentWriteAttemptDelay {
            get {
                return this.concurrentWriteAttemptDelayField;
            }
            set {
                this.concurrentWriteAttemptDelayField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string bufferSize {
            get {
                return this.bufferSizeField;
            }
            set {
                this.bufferSizeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string openFileFlushTimeout {
            get {
                return this.openFileFlushTimeoutField;
            }
            set {
                this.openFileFlushTimeoutField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool autoFlush {
            get {
                return this.autoFlushField;
            }
            set {
                this.autoFlushField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool autoFlushSpecified {
            get {
                return this.autoFlushFieldSpecified;
            }
            set {
                this.autoFlushFieldSpecified = value;
            }
        }
    }
}
