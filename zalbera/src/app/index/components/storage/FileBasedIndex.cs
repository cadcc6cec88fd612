/*
 * Lucene index kept in a folder on disk. Exists requires the folder, an opened Lucene directory,
 * and an index inside it; if the check throws, the folder is deleted. Opening the directory clears
 * any write lock left on it, so a new writer can be created.
 */
using System;
using Crestron.Zalbera.Common.Impl.Logger;
using Lucene.Net.Index;
using Lucene.Net.Store;

namespace zalbera.app.index.components.storage {

  public abstract class FileBasedIndex : Index
  {

    private const string Tag = "index.file-based";

    private readonly string _path;

    protected FileBasedIndex(string path)
    {
      _path = path;
      // Exists reads Directory, which opens the folder through OpenDirectory already during
      // construction.
      IsSearchable = Exists;
    }

    public string Path => _path;

    public sealed override bool Exists
    {
      get
      {
        try
        {
          return System.IO.Directory.Exists(_path) && Directory != null && DirectoryReader.IndexExists(Directory);
        }
        catch (Exception ex)
        {
          Log.Error(Tag, $"exists  EXCEPTION  {ex}");
          // An index that cannot even be checked is removed, so the check then reports false.
          Delete();
        }
        return false;
      }
    }

    protected override Directory CreateDirectory()
    {
      if (!System.IO.Directory.Exists(_path)) System.IO.Directory.CreateDirectory(_path);
      return OpenDirectory();
    }

    protected override Directory OpenDirectory()
    {
      var directory = FSDirectory.Open(_path);
      // A lock left by an earlier writer would block creating a new IndexWriter.
      if (IndexWriter.IsLocked(directory)) IndexWriter.Unlock(directory);
      return directory;
    }

    internal override void Delete()
    {
      try
      {
        System.IO.Directory.Delete(_path, true);
      }
      catch (Exception ex)
      {
        Log.Error(Tag, $"delete  EXCEPTION  {ex}");
      }
    }
  }
}
