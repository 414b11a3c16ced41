/*
 * Treats Similarity as a regular expression and matches when it occurs anywhere in the inner text
 * of the browser's active document body. The check runs inside Method<bool>.Watch under the name
 * KeywordRecognizer.
 */
using System.Text.RegularExpressions;
using AutoRobo.Core;
using AutoRobo.WebApi.Entities;
using csExWB;

namespace AutoRobo.ClientLib.PageHooks.Handler.Recognize
{
    public class KeywordRecognizer : IRecognizer
    {
        private FakeHttpContext _context;

        public bool Recognize(ScriptObject so)
        {
            return Method<bool>.Watch("KeywordRecognizer",
                () =>
                {
                    var browser = _context.CoreBrowser;
                    string currCont = browser.GetActiveDocument().body.innerText;
                    // A pattern such as "Sign in|Log in" matches if either phrase appears, since
                    // Similarity is used as a pattern and not escaped.
                    return new Regex(so.Similarity).IsMatch(currCont);
                });

        }

        public FakeHttpContext Context
        {
            get { return _context; }
            set { _context = value; }
        }
    }
}
