/*
 * The calls the page hooks make to the client's web API server, with the signed-in user's ticket.
 */
using System.Collections.Generic;
using System.Linq;
using AutoRobo.ClientLib.PageServices;
using AutoRobo.WebApi.Entities;
using Newtonsoft.Json;
using Util;

namespace AutoRobo.WebApi
{
    public static class ServerApiInvoker
    {
        /// <summary>The server's address with a trailing slash.</summary>
        public static string Domain { get { return StringHelper.Domain + "/"; } }

        static string Ticket
        {
            get
            {
                var identity = ServiceLocator.Instance.GetService<ICustomIdentity>();
                return identity == null ? string.Empty : identity.Ticket;
            }
        }

        static string Get(string format, params object[] args)
        {
            var query = args.Select(a => System.Uri.EscapeDataString(a == null ? string.Empty : a.ToString())).ToArray();
            return HttpRequestWapper.GetData(Domain + string.Format(format, query), Ticket);
        }

        static void Post(string path, Dictionary<string, string> data)
        {
            HttpRequestWapper.Post_Data(Domain + path, data, Ticket);
        }

        public static List<ScriptObject> GetScriptObjectByUrl(string domain)
        {
            return JsonConvert.DeserializeObject<List<ScriptObject>>(Get("api/scripts?Domain={0}", domain));
        }

        public static List<SchemaObject> Get_schema_objects(string userId, string scriptId)
        {
            return JsonConvert.DeserializeObject<List<SchemaObject>>(Get("api/schemaobjects?userId={0}&scriptId={1}", userId, scriptId));
        }

        /// <summary>The action XML of the last record mark posted for the user and script.</summary>
        public static string Get_record_mark(string userId, string scriptId)
        {
            var marks = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(Get("api/RecordMark?UserId={0}&ScriptId={1}", userId, scriptId));
            return marks.Count == 0 ? null : marks.Last()["ActionXml"];
        }

        public static void PostRecordMark(string userId, string scriptId, string actionXml)
        {
            Post("api/RecordMark", new Dictionary<string, string> { { "UserId", userId }, { "ScriptId", scriptId }, { "ActionXml", actionXml } });
        }

        public static void PostEmailRegisterStatus(string userId, bool isActiveMail)
        {
            Post("api/EmailRegisterStatue", new Dictionary<string, string> { { "UserId", userId }, { "IsActiveMail", isActiveMail.ToString() } });
        }

        /// <summary>The action XML of a model's script for one schema object.</summary>
        public static string GetModelScript(string modelId, string schemaObjectId)
        {
            return Get("api/model/{0}/script?schemaObjectId={1}", modelId, schemaObjectId);
        }

        /// <summary>The action XML of a domain's scripts of one type.</summary>
        public static string GetScriptActions(string domain, int scriptType)
        {
            return Get("api/scripts/actions?Domain={0}&ScriptType={1}", domain, scriptType);
        }
    }
}
