/*
 * Holds an action script string from its caller and returns it unchanged as the XmlAction of a new
 * ActionXmlSet on each Read.
 */
using AutoRobo.Core.Models;

namespace AutoRobo.ClientLib.PageHooks.Models
{
    public class LocalScriptRepository : IActionNameRepository, IActionReadRepository
    {
        string _script;
        public LocalScriptRepository(string script)
        {
            _script = script;
        }

        public ActionXmlSet Read()
        {
            return new ActionXmlSet{ XmlAction = _script};
        }
    }
}
