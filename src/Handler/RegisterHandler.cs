/*
 * Runs the page's account registration script and then reports the outcome to the server.
 * RegisterHandler turns tracing off, runs the register-type scripts that ScriptRepository reads
 * for the page URL, and returns RegisterResultView carrying the MatchScript JSON.
 * RegisterResultHandler posts the website, mock user, script and specified value to
 * api/RegisterAccountMatch, turns tracing back on and rematches scripts for the page.
 */
using System.Runtime.InteropServices.Expando;
using AutoRobo.ClientLib.PageHooks.Models;
using AutoRobo.ClientLib.PageHooks.ProtocolItems;
using log4net;
using AutoRobo.ClientLib.PageHooks.Views;
using AutoRobo.WebApi;
using Newtonsoft.Json;
using Util;
using WatiN.Core;
using System.Collections.Generic;
using AutoRobo.WebApi.Entities;
using AutoRobo.ClientLib.PageServices;
using AutoRobo.Core;

namespace AutoRobo.ClientLib.PageHooks.Handler
{
    public class RegisterHandler : IRequestProcessor
    {
        public virtual ICustomIdentity Identity { get { return ServiceLocator.Instance.GetService<ICustomIdentity>(); } }

        ILog log = LogManager.GetLogger("RegisterHandler");
        FakeHttpContext _context;
        public IResult Process(FakeHttpContext context, IExpando expando)
        {
            _context = context;
            // In this code, RegisterResultHandler is the handler that sets EnableTracing back to
            // true after registration.
            context.EnableTracing = false;
            var repository = new ScriptRepository(context.PageUrl);
            repository.ReadScriptType = ScriptTypeEnum.Register;
            var runContext = new RunContext(context.CoreBrowser);
            runContext.ModelLoad(repository);
            runContext.Run(null, true);
            return new RegisterResultView { Model = expando.GetString("MatchScript") };
        }
    }

    public class RegisterResultHandler : IRequestProcessor
    {
        public virtual ICustomIdentity Identity { get { return ServiceLocator.Instance.GetService<ICustomIdentity>(); } }
        public IResult Process(FakeHttpContext context, IExpando expando)
        {
            var regResult = expando.GetString("MatchScript");
            var specifyValue = expando.GetString("SpecifyValue");
            // MatchScript is expected to hold ScriptObject JSON; its WebSiteId and Id become the
            // WebsiteId and ScriptId form fields below.
            var dto = JsonConvert.DeserializeObject<ScriptObject>(regResult);            

            var url = ServerApiInvoker.Domain + "api/RegisterAccountMatch";
            var data = new Dictionary<string, string>();
            data.Add("WebsiteId", dto.WebSiteId);
            data.Add("UserId", Identity.MockUser.Id);
            data.Add("ScriptId", dto.Id);
            data.Add("SpecifyValue", specifyValue);
            HttpRequestWapper.Post_Data(url, data,Identity.Ticket);
            context.EnableTracing = true;
            var hand = new MatchHandler();
            return hand.HandleRequest(new UrlRequest { Url = context.PageUrl, HttpContext = context });
        }
    }
}
