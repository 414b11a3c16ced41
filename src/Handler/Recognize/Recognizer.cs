/*
 * Builds the page recognizer for a PageRecognizeEnum value (Keyword, CssStyle, XPath or HashCode)
 * and gives it the context it reads the page from. MatchHandler.SimilarityCompare calls this inside
 * a try block, so an exception raised here is logged there and treated as no match.
 */
using AutoRobo.ClientLib.PageHooks.Models;
using System;

namespace AutoRobo.ClientLib.PageHooks.Handler.Recognize
{
    public class Recognizer
    {
        public static IRecognizer Create(FakeHttpContext context, PageRecognizeEnum pr)
        {
            IRecognizer recognizer = null;
            switch (pr)
            {
                case PageRecognizeEnum.Keyword:
                    recognizer = new KeywordRecognizer();
                    break;
                case PageRecognizeEnum.CssStyle:
                    recognizer = new CssRecognizer();
                    break;
                case PageRecognizeEnum.XPath:
                    recognizer = new XPathRecognizer();
                    break;
                case PageRecognizeEnum.HashCode:
                    recognizer = new HashCodeRecognizer();
                    break;
            }
            recognizer.Context = context;
            return recognizer;
        }
    }
}
