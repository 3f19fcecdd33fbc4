/*
 * Wraps the MonkeyCache barrel. Values are stored under a key for a number of days, read back with
 * or without expired ones, and removed in bulk by key prefix. The constructor sets the barrel's
 * application id, which the barrel needs before any other call.
 */
using System;
using System.Linq;
using GalveTro.Core.Services.Contracts;
using MonkeyCache.FileStore;

namespace GalveTro.Core.Services
{
    public class CacheService : ICacheService
    {
        public CacheService()
        {
            Barrel.ApplicationId = "GalveTro";
        }

        public T GetValue<T>(string key, bool getExpired)
        {
            if (!getExpired && Barrel.Current.IsExpired(key))
                return default;

            return Barrel.Current.Get<T>(key);
        }

        public void SetValue<T>(string key, T value, int days)
        {
            Barrel.Current.Add(key, value, TimeSpan.FromDays(days));
        }

        public void ClearWhereKeyPrefix(string prefix)
        {
            Barrel.Current.Empty(Barrel.Current.GetKeys().Where(k => k.StartsWith(prefix)).ToArray());
        }
    }
}
