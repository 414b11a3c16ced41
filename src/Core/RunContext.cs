/*
 * Runs an action script on a browser. The script is read from its repository at ModelLoad; Run
 * carries out each action in order, now or later on the browser's message loop, then calls the
 * callback. The format is the one ModelSet.Save writes:
 * <Actions><Action Name="Typing" XPath="/html[1]/body[1]/input[1]" Value="text" /></Actions>
 */
using System;
using System.Diagnostics;
using System.Xml.Linq;
using AutoRobo.Core.Actions;
using AutoRobo.Core.Models;

namespace AutoRobo.Core
{
    public interface IAppContext
    {
    }

    public class AsyncResult
    {
    }

    public class RunContext : IAppContext
    {
        readonly MyBrowser _browser;
        string _xmlAction;
        log4net.ILog logger = log4net.LogManager.GetLogger(typeof(RunContext));

        public RunContext(MyBrowser browser)
        {
            _browser = browser;
        }

        public void ModelLoad(IActionReadRepository repository)
        {
            _xmlAction = repository.Read().XmlAction;
        }

        public void Run(Action<AsyncResult> callback, bool async)
        {
            Action run = () =>
            {
                RunActions();
                if (callback != null)
                    callback(new AsyncResult());
            };
            if (async)
                _browser.BeginInvoke(run);
            else
                run();
        }

        void RunActions()
        {
            if (string.IsNullOrWhiteSpace(_xmlAction))
                return;
            foreach (var action in XElement.Parse(_xmlAction).Elements("Action"))
            {
                var name = (string)action.Attribute("Name");
                var xpath = (string)action.Attribute("XPath");
                var found = _browser.Select(xpath);
                if (found.Count == 0)
                {
                    logger.Warn(name + ": no element at " + xpath);
                    continue;
                }
                var element = found[0];
                if (name == ActionEnum.Typing.ToString() || name == ActionEnum.Select.ToString())
                    element.setAttribute("value", (string)action.Attribute("Value"), 0);
                else
                    element.click();
            }
        }
    }

    public static class Method<T>
    {
        /// <summary>Logs how long func took under the name and returns its result.</summary>
        public static T Watch(string name, Func<T> func)
        {
            var watch = Stopwatch.StartNew();
            var result = func();
            log4net.LogManager.GetLogger(typeof(Method<T>)).Info(name + ": " + watch.ElapsedMilliseconds + " ms");
            return result;
        }
    }
}
