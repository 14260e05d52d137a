/*
 * Keeps report filters in the in-process memory cache under random keys, so a filter can be looked
 * up later by key. Entries expire a fixed time after saving and are lost when the process
 * restarts.
 */
using System;
using Microsoft.Extensions.Caching.Memory;
using PmsAdvanceReport.Models.Reports;

namespace PmsAdvanceReport.Data
{
    public class FilterCacheService : IFilterCacheService
    {
        private readonly IMemoryCache _cache;
        /// <summary>
        /// Seven days, used unless the caller passes its own ttl.
        /// </summary>
        private readonly TimeSpan _defaultTtl = TimeSpan.FromDays(7);

        public FilterCacheService(IMemoryCache cache)
        {
            _cache = cache;
        }

        public string SaveFilter(SalesmanDailyHqtrCompanyFilterVm filter, TimeSpan? ttl = null)
        {
            string key = Guid.NewGuid().ToString("N");
            var options = new MemoryCacheEntryOptions
            {
                AbsoluteExpirationRelativeToNow = ttl ?? _defaultTtl
            };

            _cache.Set(key, filter, options);
            return key;
        }

        public SalesmanDailyHqtrCompanyFilterVm GetFilter(string key)
        {
            // A blank key and a missing or expired entry both give null.
            if (string.IsNullOrWhiteSpace(key))
                return null;

            if (_cache.TryGetValue(key, out SalesmanDailyHqtrCompanyFilterVm filter))
            {
                return filter;
            }

            return null;
        }
    }
}
