/*
 * What the server answers: a script of a website, and a schema object of a model.
 */
namespace AutoRobo.WebApi.Entities
{
    public class ScriptObject
    {
        public string Id { get; set; }
        public string WebSiteId { get; set; }
        public string ScriptType { get; set; }
        public string PageRecognize { get; set; }
        public string Similarity { get; set; }
        public string ModelId { get; set; }
    }

    public class SchemaObject
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
