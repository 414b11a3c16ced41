/*
 * Keeps a value in HttpRuntime.Cache under its key; the factory runs only when the key is missing.
 */
using System;

namespace System.Web.Caching
{
    public static class CacheExtensions
    {
        public static T Data<T>(string key, Func<T> factory)
        {
            var value = HttpRuntime.Cache[key];
            if (value == null)
            {
                value = factory();
                HttpRuntime.Cache.Insert(key, value);
            }
            return (T)value;
        }
    }
}
