using System.Xml;

namespace Quabeno.Tools.Core.Extensions
{
    internal static class XmlElementExtensions
    {
        public static XmlElement CreateAndAppendElement(this XmlElement element, string name)
        {
            var xmlElement = element.OwnerDocument.CreateElement(name);
            element.AppendChild(xmlElement);
            return xmlElement;
        }

        public static XmlElement CreateAndAppendElement(this XmlElement element, string name, string text)
        {
            var xmlElement = element.CreateAndAppendElement(name);
            xmlElement.InnerText = (text ?? string.Empty);
            return xmlElement;
        }
    }
}
