/*
 * Tells whether the page in Context is the one a script was written for.
 */
using AutoRobo.WebApi.Entities;

namespace AutoRobo.ClientLib.PageHooks.Handler.Recognize
{
    public interface IRecognizer
    {
        FakeHttpContext Context { get; set; }
        bool Recognize(ScriptObject so);
    }
}
