using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using zalbera.utilities;

namespace zalbera.services.definitions {
    public class LibraryInformation {

        /// <summary>
        /// Flags values are distinct bits, so several library kinds can be combined in one mask.
        /// </summary>
        [Flags]
        public enum TypeOfLibrary {
            None = 0,
            SplashtopM360 = 1 << 0,
            AwindMirrorOp = 1 << 1,
        }

        /// <summary>
        /// Reads version and timestamp from the file at construction, so the file at path plus
        /// library must exist and be readable.
        /// </summary>
        public LibraryInformation(TypeOfLibrary type, string manufacturer, string technology, string path, string library, string service) {
            Type = type;
            Manufacturer = manufacturer;
            Technology = technology;
            Name = library;
            // Path keeps the full file path while Name keeps only the library file name.
            Path = System.IO.Path.Combine(path, library);
            var info = FileVersionInfo.GetVersionInfo(Path);
            // FileVersion may be null when the file carries no version resource.
            Version = info.FileVersion;
            Timestamp = BuildSystem.GetTimestamp(Path);
            Service = service;
        }

        public TypeOfLibrary Type { get; private set; }
        public string Manufacturer { get; private set; }
        public string Technology { get; private set; }
        public string Name { get; private set; }
        public string Path { get; private set; }
        public string Version { get; private set; }
        public DateTime Timestamp { get; private set; }
        public string Service { get; private set; }

        public override string ToString() {
            return string.Format("Library[{0}|{1}|{2}|{3}|{4}|{5}|{6}]", Manufacturer, Technology, Name, Version, Timestamp.ToUsEnglish(), Path, Service);
        }
    }
}
