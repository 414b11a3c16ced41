/*
 * Stand-in for the mshtml COM interfaces of the IE browser control: only the members the page
 * hooks call, over HtmlAgilityPack nodes. One HTMLElementNode exists per node of a loaded page.
 */
using System.Collections;
using System.Linq;
using HtmlAgilityPack;

namespace mshtml
{
    public interface IHTMLElement
    {
        string tagName { get; }
        IHTMLElement parentElement { get; }
        IHTMLElementCollection children { get; }
        string innerText { get; }
        object getAttribute(string strAttributeName, int lFlags);
        void setAttribute(string strAttributeName, object AttributeValue, int lFlags);
        void click();
    }

    public interface IHTMLElementCollection : IEnumerable
    {
    }

    public interface IHTMLDocument2
    {
        IHTMLElement body { get; }
    }

    public class HTMLElementNode : IHTMLElement
    {
        readonly HtmlNode _node;
        readonly csExWB.cEXWB _browser;

        internal HTMLElementNode(HtmlNode node, csExWB.cEXWB browser)
        {
            _node = node;
            _browser = browser;
        }

        class Collection : IHTMLElementCollection
        {
            public IEnumerable Items;
            public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
        }

        public string tagName { get { return _node.Name.ToUpperInvariant(); } }

        public IHTMLElement parentElement
        {
            get { return _node.ParentNode == null || _node.ParentNode.NodeType != HtmlNodeType.Element ? null : _browser.Wrap(_node.ParentNode); }
        }

        public IHTMLElementCollection children
        {
            get { return new Collection { Items = _node.ChildNodes.Where(n => n.NodeType == HtmlNodeType.Element).Select(_browser.Wrap).ToList() }; }
        }

        public string innerText { get { return HtmlEntity.DeEntitize(_node.InnerText); } }

        HtmlNode[] Options { get { return _node.Descendants("option").ToArray(); } }

        static string OptionValue(HtmlNode option)
        {
            return option.GetAttributeValue("value", option.InnerText.Trim());
        }

        public object getAttribute(string strAttributeName, int lFlags)
        {
            if (_node.Name == "select" && strAttributeName == "value")
            {
                var chosen = Options.FirstOrDefault(o => o.Attributes["selected"] != null) ?? Options.FirstOrDefault();
                return chosen == null ? null : OptionValue(chosen);
            }
            var attribute = _node.Attributes[strAttributeName];
            return attribute == null ? null : HtmlEntity.DeEntitize(attribute.Value);
        }

        public void setAttribute(string strAttributeName, object AttributeValue, int lFlags)
        {
            if (_node.Name == "select" && strAttributeName == "value")
            {
                foreach (var option in Options)
                {
                    option.Attributes.Remove("selected");
                    if (OptionValue(option) == (string)AttributeValue)
                        option.SetAttributeValue("selected", "selected");
                }
                return;
            }
            _node.SetAttributeValue(strAttributeName, (string)AttributeValue);
        }

        /// <summary>
        /// This stub's click only follows an anchor's href by navigating the browser. Unlike
        /// mshtml, it fires no onclick handler and takes no other default action, such as
        /// submitting a form.
        /// </summary>
        public void click()
        {
            var href = _node.Name == "a" ? _node.GetAttributeValue("href", null) : null;
            if (href != null)
                _browser.Navigate(new System.Uri(new System.Uri(_browser.LocationUrl), href).ToString());
        }
    }

    public class HTMLDocument : IHTMLDocument2
    {
        internal IHTMLElement Body;
        public IHTMLElement body { get { return Body; } }
    }
}
