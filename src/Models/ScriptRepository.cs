/*
 * Reads from the server the action scripts of ReadScriptType for the domain of a page.
 */
using AutoRobo.Core.Models;
using AutoRobo.WebApi;

namespace AutoRobo.ClientLib.PageHooks.Models
{
    public class ScriptRepository : IActionNameRepository, IActionReadRepository
    {
        string _url;

        public ScriptRepository(string url)
        {
            _url = url;
        }

        public ScriptTypeEnum ReadScriptType { get; set; }

        public ActionXmlSet Read()
        {
            return new ActionXmlSet { XmlAction = ServerApiInvoker.GetScriptActions(Util.StringHelper.GetDomain(_url), (int)ReadScriptType) };
        }
    }
}
