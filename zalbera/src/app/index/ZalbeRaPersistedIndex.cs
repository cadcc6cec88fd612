/*
 * Keeps the endpoint index in files under the path given at construction, using the FileBasedIndex
 * base. Reads return an empty array while Exists is false. Otherwise each read opens a reader and
 * analyzer per call and copies the results with ToList before disposing them. Save writes one
 * endpoint per Update call and does nothing while the index does not exist.
 */
using System.Collections.Generic;
using System.Linq;
using zalbera.app.index.components.storage;
using Crestron.Zalbera.Presentation.Core.Interfaces;
using Crestron.Zalbera.Presentation.Core.Utilities;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Util;

namespace zalbera.app.index
{
    public class ZalbeRaPersistedIndex : FileBasedIndex
    {
        private const string Tag = "zalbera.index.persisted";

        internal ZalbeRaPersistedIndex(string path) : base(path) { }

        public override string Name { get { return Tag; } }

        public IEnumerable<IZalbeRaReceiverEndpoint> Endpoints()
        {
            // A missing index reads as no endpoints instead of letting DirectoryReader.Open fail.
            if (!Exists)
                return new IZalbeRaReceiverEndpoint[] { };

            using (var analyzer = CreateAnalyzer())
            using (var reader = DirectoryReader.Open(Directory))
                return new IndexSearcher(reader).Endpoints(analyzer).ToList();
        }
        /// <summary>
        /// Unlike Endpoints, yields the newer interface, so list type and the favorite and recent
        /// flags come back from disk.
        /// </summary>
        public IEnumerable<IZalbeRaReceiverEndpoint_AM22> Endpoints_AM22()
        {
            if (!Exists)
                return new IZalbeRaReceiverEndpoint_AM22[] { };

            using (var analyzer = CreateAnalyzer())
            using (var reader = DirectoryReader.Open(Directory))
                return new IndexSearcher(reader).Endpoints_AM22(analyzer).ToList();
        }

        public void Save(IZalbeRaReceiverEndpoint_AM22 endpoint)
        {
            // Nothing here creates the index, so saving before it exists is silently skipped.
            if (!Exists)
                return;

            Update(writer => writer.Save(endpoint));
        }
    }
}
