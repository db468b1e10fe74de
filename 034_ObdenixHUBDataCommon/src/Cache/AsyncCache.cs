using System.Collections.Generic;

namespace Obdenix.HUB.Data.Common.Cache
{
    /// <summary>
    /// In-memory cache that keeps serving an expired value while a background task reloads it, so
    /// only the first read of a key waits for the data source.
    /// </summary>
    public static class AsyncCache
    {
        static Dictionary<string, AsyncCacheObject> Storage = new Dictionary<string, AsyncCacheObject>();
        static object LockObject = new object();
        /// <summary>
        /// One lock object per key, so the first load of one key does not block first loads of
        /// other keys; entries are never removed.
        /// </summary>
        static Dictionary<string, object> LockObjectForKeys = new Dictionary<string, object>();
        /// <summary>
        /// Values are seconds; HALF_DAY is 3600 * 24 / 2 = 43200.
        /// </summary>
        public enum CacheTimeout
        {
            TEN_SECONDS = 10,
            ONE_MIN = 60,
            TWO_MIN = 120,
            FIVE_MIN = 300,
            TEN_MIN = 600,
            FIFTEEN_MIN = 900,
            TWENTY_MIN = 1200,
            HALF_HOUR = 1800,
            HOUR = 3600,
            THREE_HOURS = 3600 * 3,
            HALF_DAY = 3600 * 24 / 2,
            DAY = 24 * 3600
        }

        public delegate T GenerateCacheObjectData<T>();  // Method that is called to retrieve object from data resource (e.g. database)

        internal delegate T ModifyCacheObjectData<T>(T cacheObject);  // Method that is called to modify the cached object


        private class AsyncCacheObject
        {
            public object Object;                                   // Cached Data Object
            public System.DateTime ValidTo;                         // Valid Timestamp for cache timeout --> then get new data
            public System.DateTime LastRefreshed;                   // Last Timestamp of cache update
            public bool IsRefreshing;                               // True = Background thread is updating cache data

            public AsyncCacheObject()
            {
                // ValidTo equals the creation time, so a new entry counts as expired right away
                // unless SetObject sets it.
                this.LastRefreshed = this.ValidTo = System.DateTime.Now;                    // do not force new calculation
            }

            public bool IsExpired
            {
                get
                {
                    return (this.ValidTo < System.DateTime.Now);
                }
            }
        }

        private static AsyncCacheObject GetObject(string key)
        {
            AsyncCacheObject co;
            lock (LockObject)
            {
                Storage.TryGetValue(key, out co);
            }
            return co;
        }
        private static void SetObject(string key, object o, CacheTimeout timeout)
        {
            lock (LockObject)
            {
                AsyncCacheObject co;
                if (!Storage.TryGetValue(key, out co)) { co = new AsyncCacheObject(); Storage.Add(key, co); }
                co.LastRefreshed = System.DateTime.Now;
                // Example: FIVE_MIN sets ValidTo to now plus 300 seconds.
                co.ValidTo = System.DateTime.Now.AddSeconds((int)timeout);
                co.Object = o;
            }
        }

        /// <summary>
        /// Runs the action under the global lock, so it must be short and must not call back into
        /// the cache; a missing key is a no-op.
        /// </summary>
        internal static void ModifyObjectValue<T>(string cacheKey, ModifyCacheObjectData<T> action)
        {
            lock (LockObject)
            {
                if (Storage.TryGetValue(cacheKey, out var cacheObject))
                    cacheObject.Object = action((T)cacheObject.Object);
            }
        }
        
