/*
 * URL helpers and the server's address, read from the ServerDomain setting.
 */
using System;
using System.Configuration;
using System.Linq;

namespace Util
{
    public static class StringHelper
    {
        /// <summary>The server's address without a trailing slash.</summary>
        public static string Domain { get; set; } = (ConfigurationManager.AppSettings["ServerDomain"] ?? string.Empty).TrimEnd('/');

        public static string GetDomain(string url)
        {
            return new Uri(url).Host;
        }

        /// <summary>The last two labels of a domain: "www.shop.test" gives "shop.test".</summary>
        public static string GetRootDomain(string domain)
        {
            return string.Join(".", domain.Split('.').Reverse().Take(2).Reverse());
        }
    }
}
