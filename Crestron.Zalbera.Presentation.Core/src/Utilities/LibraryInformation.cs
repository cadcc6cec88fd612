/*
 * Describes sender libraries on disk and gathers them through a list of lookup functions that each
 * sender registers. InformationList calls every registered function in order with one folder path,
 * which defaults to a "lib" folder next to the host location, and collects the results. Each
 * instance reads the file version and timestamp of the library file when it is constructed, so the
 * file has to exist at that path by then.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Windows;

namespace Crestron.Zalbera.Presentation.Core.Utilities {
    public class LibraryInformation {

        /// <summary>
        /// Values are powers of two so libraries can be combined as bits; the aliases share those
        /// bits, so Blink, Fork and Team all equal AwindMirrorOp (2), and Splashtop and ZalbeRa
        /// equal SplashtopM360 (1).
        /// </summary>
        [Flags]
        public enum TypeOfLibrary {
            None = 0,
            SplashtopM360 = 1 << 0,
            AwindMirrorOp = 1 << 1,

            Splashtop = SplashtopM360,
            ZalbeRa = SplashtopM360,
            Blink = AwindMirrorOp,
            Fork = AwindMirrorOp,
            Team = Fork,
        }

        private static string _libraryPath;

        /// <summary>
        /// One lookup a sender library (each sender registers its own), in registration order.
        /// </summary>
        public static readonly List<Func<string, LibraryInformation>> LibraryInfos = new List<Func<string, LibraryInformation>>();
        public static readonly List<string> LibraryFolders = new List<string>();

        /// <summary>
        /// The "lib" folder beside the program.
        /// </summary>
        public static string LibraryPath {
            get {
                // The folder is computed on first read and cached; a blank cached value counts as
                // unset, so it is computed again.
                if (string.IsNullOrWhiteSpace(_libraryPath)) {
                    _libraryPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(BuildSystem.Host.Location)), "lib");
                }
                return _libraryPath;
            }
        }

        public static TypeOfLibrary GetSupportedLibraries() {
            // Both bits are set: 1 | 2 gives 3.
            return TypeOfLibrary.SplashtopM360 | TypeOfLibrary.AwindMirrorOp;
        }

        /// <summary>
        /// Reads every registered library's information for the path (the library path when null).
        /// </summary>
        public static IEnumerable<LibraryInformation> InformationList(string path = null) {
            // ToList runs every lookup right away, so file reads and any exceptions they raise
            // happen in this call rather than later during enumeration.
            return LibraryInfos.Select(x => x.Invoke(path ?? LibraryPath)).ToList();
        }

        public LibraryInformation(TypeOfLibrary type, string manufacturer, string technology, string path, string library, string service) {
            Type = type;
            Manufacturer = manufacturer;
            Technology = technology;
            Name = library;
            // Path holds the folder combined with the file name, while Name keeps only the file
            // name.
            Path = System.IO.Path.Combine(path, library);
            // FileVersionInfo.GetVersionInfo throws FileNotFoundException when no file exists at
            // Path.
            var info = FileVersionInfo.GetVersionInfo(Path);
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
