/*
 * Creates a child element in the parent's owner document, appends it as the last child and returns
 * it, optionally with text.
 */
using System.Xml;

namespace Quabeno.Tools.Core.Extensions
{
    internal static class XmlElementExtensions
    {
        public static XmlElement CreateAndAppendElement(this XmlElement element, string name)
        {
            var childElement = element.OwnerDocument.CreateElement(name);
            element.AppendChild(childElement);
            return childElement;
        }

        public static XmlElement CreateAndAppendElement(this XmlElement element, string name, string text)
        {
            var childElement = element.CreateAndAppendElement(name);
            // A null text becomes an empty string, so the element still gets an empty text value.
            childElement.InnerText = (text ?? string.Empty);
            return childElement;
        }
    }
}
