/*
 * Keeps the endpoint index in memory, using the Directory, CreateAnalyzer and Update members of
 * its InMemoryIndex base. Each read opens a fresh reader and analyzer and runs one of the
 * IndexExtensions searches. It copies the lazy results with ToList before both are disposed,
 * because enumerating after disposal would read a closed index. Save adds all given endpoints
 * inside a single Update call.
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
    public class ZalbeRaInMemoryIndex : InMemoryIndex
    {
        private const string Tag = "zalbera.index.in-memory";

        /// <summary>
        /// Internal, so instances can only be created inside this assembly.
        /// </summary>
        internal ZalbeRaInMemoryIndex() { }

        public override string Name { get { return Tag; } }

        public IEnumerable<IZalbeRaReceiverEndpoint> Endpoints()
        {
            using (var analyzer = CreateAnalyzer())
            using (var reader = DirectoryReader.Open(Directory))
                return new IndexSearcher(reader).Endpoints(analyzer).ToList();
        }

        public IEnumerable<IZalbeRaReceiverEndpoint_AM22> Endpoints(string searchText)
        {
            using (var analyzer = CreateAnalyzer())
            using (var reader = DirectoryReader.Open(Directory))
                return new IndexSearcher(reader).Endpoints(analyzer, searchText).ToList();
        }

        public void Save(IEnumerable<IZalbeRaReceiverEndpoint_AM22> endpoints)
        {
            // The endpoints sequence is enumerated inside the writer callback. Earlier documents
            // for the same endpoints are not removed.
            Update(writer =>
            {
                foreach (var endpoint in endpoints)
                    writer.Save(endpoint);
            });
        }
    }
}
