namespace Quabeno.Tools.Core.Extensions {
    using System.Xml;

    /// <summary>
    /// A set of extension methods for the <see cref="XmlElement"/> type.
    /// </summary>
    internal static class XmlElementExtensions {
        /// <summary>
        /// Creates a new element and appends it to the current element.
        /// </summary>
        /// <param name="element">The original element.</param>
        /// <param name="name">The tag name of the element.</param>
        /// <returns>The new element.</returns>
        public static XmlElement CreateAndAppendElement(this XmlElement element, string name) {
            var e = element.OwnerDocument.CreateElement(name);
            element.AppendChild(e);
            return e;
        }

        /// <summary>
        /// Creates a new element and appends it to the current element.
        /// </summary>
        /// <param name="element">The original element.</param>
        /// <param name="name">The tag name of the element.</param>
        /// <param name="text">The inner text.</param>
        /// <returns>The new element.</returns>
        public static XmlElement CreateAndAppendElement(this XmlElement element, string name, string text) {
            var e = element.CreateAndAppendElement(name);

            e.InnerText = text ?? string.Empty;

            return e;
        }
    }
}