        /// <summary>
        /// Keeps the old value but marks it expired, so the next Get still returns it and starts a
        /// background reload.
        /// </summary>
        public static void Invalidate(string key)
        {
            lock (LockObject)
            {
                AsyncCacheObject co;
                if (Storage.TryGetValue(key, out co))
                {
                    co.LastRefreshed = System.DateTime.MinValue;
                    co.ValidTo = System.DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Generates the Data using the given method:
        /// </summary>
        /// <typeparam name="T">Datatype of cached data</typeparam>
        /// <param name="dataKey">Key for cached data.</param>
        /// <param name="dataAction">Delegate used to generate Data</param>
        /// <param name="dataTimeout">Timeout in Seconds</param>
        private static T GenerateData<T>(string dataKey, GenerateCacheObjectData<T> dataAction, CacheTimeout dataTimeout, AsyncCacheObject objectFromCache)
        {
            // With no cached entry (objectFromCache null) the IsRefreshing guard is skipped;
            // GetObj serialises that case with the per-key lock instead.
            T returnObj = default(T);
            // check if we are already refreshing in another thread
            if (objectFromCache != null)
                lock (LockObject) { if (objectFromCache.IsRefreshing) { return objectFromCache != null ? (T)objectFromCache.Object : default(T); } else { objectFromCache.IsRefreshing = true; } }

            // we are the only ones refreshing --> get the object from datasource
            returnObj = default(T);

            try
            {
                // A null result is not cached, and an exception is swallowed, so the caller gets
                // default(T) and the old value stays until a later read retries.
                returnObj = dataAction();
                if (returnObj != null)
                {
                    SetObject(dataKey, returnObj, dataTimeout);
                }   // Set the new value in the cache
            }
            catch (System.Exception)
            {
            }

            // Cleared even after a failed load, otherwise the entry would never be refreshed
            // again.
            if (objectFromCache != null)
                lock (LockObject) { objectFromCache.IsRefreshing = false; }

            return returnObj;
        }

        /// <summary>
        /// Executes the given delegate and caches the returned data for the given key
        /// </summary>
        /// <typeparam name="T">Data Type of cached data</typeparam>
        /// <param name="key">Key of the cached object</param>
        /// <param name="actionToPrepareData">Action that prepares the data</param>
        /// <param name="timeout">Timeout of Cache object in seconds</param>
        private static T GetObj<T>(string key, GenerateCacheObjectData<T> actionToPrepareData, CacheTimeout timeout/*seconds*/)
        {
            var co = GetObject(key);
            if (co == null)     // we don't have any cached data 
            {
                object lockObj = null;
                lock (LockObject) { if (!LockObjectForKeys.TryGetValue(key, out lockObj)) { lockObj = new object(); LockObjectForKeys.Add(key, lockObj); } }
                lock (lockObj)
                {
                    // Checked again inside the per-key lock because another thread may have loaded
                    // the key while this one waited.
                    co = GetObject(key);        // try to grab the object from the cache again (run only once)
                    if (co == null)             // if still no data is in the cache 
                    {
                        GenerateData(key, actionToPrepareData, timeout, co); // only generates data if there is no object
                        co = GetObject(key);
                    }
                }
            }
            else
            {

                // The expired value is returned at once; the caller sees the new data only on a
                // later read.
                if (co.IsExpired && !co.IsRefreshing)
                {
                    // start a new background thread regenerating the data 
                    System.Threading.Tasks.Task.Factory.StartNew(() => { GenerateData(key, actionToPrepareData, timeout, co); }, System.Threading.Tasks.TaskCreationOptions.LongRunning);
                }
            }


            return co != null ? (T)co.Object : default(T);
        }

        /// <summary>
        /// Restricted to reference types so a null result from the generator can be told apart from
        /// a cached value.
        /// </summary>
        public static T Get<T>(string key, GenerateCacheObjectData<T> actionToGenerateData, CacheTimeout timeout) where T : class
        {
            return GetObj(key, actionToGenerateData, timeout);
        }

        /// <summary>
        /// Removes a key from the in-memory-cache
        /// </summary>
        public static void Clear(string key)
        {
            lock (LockObject)
            {
                if (Storage.ContainsKey(key))
                    Storage.Remove(key);
            }
        }
    }
}
