/*
 * Lucene index held in RAM. It exists from construction on, each OpenDirectory call returns a new
 * empty RAMDirectory, and Delete does nothing.
 */
using Lucene.Net.Store;

namespace zalbera.app.index.components.storage {

  public abstract class InMemoryIndex : Index
  {

    protected InMemoryIndex()
    {
      // Create runs Optimize, so the directory holds a writable index before the first search.
      Create();
      IsSearchable = Exists;
    }

    public sealed override bool Exists => true;

    protected override Directory CreateDirectory()
    {
      return OpenDirectory();
    }

    protected override Directory OpenDirectory()
    {
      return new RAMDirectory();
    }

    internal override void Delete()
    {

    }
  }
}
