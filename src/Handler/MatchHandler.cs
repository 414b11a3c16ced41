/*
 * Looks up the scripts the server holds for the current page's domain and returns them as the
 * model of a DefaultView with Continue set to false. HandleRequest stores the request and its
 * context before matching, and Process reaches MatchScript only for the MatchResult and
 * MatchResultIfError events. MatchScript may drop one type-1 script when CheckIsPrivate answers
 * true for the mock user. SimilarityCompare tests a script against the live page through Recognizer
 * and needs context set by one of the two entry points.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.Expando;
using AutoRobo.ClientLib.PageHooks.Views;
using AutoRobo.WebApi;
using AutoRobo.WebApi.Entities;
using Newtonsoft.Json;
using Util;
using AutoRobo.Core;
using AutoRobo.ClientLib.PageHooks;
using mshtml;
using AutoRobo.ClientLib.PageHooks.Handler.Recognize;
using AutoRobo.ClientLib.PageHooks.Models;
using AutoRobo.ClientLib.PageServices;

namespace AutoRobo.ClientLib.PageHooks.Handler
{
    public class MatchHandler : IRequestHandler, IRequestProcessor
    {
        protected FakeHttpContext context;
        public virtual ICustomIdentity Identity { get { return ServiceLocator.Instance.GetService<ICustomIdentity>(); } }

        protected log4net.ILog logger = log4net.LogManager.GetLogger(typeof(MatchHandler));
        IRequest _Req;
        public IResult HandleRequest(IRequest req)
        {
            _Req = req;
            // SimilarityCompare hands context to the recognizers, so it is set here before any
            // matching.
            context = req.HttpContext;
            return MatchScript(req.Url);
        }

        private IResult MatchScript(string url)
        {
            var allScripts = new List<ScriptObject>(GetWebSiteList(url));
            foreach (var script in allScripts)
            {
                // Only scripts whose ScriptType converts to 1 are checked with the server. The
                // break after Remove ends the loop, because continuing a foreach over a List after
                // changing it throws InvalidOperationException, so at most one script is removed
                // per call.
                if (Convert.ToInt16(script.ScriptType) == 1)
                {
                    if (Identity.MockUser != null && CheckIsPrivate(script.WebSiteId, Identity.MockUser.Id))
                    {
                        allScripts.Remove(script);
                        break;
                    }
                }
            }

            var view = new DefaultView();
            view.Model = allScripts;
            view.Continue = false;
            return view;
        }


        private bool CheckIsPrivate(string wid,string uid)
        {
            var webDomain = ServerApiInvoker.Domain;
            var url = webDomain + string.Format("api/websites/{0}/Incongruity?accessUserId={1}",wid, Identity.MockUser.Id);
            return Util.HttpRequestWapper.GetBoolean(url, Identity.Ticket);
        }

        private List<ScriptObject> GetWebSiteList(string url)
        {
            // Only the value returned by GetDomain is used as the lookup key and passed to the
            // server query, not the full page URL.
            url = Util.StringHelper.GetDomain(url);
            return System.Web.Caching.CacheExtensions.Data(url, () => ServerApiInvoker.GetScriptObjectByUrl(url));
        }

        public IResult Process(FakeHttpContext context, IExpando expando)
        {
            this.context = context;
            var eventStr = expando.GetString("EventType");
            logger.Info("use " + eventStr);

            logger.Info("ShowScriptResult :::" + expando.GetString("ShowScriptResult"));            

            // Any other event gives an EmptyResult without contacting the server.
            if (eventStr == "MatchResult" || eventStr == "MatchResultIfError" )
            {
                return MatchScript(context.PageUrl);
            }
            return new EmptyResult();
        }

        private List<ScriptObject> Filter(List<ScriptObject> dto)
        {
            if (dto == null)
            {
                return null;
            }
            DateTime s = DateTime.Now;
            var l = new List<ScriptObject>();
            bool isMatch;
            foreach (var webSiteScriptObject in dto)
            {
                // A script is kept only when its recognizer finds it on the page; a null input
                // gives null and an empty one gives an empty list.
                isMatch = SimilarityCompare(webSiteScriptObject);
                if (isMatch)
                {
                    l.Add(webSiteScriptObject);
                }
            }
            logger.Info("用时：" + (DateTime.Now.Subtract(s).TotalMilliseconds));
            return l;
        }

        public bool SimilarityCompare(ScriptObject so)
        {
            bool isMatch;
            // PageRecognize is converted to a short and cast to PageRecognizeEnum, which picks the
            // recognizer. Any exception from creating or running it is logged and counts as no
            // match.
            var recognizeType = (PageRecognizeEnum)Convert.ToInt16(so.PageRecognize);
            try
            {
                var recognizer = Recognizer.Create(context, recognizeType);
                isMatch = recognizer.Recognize(so);
            }
            catch (Exception ex)
            {
                logger.Fatal(ex);
                return false;
            }
            return isMatch;
        }
    }
}
