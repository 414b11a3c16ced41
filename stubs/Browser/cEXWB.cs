/*
 * Stand-in for the csExWB IE browser control: a page loaded from HTML under its URL, Navigate over
 * HTTP, the left-button event with a way for the host to raise a user's click, and a message loop
 * of posted calls that DoEvents carries out in order.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using HtmlAgilityPack;
using mshtml;

namespace csExWB
{
    public class HTMLMouseEventArgs : EventArgs
    {
        public IHTMLElement SrcElement { get; set; }
    }

    public class cEXWB
    {
        readonly Dictionary<HtmlNode, IHTMLElement> _elements = new Dictionary<HtmlNode, IHTMLElement>();
        readonly Queue<Action> _messages = new Queue<Action>();

        static cEXWB()
        {
            HtmlNode.ElementsFlags.Remove("form");
            HtmlNode.ElementsFlags.Remove("option");
        }

        public event EventHandler<HTMLMouseEventArgs> WBLButtonDown;

        public string LocationUrl { get; private set; }

        public HtmlDocument Document { get; private set; }

        public void LoadHtml(string html, string url)
        {
            Document = new HtmlDocument();
            Document.LoadHtml(html);
            LocationUrl = url;
            _elements.Clear();
        }

        public void Navigate(string url)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                LoadHtml(client.DownloadString(url), url);
        }

        public IHTMLDocument2 GetActiveDocument()
        {
            var body = Document.DocumentNode.SelectSingleNode("//body") ?? Document.DocumentNode;
            return new HTMLDocument { Body = Wrap(body) };
        }

        public IHTMLElement Wrap(HtmlNode node)
        {
            IHTMLElement element;
            if (!_elements.TryGetValue(node, out element))
                _elements[node] = element = new HTMLElementNode(node, this);
            return element;
        }

        public List<IHTMLElement> Select(string xpath)
        {
            var list = new List<IHTMLElement>();
            foreach (var node in Document.DocumentNode.SelectNodes(xpath) ?? (IEnumerable<HtmlNode>)new HtmlNode[0])
                list.Add(Wrap(node));
            return list;
        }

        /// <summary>A user's left click: the event is raised, then the element is clicked.</summary>
        public void RaiseClick(string xpath)
        {
            var element = Select(xpath)[0];
            if (WBLButtonDown != null)
                WBLButtonDown(this, new HTMLMouseEventArgs { SrcElement = element });
            element.click();
        }

        public void BeginInvoke(Action method)
        {
            _messages.Enqueue(method);
        }

        public void DoEvents()
        {
            while (_messages.Count > 0)
                _messages.Dequeue()();
        }
    }
}
