/*
 * Pairs a counter with an Index writer resource and exposes that resource's analyzer and writer.
 * Both return null until Resource is set.
 */
using zalbera.app.index.components.storage;

namespace zalbera.app.index.components.utilities
{
    internal class IndexSychronizer
    {
        public int Count { get; set; }

        public Index.WriterResource Resource { get; set; }

        public Lucene.Net.Analysis.Analyzer Analyzer
        { get { return Resource == null ? null : Resource.Analyzer; } }

        public Lucene.Net.Index.IndexWriter Writer
        { get { return Resource == null ? null : Resource.Writer; } }
    }
}
