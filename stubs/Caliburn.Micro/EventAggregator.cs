// Stand-in for Caliburn.Micro: the event aggregator and its handler interfaces, written from
// what the parts call (Subscribe, Publish, IHandle<T>.Handle).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caliburn.Micro
{
    /// <summary>
    /// Marks a subscriber; the handlers are its IHandle&lt;T&gt; implementations.
    /// </summary>
    public interface IHandle
    {
    }

    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);

        void Publish(object message);
    }

    /// <summary>
    /// Subscribers are held weakly and only once each. A message goes, on the UI thread, to every
    /// IHandle&lt;T&gt; of a live subscriber whose T the message is an instance of.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly List<WeakReference> _subscribers = new List<WeakReference>();

        public void Subscribe(object subscriber)
        {
            lock (_subscribers)
            {
                if (_subscribers.Any(x => ReferenceEquals(x.Target, subscriber)))
                    return;
                _subscribers.Add(new WeakReference(subscriber));
            }
        }

        public void Publish(object message)
        {
            object[] subscribers;
            lock (_subscribers)
            {
                _subscribers.RemoveAll(x => !x.IsAlive);
                subscribers = _subscribers.Select(x => x.Target).Where(x => x != null).ToArray();
            }

            Execute.OnUIThread(() =>
            {
                foreach (var subscriber in subscribers)
                {
                    var handlers = subscriber.GetType().GetInterfaces()
                        .Where(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IHandle<>))
                        .Where(x => x.GetGenericArguments()[0].IsInstanceOfType(message));

                    foreach (var handler in handlers)
                        handler.GetMethod("Handle").Invoke(subscriber, new[] { message });
                }
            });
        }
    }
}
