/*
 * Stand-in for WatiN's browser over the csExWB control: reads the page the control holds. CSS
 * selection is handed on to AngleSharp, XPath to HtmlAgilityPack.
 */
using System.Collections.Generic;
using System.Linq;
using AngleSharp.Html.Parser;
using csExWB;
using mshtml;

namespace WatiN.Core
{
    public class Browser
    {
        readonly cEXWB _browser;

        public Browser(cEXWB browser)
        {
            _browser = browser;
        }

        public bool Any(string css)
        {
            return new HtmlParser().ParseDocument(_browser.Document.DocumentNode.OuterHtml).QuerySelector(css) != null;
        }

        public List<IHTMLElement> GetElementsByXPath(string xpath)
        {
            return _browser.Select(xpath);
        }

        public List<IHTMLElement> GetElementsByTag(string tag)
        {
            return _browser.Document.DocumentNode.Descendants(tag).Select(_browser.Wrap).ToList();
        }
    }
}
