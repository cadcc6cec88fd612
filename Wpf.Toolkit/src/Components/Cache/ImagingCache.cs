/*
 * Keeps a size-bounded, Uri-keyed cache of bitmaps and loads missing images in the background. Get
 * returns a cached bitmap or null, and the first miss for a Uri queues LoadImage on one of five
 * shared loading queues chosen round-robin, which stores the result through Add. When Add finds
 * the cache full it first ages out the least recently used entries, and it drops the new bitmap if
 * nothing could be freed. Dictionary access is serialized on the cache lock, and Loaded, Removed
 * and Reloaded notifications are handed to a per-cache event queue rather than invoked directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media.Imaging;

using CSharp.Toolkit.Logging;
using CSharp.Toolkit.Tasks;

using Wpf.Toolkit.Extensions;

namespace Wpf.Toolkit.Components.Cache
{
    /// <summary>
    /// Holds a cached value and the time it was last used; Dispose clears the reference, after
    /// which IsValid is false and ageout treats the entry as removable.
    /// </summary>
    internal class CacheEntry<T> : IDisposable where T : class
    {
        private T _reference;

        public CacheEntry(T target, TimeSpan timestamp)
        {
            _reference = target;
            Timestamp = timestamp;
        }

        public bool IsValid { get { return (Target != null); } }

        public T Target { get { return _reference; } }

        /// <summary>
        /// Elapsed time since the owning cache was created, not wall-clock time; refreshed on every
        /// hit.
        /// </summary>
        public TimeSpan Timestamp { get; set; } 

        public void Dispose()
        {
            _reference = default(T);
        }
    }

    internal class ImagingCache
    {
        private readonly BackgroundTaskQueue _eventQueue = new BackgroundTaskQueue("ImagingCacheEventQueue");

        /// <summary>
        /// Static, so every cache instance shares these five loaders.
        /// </summary>
        private static readonly BackgroundTaskQueue[] TaskQueues = new BackgroundTaskQueue[] 
        {
            new BackgroundTaskQueue("ImagingCacheLoading-1"),
            new BackgroundTaskQueue("ImagingCacheLoading-2"),
            new BackgroundTaskQueue("ImagingCacheLoading-3"),
            new BackgroundTaskQueue("ImagingCacheLoading-4"),
            new BackgroundTaskQueue("ImagingCacheLoading-5")
        };

        private static int _taskQueueIndex;
        private static BackgroundTaskQueue ImageLoadingQueue
        {
            get
            {
                // The lock makes reading and incrementing the index one step; successive calls
                // cycle through queues 1 to 5 and then start again.
                lock (TaskQueues)
                {
                    var queue = TaskQueues[_taskQueueIndex % TaskQueues.Length];
                    _taskQueueIndex++;
                    return queue;
                }
            }
        }

        public readonly DateTime Initial;
        public readonly TimeSpan Ageout;
        /// <summary>
        /// Cache-relative clock used for every entry timestamp, so comparisons against Ageout are
        /// plain TimeSpan arithmetic.
        /// </summary>
        public TimeSpan Timestamp { get { return (DateTime.Now - Initial); } }
        private readonly int _maxCacheSize;
        private readonly int _removeLimit;
        private readonly int _forcedRemoveLimit;
        private readonly Dictionary<Uri, CacheEntry<BitmapSource>> _cache;
        /// <summary>
        /// Uris with a load already queued; stops repeated misses from queuing the same load again.
        /// </summary>
        private readonly Dictionary<Uri, bool> _loading = new Dictionary<Uri, bool>();

        #region Events
        internal event Action<ImagingCache, Uri> Loaded;
        internal event Action<ImagingCache, Uri> Removed;
        internal event Action<ImagingCache, Uri> Reloaded;

        private void RaiseLoaded(Uri uri)
        {
            _eventQueue.Queue(
            (Action<Uri>)(
            (u) =>
            {
                Log.Info("Wpf.Toolkit", "ImagingCache.RaiseLoaded  {0}", u);
                var handler = Loaded;
                if (handler != null)
                    handler(this, u);
            }
            ), uri);
        }
        private void RaiseRemoved(Uri uri)
        {
            _eventQueue.Queue(
                (Action<Uri>)(
                (u) =>
                {
                    Log.Info("Wpf.Toolkit", "ImagingCache.RaiseRemoved  {0}", u);
                    var handler = Removed;
                    if (handler != null)
                        handler(this, u);
                }
            ), uri);
        }
        private void RaiseReloaded(Uri uri)
        {
            _eventQueue.Queue(
                (Action<Uri>)(
                (u) =>
                {
                    var handler = Reloaded;
                    if (handler != null)
                        handler(this, u);
                }
            ), uri);
        }
        #endregion

        public ImagingCache(int max, TimeSpan ageout)
        {
            Initial = DateTime.Now;
            Ageout = ageout;
            _maxCacheSize = max;
            // For max 10, one ageout pass removes at most ceil(2.5) = 3 entries and the forced
            // fallback removes ceil(1.5) = 2; for max 100 these are 25 and 13.
            _removeLimit = (int)Math.Ceiling(max / 4.0d);
            _forcedRemoveLimit = (int)Math.Ceiling(_removeLimit / 2.0d);
            _cache = new Dictionary<Uri, CacheEntry<BitmapSource>>(max);
        }

        internal BitmapSource Get(Uri uri)
        {
            lock (_cache)
            {
                CacheEntry<BitmapSource> target;
                if (_cache.TryGetValue(uri, out target) && (target != null))
                {
                    var image = target.Target;
                    // A hit refreshes the timestamp, which is the value ageout sorts on.
                    target.Timestamp = Timestamp;
                    return image;
                }

                // NOTE:  Image is not available, queue loader
                if (!_loading.ContainsKey(uri))
                {
                    _loading[uri] = true;
                    ImageLoadingQueue.Queue((Action<Uri>)LoadImage, uri);
                }
                return null;
            }
        }

        internal void Reload(Uri uri)
        {
            // Dropping the entry makes the following Get miss and queue a fresh load unless one is
            // already pending; Reloaded is queued right away, not when that load finishes.
            Remove(uri);
            Get(uri);
            RaiseReloaded(uri);
        }

        internal bool Remove(Uri uri)
        {
            lock (_cache)
            {
                // Removed is raised only for an entry that was actually present.
                if (!_cache.ContainsKey(uri))
                    return false;
                var removed = _cache.Remove(uri);
                if (removed)
                    RaiseRemoved(uri);
                return removed;
            }
        }

        private void Add(Uri uri, BitmapSource bitmap)
        {
            lock (_cache)
            {
                var timestamp = Timestamp;

                CacheEntry<BitmapSource> entry;
                // An existing valid entry keeps its bitmap; only its timestamp is refreshed.
                if (_cache.TryGetValue(uri, out entry) && (entry != null) && entry.IsValid)
                {
                    entry.Timestamp = timestamp;
                    return;
                }

                // NOTE:  If the cache is full allow the disposal routine a chance to clear older entries first
                if (_cache.Count == _maxCacheSize)
                {
                    var expiration = Ageout;
                    // Runs while the lock is held; the Remove calls inside take the same lock
                    // again, which the monitor allows on the same thread.
                    AgeoutOldEntries(timestamp, expiration);
                }

                // NOTE:  If the cache is still full don't attempt to add the entry
                if (_cache.Count == _maxCacheSize)
                    return;

                _cache[uri] = new CacheEntry<BitmapSource>(bitmap, timestamp);
                _loading.Remove(uri);

                RaiseLoaded(uri);
                return;
            }
        }

        private void AgeoutOldEntries(TimeSpan timestamp, TimeSpan ageout)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            // NOTE:  Calculate start timestamp and decrement by a fractional amount equal to the age to avoid removing too many instances
            var start = (ageout < timestamp) ? (timestamp - ageout) : TimeSpan.FromTicks(timestamp.Ticks / 2);

            // Oldest first; null or cleared entries sort as time zero, so they are taken before
            // any live entry.
            var sorted = _cache.OrderBy(x => ((x.Value != null) && x.Value.IsValid) ? (x.Value.Timestamp) : TimeSpan.Zero).ToList();

            var removed = AgeoutOldEntries(start, sorted);

            // NOTE:  Reduce start timestamp by a fractional amount in an attempt to remove some images
            var factor = start.Ticks;
            // Each retry moves the cutoff later by a halving step, so from 20 min it becomes 40,
            // then 50, then 55; it stops early once something is removed or the cutoff would reach
            // the current time.
            for (var attempt = 1; (attempt < 4) && (removed == 0); ++attempt, factor /= 2)
            {
                start += TimeSpan.FromTicks(factor);
                if (start >= timestamp)
                    break;

                removed = AgeoutOldEntries(start, sorted);
            }

            if (removed == 0)
            {
                // NOTE:  In theory this will never be hit...
                removed = _forcedRemoveLimit;
                // Last resort: removes the forcedRemoveLimit oldest entries whatever their age.
                foreach (var entry in sorted.Take(removed))
                    Remove(entry.Key);
            }

            stopwatch.Stop();

            Log.Info("Wpf.Toolkit", "ImagingCache.AgeoutOldEntries  removed {0} of {1} [{2}]  elapsed= {3}",
                removed, _maxCacheSize, _cache.Count, stopwatch.Elapsed);
            return;
        }

        private int AgeoutOldEntries(TimeSpan expiration, 
            IEnumerable<KeyValuePair<Uri, CacheEntry<BitmapSource>>> cache)
        {
            // NOTE:  Select enteries with timestamps older than the expiration
            var entries = cache.Select(entry => new { entry, value = entry.Value })
                .Where(a => ((a.value == null) || !a.value.IsValid || (a.value.Timestamp < expiration)))
                .Select(a => a.entry)
                .Take(_removeLimit).ToList();

            foreach (var entry in entries)
            {
                // Disposing clears the entry's reference, so any holder of the entry sees IsValid
                // become false.
                using (var disposable = entry.Value)
                    Remove(entry.Key);
            }

            var removed = entries.Count;
            return removed;
        }

        private void LoadImage(Uri uri)
        {
            // Runs on a loading queue; a null bitmap is not stored.
            var bitmap = ImageExtension.LoadBitmap(uri);
            if (bitmap == null)
                return;
            Add(uri, bitmap);
        }
    }
}
