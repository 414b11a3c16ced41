/*
 * Matches a page when at least one of the XPath expressions in the script's Similarity text,
 * separated by '|', finds an element in the current browser.
 */
using System;
using System.Linq;
using AutoRobo.WebApi.Entities;
using WatiN.Core;

namespace AutoRobo.ClientLib.PageHooks.Handler.Recognize
{
    public class XPathRecognizer : IRecognizer
    {
        private FakeHttpContext _context;

        protected log4net.ILog logger = log4net.LogManager.GetLogger(typeof(XPathRecognizer));

        public bool Recognize(ScriptObject so)
        {
            var isPass = false;
            var xpaths = so.Similarity.Split("|".ToArray());
            foreach (var xpath in xpaths)
            {
                // Empty entries, such as the one after a trailing '|', are skipped. The loop stops
                // at the first XPath that finds anything, and all misses or no entries give false.
                if (!string.IsNullOrEmpty(xpath))
                {
                    logger.Info("check xpath>> " + xpath);
                    var elecollect = Context.Browser.GetElementsByXPath(xpath);
                    isPass = elecollect.Count > 0;
                    if (isPass)
                        break;
                }
            }


            return isPass;
        }

        public FakeHttpContext Context
        {
            get { return _context; }
            set { _context = value; }
        }
    }
}
