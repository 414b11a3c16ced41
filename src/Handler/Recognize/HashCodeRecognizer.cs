/*
 * Matches a page when the XPath hash of any input element appears in the script's Similarity text,
 * which holds hash strings separated by '|'.
 */
using System.Collections.Generic;
using System.Linq;
using AutoRobo.Core.Actions;
using AutoRobo.WebApi.Entities;
using WatiN.Core;

namespace AutoRobo.ClientLib.PageHooks.Handler.Recognize
{
    public class HashCodeRecognizer : IRecognizer
    {
        private FakeHttpContext _context;

        protected log4net.ILog logger = log4net.LogManager.GetLogger(typeof(HashCodeRecognizer));

        public bool Recognize(ScriptObject so)
        {
            var stringLst = so.Similarity.Split("|".ToArray());

            var elements = Context.Browser.GetElementsByTag("input");
            var hashCodeLst = new List<string>();
            foreach (var element in elements)
            {
                var xpath = XPathFinder.GetXPath(element);
                // Each hash is the XPath string's GetHashCode written as decimal text, so a
                // Similarity of "12|-345" matches when any input's XPath hashes to 12 or -345.
                hashCodeLst.Add(xpath.GetHashCode().ToString());
            }
            return stringLst.Intersect(hashCodeLst).Count() > 0;
        }

        public FakeHttpContext Context
        {
            get { return _context; }
            set { _context = value; }
        }
    }
}
