/*
 * The page a handler works on: the client's browser, a WatiN browser over the same page for the
 * recognizers, and the windows that GoTo opened.
 */
using System.Collections.Generic;
using AutoRobo.Core;

namespace AutoRobo.ClientLib.PageHooks
{
    public class FakeHttpContext
    {
        public FakeHttpContext(MyBrowser browser)
        {
            CoreBrowser = browser;
        }

        public MyBrowser CoreBrowser { get; private set; }

        public WatiN.Core.Browser Browser { get { return new WatiN.Core.Browser(CoreBrowser); } }

        public string PageUrl { get { return CoreBrowser.LocationUrl; } }

        public bool EnableTracing { get; set; } = true;

        public List<MyBrowser> Windows { get; } = new List<MyBrowser>();

        public void GoTo(string url, string target)
        {
            var browser = CoreBrowser;
            if (target == "_blank")
            {
                browser = new MyBrowser();
                Windows.Add(browser);
            }
            browser.Navigate(url);
        }
    }

    public enum PageRecognizeEnum
    {
        Keyword = 1,
        CssStyle = 2,
        XPath = 3,
        HashCode = 4
    }

    public enum ScriptTypeEnum
    {
        Member = 1,
        Register = 2
    }
}
