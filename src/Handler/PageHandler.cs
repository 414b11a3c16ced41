/*
 * Asks the server whether the root domain of the requested URL has staff. When it does not, the
 * request ends in a result whose Continue is false; otherwise a default EmptyResult is returned.
 */
using System.Runtime.InteropServices.Expando;
using AutoRobo.ClientLib.PageHooks.Models;
using AutoRobo.Core;
using AutoRobo.ClientLib.PageHooks.Views;
using AutoRobo.WebApi;
using Newtonsoft.Json;
using AutoRobo.WebApi.Entities;
using mshtml;
using AutoRobo.ClientLib.PageServices;

namespace AutoRobo.ClientLib.PageHooks.Handler
{
    public class PageHandler : IRequestHandler
    {
        public virtual ICustomIdentity Identity { get { return ServiceLocator.Instance.GetService<ICustomIdentity>(); } }
        public IResult HandleRequest(IRequest req)
        {
            var hasStaff = HasStaff(req.Url);

            if (!hasStaff)
            {
                return new EmptyResult { Continue = false };
            }

            return new EmptyResult();
        }

        public bool HasStaff(string url)
        {
            // The URL is reduced first to its domain and then to its root domain, so the query is
            // made per root domain rather than per page; an empty string goes in place of a
            // ticket.
            var webDomain = Util.StringHelper.GetRootDomain(Util.StringHelper.GetDomain(url));
            return Util.HttpRequestWapper.GetBoolean(ServerApiInvoker.Domain + string.Format("api/websites?Domain={0}&HasStaff=true&Ticket=True", webDomain), string.Empty);
        }

    }
}
