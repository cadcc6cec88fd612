/*
 * Base for Lucene index storage. Directory is opened lazily, and every write goes through Update.
 * Update shares one writer per Directory through a static map of synchronizers, and counts how
 * many updates are active on it. When the last update ends, the writer is merged to one segment
 * and closed. IsSearchable stays false while any update is running, and subclasses supply how
 * directories are created, opened and deleted.
 */
using System;
using System.Collections.Generic;
using Crestron.Zalbera.Common.Impl.Logger;
using Lucene.Net.Analysis;
using Lucene.Net.Index;
using Lucene.Net.Store;
using zalbera.app.index.components.utilities;

namespace zalbera.app.index.components.storage {

  public abstract class Index
  {

    private const string Tag = "index";

    public delegate void IndexingAction(IndexWriter writer);

    /// <summary>
    /// A single lock shared by every index instance guards the directory field and the synchronizer
    /// map.
    /// </summary>
    private static readonly object Sync = new object();

    /// <summary>
    /// Keyed by the Directory instance, so two Index objects that share a Directory also share its
    /// writer and counter.
    /// </summary>
    private static readonly Dictionary<Directory, IndexSychronizer>
      Synchronizers = new Dictionary<Directory, IndexSychronizer>();

    private Directory _directory;

    public abstract string Name { get; }

    public abstract bool Exists { get; }

    public bool IsSearchable { get; protected set; }

    public int Count
    {
      get
      {
        if (!Exists) return 0;
        // Opens a new reader on each call, and returns 0 when the index does not exist.
        using (var reader = DirectoryReader.Open(Directory)) return reader.NumDocs;
      }
    }

    public Directory Directory
    {
      get
      {
        lock (Sync)
        {
          if (_directory == null) _directory = OpenDirectory();
          return _directory;
        }
      }
    }

    private IndexSychronizer Synchronizer
    {
      get
      {
        lock (Sync)
        {
          if (!Synchronizers.ContainsKey(Directory)) Synchronizers.Add(Directory, new IndexSychronizer());
          return Synchronizers[Directory];
        }
      }
    }

    public virtual Analyzer CreateAnalyzer()
    {
      return new Lucene.Net.Analysis.Standard.StandardAnalyzer(IndexExtensions.IndexerVersion);
    }

    protected virtual IndexWriter CreateWriter(Analyzer analyzer)
    {
      return new IndexWriter(Directory, new IndexWriterConfig(IndexExtensions.IndexerVersion, analyzer));
    }

    protected abstract Directory CreateDirectory();

    protected abstract Directory OpenDirectory();

    /// <summary>
    /// Optimize opens and closes a writer on the new directory, which leaves an index in it that
    /// readers can open.
    /// </summary>
    internal void Create()
    {
      lock (Sync)
      {
        _directory = CreateDirectory();
        Optimize();
      }
    }

    internal void Open()
    {
      lock (Sync)
      {
        try
        {
          // If opening or optimizing fails, the storage is deleted and created again.
          _directory = OpenDirectory();
          Optimize();
        }
        catch (Exception ex)
        {
          Log.Error(Tag, $"open  EXCEPTION  {ex}");
          Delete();
          CreateDirectory();
        }
      }
    }

    public void Clear()
    {
      try
      {
        Update(writer => {
          writer.DeleteAll();
        });
      }
      catch (Exception ex)
      {
        Log.Error(Tag, "clear  EXCEPTION  {0}", ex);
      }
    }

    public void Optimize()
    {
      Update(writer => {
        writer.ForceMerge(1);
      });
    }

    /// <summary>
    /// Worked example: the first caller moves Count from 0 to 1 and creates the writer. An Update
    /// nested inside the action moves it to 2 and reuses that writer. Its finally block brings
    /// Count back to 1 without disposing anything. The outer finally brings it to 0, disposes the
    /// writer and sets IsSearchable back to true. Exceptions from the action are rethrown after the
    /// count has been decremented.
    /// </summary>
    public void Update(IndexingAction action)
    {
      try
      {
        lock (Sync)
        {
          IsSearchable = false;

          Synchronizer.Count++;
          if (Synchronizer.Writer == null)
          {
            if (IndexWriter.IsLocked(Directory)) IndexWriter.Unlock(Directory);
            Synchronizer.Resource = new WriterResource(this);
          }
        }
        // The action runs outside the lock, so concurrent callers on the same Directory write
        // through the shared writer at the same time.
        action(Synchronizer.Writer);
      }
      catch (Exception)
      {
        throw;
      }
      finally
      {
        lock (Sync)
        {
          Synchronizer.Count--;
          if (Synchronizer.Count == 0)
          {
            Synchronizer.Resource?.Dispose();
            Synchronizer.Resource = null;
            IsSearchable = true;
          }
        }
      }
    }

    internal abstract void Delete();

    /// <summary>
    /// Pairs a writer with the analyzer it was built from, so both are disposed together: merge
    /// first, then the writer, then the analyzer.
    /// </summary>
    internal class WriterResource : IDisposable
    {
      private readonly Analyzer _analyzer;
      private readonly IndexWriter _writer;

      public WriterResource(Index index)
      {
        _analyzer = index.CreateAnalyzer();
        _writer = index.CreateWriter(_analyzer);
      }

      public Analyzer Analyzer => _analyzer;

      public IndexWriter Writer => _writer;

      public void Dispose()
      {
        _writer.ForceMerge(1);
        _writer.Dispose();
        _analyzer.Dispose();
      }
    }
  }
}
