/*
 * Action scripts and their repositories. ModelSet collects actions on page elements and saves
 * them as the action XML that RunContext runs.
 */
using System.Xml.Linq;
using AutoRobo.Core.Actions;

namespace AutoRobo.Core.Models
{
    public class ActionXmlSet
    {
        public string XmlAction { get; set; }
    }

    public interface IActionNameRepository
    {
    }

    public interface IActionReadRepository
    {
        ActionXmlSet Read();
    }

    public interface IActionWriteRepository
    {
        void Write(string actionxml);
    }

    public class ModelSet
    {
        readonly IActionWriteRepository _repository;
        readonly XElement _actions = new XElement("Actions");

        public ModelSet(IActionWriteRepository repository, IAppContext context)
        {
            _repository = repository;
        }

        /// <summary>
        /// Adds one action on the parameter's element; Typing and Select keep the element's value
        /// as it is now.
        /// </summary>
        public void AddAction(IAppContext context, string actionName, object parameter)
        {
            var element = ((ActionElementParameter)parameter).Element;
            var action = new XElement("Action", new XAttribute("Name", actionName), new XAttribute("XPath", XPathFinder.GetXPath(element)));
            if (actionName == ActionEnum.Typing.ToString() || actionName == ActionEnum.Select.ToString())
                action.Add(new XAttribute("Value", element.getAttribute("value", 0) ?? string.Empty));
            _actions.Add(action);
        }

        public void Save()
        {
            _repository.Write(_actions.ToString(SaveOptions.DisableFormatting));
        }
    }
}
