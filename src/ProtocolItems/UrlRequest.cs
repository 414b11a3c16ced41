/*
 * A page-load request: the page's URL and its context.
 */
using AutoRobo.ClientLib.PageServices;

namespace AutoRobo.ClientLib.PageHooks.ProtocolItems
{
    public class UrlRequest : IRequest
    {
        public string Url { get; set; }
        public FakeHttpContext HttpContext { get; set; }
    }
}
