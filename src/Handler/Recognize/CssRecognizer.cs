/*
 * Treats a script's Similarity text as a CSS selector and reports whether the current page has any
 * element it selects.
 */
using AutoRobo.WebApi.Entities;
using System.Text.RegularExpressions;
using AutoRobo.Core;
using WatiN.Core;

namespace AutoRobo.ClientLib.PageHooks.Handler.Recognize
{
    public class CssRecognizer : IRecognizer
    {
        private FakeHttpContext _context;

        protected log4net.ILog logger = log4net.LogManager.GetLogger(typeof(CssRecognizer));

        private bool ExistDom(string css)
        {
            return Context.Browser.Any(css);
        }

        public bool Recognize(ScriptObject so)
        {
            var cssStyle = Regex.Replace(so.Similarity, @"\s+", string.Empty);
            // After all whitespace is removed, a '#' with six hex digits and any rgb(...)
            // group are cut out, then every "@@@". For example, "a.b #ff0000" becomes "a.b".
            cssStyle = Regex.Replace(cssStyle, @"(#[0-9a-fA-F]{6}(?![\w-])|rgb\(.*?\))", string.Empty);
            cssStyle = cssStyle.Replace("@@@", string.Empty);
            logger.Info("css select >>" + cssStyle);
            return Context.Browser.Any(cssStyle);
        }

        public FakeHttpContext Context
        {
            get { return _context; }
            set { _context = value; }
        }
    }
}
