/*
 * Does the host's part for the page hooks: loads a page file into the browser under a URL,
 * registers the signed-in identity, builds the event object from Key=Value arguments, calls the
 * named handler, raises the user's clicks, runs the browser's message loop and prints the result
 * and the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AutoRobo.ClientLib.PageHooks;
using AutoRobo.ClientLib.PageHooks.Handler;
using AutoRobo.ClientLib.PageHooks.ProtocolItems;
using AutoRobo.ClientLib.PageServices;
using AutoRobo.Core;
using AutoRobo.WebApi.Entities;
using Newtonsoft.Json;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// The browser control and the mshtml elements are COM objects, so Main runs in a
        /// single-threaded apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // The first three arguments are fixed: the mode or handler name, the page file and the
            // URL. With fewer than three, Main prints the usage and returns 2.
            if (args.Length < 3)
            {
                Console.Error.WriteLine("Usage: Example.exe <Handler|SimilarityCompare|Values> <page.html> <url> [Key=Value]... [--click xpath]... [--no-mock-user]");
                return 2;
            }
            var expando = new Expando();
            var keys = new List<string>();
            var clicks = new List<string>();
            var withMockUser = true;
            // Options start at index 3. "--click" takes the next argument as an XPath, and the
            // loop skips past it.
            for (var i = 3; i < args.Length; i++)
            {
                if (args[i] == "--click")
                    clicks.Add(args[++i]);
                else if (args[i] == "--no-mock-user")
                    withMockUser = false;
                else
                {
                    // Each argument is split only at its first '=', so "Note=a=b" stores "a=b"
                    // under "Note".
                    var pair = args[i].Split(new[] { '=' }, 2);
                    expando.SetProperty(pair[0], pair[1]);
                    // keys keeps the order given and any repeats. A repeated key overwrites its
                    // value in expando but is listed twice in Values mode.
                    keys.Add(pair[0]);
                }
            }
            // The identity is registered before any handler runs, because ServerApiInvoker takes
            // the ticket from ServiceLocator.
            ServiceLocator.Instance.Register<ICustomIdentity>(new SignInIdentity(withMockUser));
            var context = Open(File.ReadAllText(args[1]), args[2]);
            // Values mode reads back each given key, plus a key named "Missing" that no argument
            // set. Try prints "(not one)" where a read throws FormatException.
            if (args[0] == "Values")
            {
                foreach (var key in keys.Concat(new[] { "Missing" }))
                    Console.WriteLine(key + ": Contain=" + expando.Contain(key) + " GetString=" + expando.GetString(key) + " GetInt=" + Try(() => expando.GetInt(key))
                        + " GetBoolean=" + Try(() => expando.GetBoolean(key)) + " GetDate=" + Try(() => expando.GetDate(key).ToString("yyyy-MM-dd")));
                return 0;
            }
            var result = Call(args[0], context, expando);
            // Clicks are raised only after the handler returns. DoEvents then pumps the message
            // loop, so work queued with BeginInvoke, such as an async RunContext.Run, runs before
            // the output is printed.
            foreach (var xpath in clicks)
                context.CoreBrowser.RaiseClick(xpath);
            context.CoreBrowser.DoEvents();
            // An IResult prints its type, Continue and Model as JSON. Any other result, such as
            // the one SimilarityCompare returns, prints after "Match: ".
            var view = result as IResult;
            if (view == null)
                Console.WriteLine("Match: " + result);
            else
                Console.WriteLine("Result: " + view.GetType().Name + "\nContinue: " + view.Continue + "\nModel: " + JsonConvert.SerializeObject(view.Model));
            Console.WriteLine("Url: " + context.PageUrl + "\nForm: " + FormValues(context));
            return 0;
        }

        static string Try<T>(Func<T> read)
        {
            // Only FormatException is caught, and any other exception propagates.
            try { return read().ToString(); }
            catch (FormatException) { return "(not one)"; }
        }

        public static FakeHttpContext Open(string html, string url)
        {
            var browser = new MyBrowser();
            browser.LoadHtml(html, url);
            return new FakeHttpContext(browser);
        }

        /// <summary>HandleRequest for a page load, Process for an event (EventType) or a handler without HandleRequest.</summary>
        public static object Call(string handlerName, FakeHttpContext context, Expando expando)
        {
            // The handler first processes the event object. Its properties are then serialized to
            // JSON and read back as a ScriptObject, so arguments named like ScriptObject's
            // properties fill it and other names are dropped. For example, Similarity=0.8 sets
            // Similarity to the string "0.8".
            if (handlerName == "SimilarityCompare")
            {
                var handler = new MatchHandler();
                handler.Process(context, expando);
                var values = expando.GetProperties(0).ToDictionary(p => p.Name, p => p.GetValue(expando, null));
                return handler.SimilarityCompare(JsonConvert.DeserializeObject<ScriptObject>(JsonConvert.SerializeObject(values)));
            }
            // The handler name is resolved as a type in MatchHandler's namespace and assembly.
            // With throwOnError set to true, an unknown name throws, and the type needs a public
            // parameterless constructor.
            var instance = Activator.CreateInstance(typeof(MatchHandler).Assembly.GetType(typeof(MatchHandler).Namespace + "." + handlerName, true));
            var requestHandler = instance as IRequestHandler;
            // HandleRequest is used when the instance is a request handler and is either not a
            // processor or has no EventType. Otherwise Process is used, and an instance that is
            // neither throws InvalidCastException. For example, a class that implements both,
            // given EventType=click, goes to Process.
            if (requestHandler != null && (!(instance is IRequestProcessor) || !expando.Contain("EventType")))
                return requestHandler.HandleRequest(new UrlRequest { Url = context.PageUrl, HttpContext = context });
            return ((IRequestProcessor)instance).Process(context, expando);
        }

        /// <summary>The named inputs and selects as "name=value", separated by spaces.</summary>
        public static string FormValues(FakeHttpContext context)
        {
            // Inputs are listed before selects, and unnamed elements are skipped.
            return string.Join(" ", context.Browser.GetElementsByTag("input").Concat(context.Browser.GetElementsByTag("select"))
                .Where(e => e.getAttribute("name", 0) != null)
                .Select(e => e.getAttribute("name", 0) + "=" + e.getAttribute("value", 0)));
        }
    }
}
