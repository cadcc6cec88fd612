/*
 * Base for services that change an Index. It keeps the index given at construction and offers a
 * delete by term that runs only when the index exists, and an add that retries once on I/O
 * failure.
 */
using System;
using System.Threading;
using zalbera.app.index.components.storage;
using Lucene.Net.Documents;
using Lucene.Net.Index;

namespace zalbera.app.index.components.service
{
    public abstract class IndexerService
    {
        #region Fields
        private readonly Index _index;
        #endregion

        protected IndexerService(Index index) { _index = index; }

        #region Properties
        public Index Index { get { return _index; } }
        #endregion

        protected void Delete(Term term)
        {
            if (!Index.Exists)
                return;

            // The delete runs inside the index's own Update so it goes through the shared writer.
            Index.Update(writer => writer.DeleteDocuments(term));
        }

        protected void Add(IndexWriter writer, Document document)
        {
            try
            {
                writer.AddDocument(document);
            }
            catch (System.IO.IOException)
            {
                // One retry after a half-second pause. An IOException on the retry propagates to
                // the caller.
                Thread.Sleep(TimeSpan.FromMilliseconds(500));
                writer.AddDocument(document);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
