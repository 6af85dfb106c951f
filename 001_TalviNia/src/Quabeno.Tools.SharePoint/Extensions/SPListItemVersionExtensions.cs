namespace Quabeno.Tools.SharePoint.Extensions
{
    using Data;
    using Microsoft.SharePoint;
    using System;
    using System.Linq;

    /// <summary>
    /// Contains a set of specialized SharePoint helper methods for the <see cref="SPListItemVersion"/> class.
    /// </summary>
    internal static class SPListItemVersionExtensions
    {
        /// <summary>
        /// Reads a field from a list item version and converts it to conversionType. Text history
        /// is never read from the version; an empty collection is returned.
        /// </summary>
        public static object GetFieldValue(this SPListItemVersion version, SPField field, Type conversionType)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            if (conversionType == typeof(TextHistoryValueCollection))
            {
                return new TextHistoryValueCollection(Enumerable.Empty<TextHistoryValue>());
            }
            else
            {
                // Looked up by internal name, so display-name changes do not affect it.
                object value = version[field.InternalName];

                // First, we check whether the value is a string, which means
                // the value is a non-string SharePoint field.
                // We then try to parse the value as a field value and fail silently
                // if it is not possible.
                if (value is string)
                {
                    try
                    {
                        // Only ArgumentException is swallowed; other parse failures still
                        // propagate.
                        value = field.GetFieldValue((string)value);
                    }
                    catch (ArgumentException)
                    {
                        // If it fails, whatever. We'll just return the raw value.
                    }
                }

                return value.ConvertSharePointFieldValue(field.ParentList.ParentWeb, conversionType);
            }
        }
    }
}
