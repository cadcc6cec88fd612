/*
 * Holds an in-memory endpoint index and a persisted one whose folder sits under the user settings
 * path. The constructor only creates both objects, and Initialize logs a debug message and then
 * opens the in-memory index before the persisted one.
 */
using System;
using zalbera.app.index.components.storage;
using Crestron.Zalbera.Presentation.Core.Interfaces;
using Crestron.Zalbera.Presentation.Core.Utilities;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Support;
using Lucene.Net.Util;

namespace zalbera.app.index
{
    public class ZalbeRaIndex
    {
        /// <summary>
        /// Serves both as the name of the on-disk subfolder and as the tag on log messages.
        /// </summary>
        private const string Tag = "index";

        internal ZalbeRaIndex(string userSettingsPath)
        {
            // The on-disk index lives in an "index" subfolder of the user settings path.
            var indexPath = System.IO.Path.Combine(userSettingsPath, Tag);

            Storage = new ZalbeRaPersistedIndex(indexPath);
            InMemory = new ZalbeRaInMemoryIndex();
        }

        public ZalbeRaInMemoryIndex InMemory { get; private set; }
        public ZalbeRaPersistedIndex Storage { get; private set; }

        public void Initialize()
        {
            Logging.WriteToLog(Crestron.Zalbera.Common.Impl.Logger.Log.MessageType.DEBUG, DateTime.Now, Tag, "Index.Initialize");

            InMemory.Open();
            Storage.Open();
        }
    }
}
