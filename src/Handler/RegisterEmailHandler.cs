/*
 * Runs the server's e-mail registration script for the mock user, then records whether the
 * verification mail arrived. RegisterEmailHandler fetches the script for the mock user's address,
 * runs it in the browser and returns RegisterEmailResultView. RegisterEmailResultHandler later
 * reads the CheckingMail value, stores it on the mock user and on the server, and rematches
 * scripts for the current page.
 */
using System.Runtime.InteropServices.Expando;
using AutoRobo.ClientLib.PageHooks.Models;
using AutoRobo.ClientLib.PageHooks.ProtocolItems;
using AutoRobo.ClientLib.PageHooks.Views;
using AutoRobo.WebApi;
using Newtonsoft.Json;
using Util;
using log4net;
using AutoRobo.ClientLib.PageHooks.Handler;
using AutoRobo.ClientLib.PageServices;
using AutoRobo.Core;

namespace AutoRobo.ClientLib.PageHooks.Handler
{
    public class RegisterEmailHandler : IRequestProcessor
    {
        public virtual ICustomIdentity Identity { get { return ServiceLocator.Instance.GetService<ICustomIdentity>(); } }

        public IResult Process(FakeHttpContext context, IExpando expando)
        {
            var uri = string.Format(ServerApiInvoker.Domain + "api/RegisterEmail?email={0}", System.Uri.EscapeDataString(Identity.MockUser.Email));
            var json = HttpRequestWapper.GetData(uri, Identity.Ticket);
            // The reply text is used as the action script exactly as received;
            // LocalScriptRepository does no parsing.
            var action = new LocalScriptRepository(json);
            var runContext = new RunContext(context.CoreBrowser);
            runContext.ModelLoad(action);
            runContext.Run(null, true);

            return new RegisterEmailResultView();

        }
    }



    public class RegisterEmailResultHandler : IRequestProcessor
    {
        public virtual ICustomIdentity Identity { get { return ServiceLocator.Instance.GetService<ICustomIdentity>(); } }

        public IResult Process(FakeHttpContext context, IExpando expando)
        {
            // Only an exact match with the fixed text counts as active. Any other value, including
            // a missing key read as an empty string, gives false.
            var isActiveMail = expando.GetString("CheckingMail") == "已收到验证邮件";
            var ci = ServiceLocator.Instance.GetService<ICustomIdentity>();
            ci.MockUser.IsActiveMail = isActiveMail;
            ServerApiInvoker.PostEmailRegisterStatus(ci.MockUser.Id, isActiveMail);
            var hand = new MatchHandler();
            return hand.HandleRequest(new UrlRequest { Url = context.PageUrl, HttpContext = context });
        }
    }
}
