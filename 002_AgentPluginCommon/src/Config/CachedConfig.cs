/*
 * Defines a property attribute that records a schema number and a flag, and a cache of
 * time-windowed values keyed by id. The cache's lookups run under a shared read lock and its
 * updates under an exclusive write lock, with hit and miss counters that its statistics report.
 * Also holds an abstract snapshot base that builds its repository from a storage repository and
 * loads configuration at a given or current time, and a memoizing lookup that recomputes a value
 * once its expiry time passes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace AgentPluginCommon.Config
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AddedInSchemaAttribute : Attribute
    {
        public readonly int Schema;
        public readonly bool Fill;

        /// <summary>
        /// Single-argument form leaves Fill false.
        /// </summary>
        public AddedInSchemaAttribute(int schema)
            : this(schema, false)
        {
        }

        public AddedInSchemaAttribute(int schema, bool fill)
        {
            Schema = schema;
            Fill = fill;
        }
    }

    /// <summary>
    /// Keeps one VersionedData per Id, so a newer UpdateCache for the same Id replaces the older
    /// version rather than adding to it.
    /// </summary>
    public class VersionedDataCache<T>
    {
        readonly Dictionary<string, VersionedData<T>> _items = new Dictionary<string, VersionedData<T>>();
        private readonly ReaderWriterLockSlim rwlock = new ReaderWriterLockSlim();
        private int hits = 0;
        private int misses = 0;

        public bool GetFromCache(string id, DateTime atTime, out T value)
        {
            rwlock.EnterReadLock();
            try
            {
                VersionedData<T> data;
                if (_items.TryGetValue(id, out data))
                {
                    // AssertTime is inclusive and RetractTime exclusive, and a null RetractTime
                    // means no end. Example: asserted 10:00 and retracted 12:00 gives a hit at
                    // 10:00 and 11:59 but a miss at 12:00 and at 9:59.
                    if (data.AssertTime <= atTime && (data.RetractTime == null || data.RetractTime > atTime))
                    {
                        // Counters use Interlocked because several readers can hold the read lock
                        // at once.
                        Interlocked.Increment(ref hits);
                        value = data.Value;
                        return true;
                    }
                }
            }
            finally
            {
                rwlock.ExitReadLock();
            }
            // Counted as a miss both when the id is absent and when it exists but the time falls
            // outside its window.
            Interlocked.Increment(ref misses);
            value = default(T);
            return false;
        }

        public void UpdateCache(VersionedData<T> data)
        {
            rwlock.EnterWriteLock();
            try
            {
                // Overwrites any earlier version, so a lookup for a time before the newest
                // AssertTime misses even if an older version covered it.
                _items[data.Id] = data;
            }
            finally
            {
                rwlock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns cache statistics.
        /// </summary>
        public string GetCacheStats()
        {
            rwlock.EnterReadLock();
            try
            {
                // Example: 3 hits and 1 miss give 75.0%. With no lookups yet, 0/0 in double
                // arithmetic yields NaN, which is what the ratio then shows.
                var frac = 100.0 * hits / (hits + misses);
                return String.Format("VersionedDataCache<{0}> stats: {1} hits, {2} misses, {3:0.0}% hit ratio, {4} total entries",
                    typeof (T).Name, hits, misses, frac, _items.Count);
            }
            finally
            {
                rwlock.ExitReadLock();
            }
        }
    }

    /// <summary>
    /// Base class that manages getting and caching the configuration for a plugin.
    /// </summary>
    public abstract class BaseConfigSnapshot
    {
        protected readonly VersionedDataRepository configRepo;

        public BaseConfigSnapshot(IStorageRepository storageRepository)
        {
            configRepo = new VersionedDataRepository(storageRepository);
        }

        public void LoadConfig()
        {
            // Uses UTC, so implementations receive a UTC timestamp from this overload.
            LoadConfig(DateTime.UtcNow);
        }

        /// <summary>
        /// Load the configuration at the time given.
        /// </summary>
        /// <param name="time">The time to assert the configuration at.</param>
        public abstract void LoadConfig(DateTime time);        
    }

    /// <summary>
    /// Stores each produced value with its expiry time, calling the producer only on a first
    /// request or after expiry.
    /// </summary>
    public sealed class CachedLookup<TKey, TValue>
    {
        private readonly Func<TKey, TValue> producer;
        private readonly Dictionary<TKey, Tuple<TValue, DateTime>> cache = new Dictionary<TKey, Tuple<TValue, DateTime>>();
        private readonly TimeSpan cacheTime;

        public CachedLookup(Func<TKey, TValue> producer)
        {
            this.producer = producer;
            // Without an explicit duration, entries live 720 days.
            this.cacheTime = TimeSpan.FromDays(720);
        }

        public CachedLookup(Func<TKey, TValue> producer, TimeSpan cacheTime)
        {
            this.producer = producer;
            this.cacheTime = cacheTime;
        }

        public TValue this[TKey index]
        {
            get
            {
                Tuple<TValue, DateTime> v;
                // Example with a five-minute cacheTime: a value produced at 10:00 expires at
                // 10:05, and a read at 10:06 calls the producer again. If the producer throws,
                // nothing is stored and the exception reaches the caller.
                if (!cache.TryGetValue(index, out v) || v.Item2 < DateTime.UtcNow)
                {
                    v = Tuple.Create(producer(index), DateTime.UtcNow.Add(cacheTime));
                    cache[index] = v;
                }
                return v.Item1;
            }
        }
    }
}
