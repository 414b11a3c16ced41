/*
 * Records a user's page actions for a matched script and replays what the server has stored for
 * it. Process reads the matched script from the MatchScript JSON and settles a schema object: "-1"
 * when the script has no model, otherwise the choice from the SchemaObjectSelect dialog. It then
 * calls Record, which hooks left clicks on the browser and runs the model. Clicked elements
 * collect in _elementList until an element whose position attribute is "end" is clicked, which
 * turns them into actions saved through CustomScriptWriteRepository. When the run finishes,
 * RecordEnd removes the hook and replays the stored record mark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.Expando;
using AutoRobo.Core;
using AutoRobo.Core.Actions;
using AutoRobo.Core.Models;
using AutoRobo.WebApi;
using AutoRobo.WebApi.Entities;
using csExWB;
using Newtonsoft.Json;
using mshtml;
using AutoRobo.ClientLib.PageHooks.Handler.Recognize;
using System.Windows.Forms;
using AutoRobo.ClientLib.PageHooks.Views;
using AutoRobo.ClientLib.PageHooks.Models;
using AutoRobo.ClientLib.PageServices;

namespace AutoRobo.ClientLib.PageHooks.Handler
{
    public class MatchResultHandler : IRequestProcessor
    {
        private MyBrowser _browser;
        /// <summary>
        /// Holds the elements clicked since the last save. Record empties it when a recording starts,
        /// and RecordProcessor after a save.
        /// </summary>
        private List<IHTMLElement> _elementList = new List<IHTMLElement>();
        private string _memberScriptId;

        public virtual ICustomIdentity Identity { get { return ServiceLocator.Instance.GetService<ICustomIdentity>(); } }

        protected log4net.ILog logger = log4net.LogManager.GetLogger(typeof(MatchResultHandler));

        public IResult Process(FakeHttpContext context, IExpando expando)
        {
            _browser = context.CoreBrowser;
            var matchMemberResult = JsonConvert.DeserializeObject<ScriptObject>(expando.GetString("MatchScript"));
            _memberScriptId = matchMemberResult.Id;
            var modelId = matchMemberResult.ModelId;
            // A script with no model, or with model "-1", skips the schema choice and starts
            // recording at once with schema object "-1".
            if (string.IsNullOrEmpty(matchMemberResult.ModelId) || modelId == "-1")
            {
                Record(modelId, _memberScriptId, "-1");
                return new EmptyResult();
            }

            var sl = ServerApiInvoker.Get_schema_objects(Identity.UserId, _memberScriptId);
            // When there are no schema objects for this user and script, the model page opens in a
            // new window instead of recording.
            if (sl.Count == 0)
            {
                context.GoTo(Util.StringHelper.Domain + "/api/model/" + modelId, "_blank");
                return new EmptyResult();
            }
            var frm = new SchemaObjectSelect(modelId, sl);
            frm.Context = context;
            string schemaObjectId = "-1";
            // Closing the dialog without OK leaves schemaObjectId at "-1", which ends processing
            // just below.
            if (frm.ShowDialog() == DialogResult.OK)
            {
                schemaObjectId = frm.SchemaObjectId;
            }
            frm.Dispose();
            if (schemaObjectId == "-1")
            {
                return new EmptyResult();
            }

            // The bound-account check comes after the dialog, so the user sees the selection
            // before the message box appears.
            if (Identity.MockUser == null)
            {
                MessageBox.Show("请先绑定帐户");
                return new EmptyResult();
            }

            Record(modelId, _memberScriptId, schemaObjectId);


            return new EmptyResult();
        }

        private void Record(string modelId,string memberScriptId,string schemaObjectId)
        {
            _elementList.Clear();
            // Removing the handler before adding it keeps a single subscription even when Record
            // runs again on the same browser; removing a handler that is not attached does
            // nothing.
            _browser.WBLButtonDown -= browser_WBLButtonDown;
            _browser.WBLButtonDown += browser_WBLButtonDown;
            var rep = new ThreadRepository(modelId, memberScriptId, schemaObjectId);
            var ctx =  new RunContext(_browser);
            ctx.ModelLoad(rep);
            // RecordEnd is the completion callback, so the click hook stays active for the whole
            // model run.
            ctx.Run(RecordEnd, true);
        }

        void RecordEnd(AsyncResult r)
        {
            _browser.WBLButtonDown -= browser_WBLButtonDown;
            var actionstr = ServerApiInvoker.Get_record_mark(Identity.UserId,_memberScriptId);
            if (!string.IsNullOrEmpty(actionstr))
            {
                // Only mark strings longer than ten characters are replayed; shorter non-empty
                // strings are ignored.
                if (actionstr.Length > 10)
                {
                    var listRepository = new LocalScriptRepository(actionstr);
                    var ctx = new RunContext(_browser);
                    ctx.ModelLoad(listRepository);
                    ctx.Run(null, true);
                }
            }
        }
        void browser_WBLButtonDown(object sender, HTMLMouseEventArgs e)
        {
            var element = e.SrcElement;
            var pos = element.getAttribute("position", 0);
            if(pos != null)
            {
                // The end marker itself is never added to the list. Without a script id the
                // collected elements stay where they are until a later end click.
                if (pos.ToString() == "end")
                {
                    if (!string.IsNullOrEmpty(_memberScriptId))
                        RecordProcessor(new RunContext(_browser), _elementList);
                    return;
                }
            }
            // Repeated clicks on the same element add it only once, so each element gives at most
            // one action.
            if (!_elementList.Contains(element))
            {
                _elementList.Add(element);
            }
        }

        void RecordProcessor(IAppContext context, List<IHTMLElement> elementList)
        {
            if (elementList.Count == 0)
            {
                return;
            }
            var actionXmlSet = new ModelSet(new CustomScriptWriteRepository(Identity.UserId, _memberScriptId), context);
            foreach (var pElement in elementList)
            {
                var ty = ActionElementBase.TagStringToElementType(pElement);
                // A button becomes a click, a select a select by value, an input typing with
                // XPathFinder off, and a link a double click. Any other element type is skipped
                // with no action.
                switch (ty)
                {
                    case ElementTypes.Button:
                        actionXmlSet.AddAction(context, ActionEnum.Click.ToString(), new ActionClickParameter { Element = pElement });
                        break;
                    case ElementTypes.Select:
                        actionXmlSet.AddAction(context, ActionEnum.Select.ToString(), new SelectParameter { ByValue = true, Element = pElement });
                        break;
                    case ElementTypes.Input:
                        actionXmlSet.AddAction(context, ActionEnum.Typing.ToString(), new ActionTypingParameter { Element = pElement, XPathFinder = false });
                        break;
                    case ElementTypes.A:
                        actionXmlSet.AddAction(context, ActionEnum.DblClick.ToString(), new ActionClickParameter { Element = pElement });
                        break;
                }
            }
            // The list is cleared before saving so the next recording starts empty. The set was
            // built over a CustomScriptWriteRepository, whose Write posts the action XML with
            // PostRecordMark.
            elementList.Clear();
            actionXmlSet.Save();
        }
    }
}
