/*
 * The kinds of page elements and actions a recording is made of, the parameters of each action,
 * and the XPath that finds an element again.
 */
using mshtml;

namespace AutoRobo.Core.Actions
{
    public enum ElementTypes
    {
        Other,
        Button,
        Select,
        Input,
        A
    }

    /// <summary>
    /// ModelSet and RunContext compare action names through ToString, so renaming a member changes
    /// the stored XML and stops older scripts from matching.
    /// </summary>
    public enum ActionEnum
    {
        Click,
        Select,
        Typing,
        DblClick
    }

    public abstract class ActionElementParameter
    {
        /// <summary>
        /// ModelSet.AddAction casts its parameter to this type and records this element's path.
        /// </summary>
        public IHTMLElement Element { get; set; }
    }

    public class ActionClickParameter : ActionElementParameter { }

    public class SelectParameter : ActionElementParameter
    {
        public bool ByValue { get; set; }
    }

    public class ActionTypingParameter : ActionElementParameter
    {
        public bool XPathFinder { get; set; }
    }

    public static class ActionElementBase
    {
        public static ElementTypes TagStringToElementType(IHTMLElement element)
        {
            // Tag names are compared case-insensitively. An input whose type is submit or button
            // counts as a Button. A missing type is read as empty, so it counts as an Input; for
            // example, <input type="SUBMIT"> gives Button.
            switch (element.tagName.ToLowerInvariant())
            {
                case "button":
                    return ElementTypes.Button;
                case "input":
                    var type = (element.getAttribute("type", 0) ?? string.Empty).ToString().ToLowerInvariant();
                    return type == "submit" || type == "button" ? ElementTypes.Button : ElementTypes.Input;
                case "select":
                    return ElementTypes.Select;
                case "a":
                    return ElementTypes.A;
            }
            return ElementTypes.Other;
        }
    }

    public static class XPathFinder
    {
        /// <summary>The element's path from html, each step indexed among same-tag siblings.</summary>
        public static string GetXPath(IHTMLElement element)
        {
            var path = string.Empty;
            // The walk climbs to the root element. Each step gets a 1-based index that counts the
            // earlier siblings with the same tag, and the root, which has no parent, always gets
            // [1].
            for (var current = element; current != null; current = current.parentElement)
            {
                var tag = current.tagName.ToLowerInvariant();
                var index = 1;
                if (current.parentElement != null)
                {
                    foreach (IHTMLElement sibling in current.parentElement.children)
                    {
                        if (sibling == current)
                            break;
                        if (sibling.tagName == current.tagName)
                            index++;
                    }
                }
                // Each step is put in front of the path, because the loop runs from the element
                // upward. For example, the second div among body's children gives
                // "/html[1]/body[1]/div[2]".
                path = "/" + tag + "[" + index + "]" + path;
            }
            return path;
        }
    }
}
