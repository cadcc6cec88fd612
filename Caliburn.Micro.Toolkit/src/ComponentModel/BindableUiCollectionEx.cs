/*
 * Builds the collection view on the thread that owns the stored Dispatcher; by default that is the
 * thread that constructed the collection.
 */
using System.ComponentModel;
using System.Windows.Threading;

namespace Caliburn.Micro.Toolkit.ComponentModel
{
  /// <summary>
  /// Derived BindableCollectionEx that creates 'CollectionView' in UI thread.
  /// </summary>
  /// <typeparam name="T">Type of Item.</typeparam>
  public class BindableUiCollectionEx<T> : BindableCollectionEx<T>
  {
    public readonly Dispatcher Dispatcher;

    public BindableUiCollectionEx()
      : this(Dispatcher.CurrentDispatcher)
    {
    }

    public BindableUiCollectionEx(Dispatcher dispatcher)
    {
      Dispatcher = dispatcher;
    }

    public override ICollectionView CreateView()
    {
      var collectionView = Dispatcher.CheckAccess()
         ? base.CreateView()
         : Dispatcher.Invoke<ICollectionView>(CreateView);

      return collectionView;
    }
  }
}
