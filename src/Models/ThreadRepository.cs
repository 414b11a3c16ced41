/*
 * Reads from the server the action script of a model for one schema object, which MatchResultHandler
 * runs while it records.
 */
using AutoRobo.Core.Models;
using AutoRobo.WebApi;

namespace AutoRobo.ClientLib.PageHooks.Models
{
    public class ThreadRepository : IActionNameRepository, IActionReadRepository
    {
        string _modelId, _schemaObjectId;

        public ThreadRepository(string modelId, string scriptId, string schemaObjectId)
        {
            _modelId = modelId;
            _schemaObjectId = schemaObjectId;
        }

        public ActionXmlSet Read()
        {
            return new ActionXmlSet { XmlAction = ServerApiInvoker.GetModelScript(_modelId, _schemaObjectId) };
        }
    }
}
