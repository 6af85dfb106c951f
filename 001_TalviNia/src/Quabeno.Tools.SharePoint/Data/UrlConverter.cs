/*
 * Acts as the TypeConverter attached to UrlValue, converting between UrlValue, SharePoint's
 * SPFieldUrlValue and its string form. A string is parsed by the SPFieldUrlValue constructor, and
 * its description and URL are copied out. Converting to a string builds an SPFieldUrlValue and
 * returns its ToString. Any value that matches no case gives null, or a default instance when the
 * target is a value type.
 */
using Microsoft.SharePoint;
using System;
using System.ComponentModel;
using System.Globalization;

namespace Quabeno.Tools.SharePoint.Data
{
    internal class UrlConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return ((sourceType == typeof(string)) || (sourceType == typeof(SPFieldUrlValue)) ||
                (typeof(Data.UrlValue).IsAssignableFrom(sourceType)));
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return ((destinationType == typeof(string)) || (destinationType == typeof(SPFieldUrlValue)) ||
                (typeof(Data.UrlValue).IsAssignableFrom(destinationType)));
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value != null)
            {
                Type sourceType = value.GetType();
                if (sourceType == typeof(Data.UrlValue))
                {
                    return (Data.UrlValue)value;
                }
                else if (sourceType == typeof(SPFieldUrlValue))
                {
                    SPFieldUrlValue fieldValue = (SPFieldUrlValue)value;
                    // Copies both parts into a new UrlValue, so later edits to the result leave
                    // the SharePoint field value untouched.
                    return new Data.UrlValue() { Description = fieldValue.Description, Url = fieldValue.Url };
                }
                else if (sourceType == typeof(string))
                {
                    SPFieldUrlValue fieldValue = new SPFieldUrlValue((string)value);
                    return new Data.UrlValue() { Description = fieldValue.Description, Url = fieldValue.Url };
                }
            }
            return null;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only UrlValue instances are converted here. Null and every other input go on to the
            // default handling below.
            if (value != null && value is Data.UrlValue)
            {
                Data.UrlValue sourceValue = (Data.UrlValue)value;
                if (destinationType == typeof(Data.UrlValue))
                {
                    return sourceValue;
                }
                else if (destinationType == typeof(SPFieldUrlValue))
                {
                    return new SPFieldUrlValue() { Description = sourceValue.Description, Url = sourceValue.Url };
                }
                else if (destinationType == typeof(string))
                {
                    return new SPFieldUrlValue() { Description = sourceValue.Description, Url = sourceValue.Url }.ToString();
                }
            }

            // For a value-type target such as int, an unconvertible value gives that type's
            // default, here 0, instead of null.
            if (destinationType.IsValueType)
            {
                return Activator.CreateInstance(destinationType);
            }

            return null;
        }
    }
}
