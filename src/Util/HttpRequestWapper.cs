/*
 * Plain HTTP calls to the server; the ticket goes with each request in the Ticket header.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace Util
{
    public static class HttpRequestWapper
    {
        /// <summary>
        /// Each call gets a new WebClient that uses UTF-8 for downloaded strings, and every request
        /// carries the ticket in the Ticket header.
        /// </summary>
        static WebClient Client(string ticket)
        {
            var client = new WebClient { Encoding = Encoding.UTF8 };
            client.Headers["Ticket"] = ticket;
            return client;
        }

        public static string GetData(string url, string ticket)
        {
            // WebClient throws WebException on a failed request or an error status, and this
            // method passes it on.
            using (var client = Client(ticket))
                return client.DownloadString(url);
        }

        public static bool GetBoolean(string url, string ticket)
        {
            // After trimming, bool.Parse accepts "true" or "false" in any case, and any other text
            // throws FormatException.
            return bool.Parse(GetData(url, ticket).Trim());
        }

        public static string Post_Data(string url, Dictionary<string, string> data, string ticket)
        {
            // UploadValues sends the pairs as a URL-encoded form, and the response bytes are
            // decoded as UTF-8.
            var form = new NameValueCollection();
            foreach (var pair in data)
                form.Add(pair.Key, pair.Value);
            using (var client = Client(ticket))
                return Encoding.UTF8.GetString(client.UploadValues(url, form));
        }
    }
}
