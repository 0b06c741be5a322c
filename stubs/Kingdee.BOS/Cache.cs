// Stand-in for the Kingdee BOS Cloud platform: Kingdee.BOS.Util.CacheUtil, a plain in-memory cache.
using System;
using System.Collections.Concurrent;

namespace Kingdee.BOS.Util
{
    /// <summary>Cache of key/value pairs per data centre and cache type.</summary>
    public static class CacheUtil
    {
        private static readonly ConcurrentDictionary<Tuple<string, string>, ConcurrentDictionary<string, object>> Caches =
            new ConcurrentDictionary<Tuple<string, string>, ConcurrentDictionary<string, object>>();

        /// <summary>Drops every entry of that data centre and cache type.</summary>
        public static void ClearCache(string dbId, string cacheType) => Caches.TryRemove(Tuple.Create(dbId, cacheType), out _);
    }
}
