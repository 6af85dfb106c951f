using System;
using System.ComponentModel;
using System.Globalization;

using Microsoft.SharePoint;

namespace Quabeno.Tools.SharePoint.Data
{
  /// <summary>Converter class for SharePoint URL objects.</summary>
  internal class UrlConverter : TypeConverter
  {
    #region TypeConverter

    /// <summary>Determines whether this converter can convert an object of the given type to an instance of the defined type.</summary>
    /// <param name="context">A <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
    /// <param name="sourceType">A <see cref="Type"/> that represents the type you want to convert from.</param>
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      // Accepts string, SPFieldUrlValue, and UrlValue or any type derived from it.
      return sourceType == typeof(string) || sourceType == typeof(SPFieldUrlValue) || typeof(UrlValue).IsAssignableFrom(sourceType);
    }

    /// <summary>Determines whether this converter can convert an instance of the defined type to an object of specified type.</summary> 
    /// <param name="context">A <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
    /// <param name="destinationType">A <see cref="Type"/> that represents the type you want to convert to.</param>       
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
      return destinationType == typeof(string) || destinationType == typeof(SPFieldUrlValue) || typeof(UrlValue).IsAssignableFrom(destinationType);
    }

    /// <summary>Converts the specified object to an instance of the defined type.</summary>
    /// <param name="context">A <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
    /// <param name="culture">A <see cref="CultureInfo"/>. If null is passed, the current culture is assumed.</param>       
    /// <param name="value">Value to convert from.</param>          
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      if (value != null)
      {
        var type = value.GetType();
        // Only the exact UrlValue type is returned as the same instance; any type not matched
        // below yields null.
        if (type == typeof(UrlValue))
        {
          return value;
        }
        else if (type == typeof(SPFieldUrlValue))
        {
          var val = (SPFieldUrlValue)value;
          var convertedValue = new UrlValue();
          convertedValue.Description = val.Description;
          convertedValue.Url = val.Url;
          return convertedValue;
        }
        else if (type == typeof(string))
        {
          var val = new SPFieldUrlValue((string)value);
          var convertedValue = new UrlValue();
          convertedValue.Description = val.Description;
          convertedValue.Url = val.Url;
          return convertedValue;
        }
      }
      // A null input or an unrecognised type returns null instead of throwing.
      return null;
    }

    /// <summary>Converts the given object to the type of this converter.</summary> 
    /// <param name="context">A <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
    /// <param name="culture">A <see cref="CultureInfo"/>. If null is passed, the current culture is assumed.</param>       
    /// <param name="value">Value to convert to.</param>       
    /// <param name="destinationType">Type to convert to.</param>       
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
      if (value != null && value is UrlValue)
      {
        var val = (UrlValue)value;

        if (destinationType == typeof(UrlValue))
        {
          return val;
        }
        else if (destinationType == typeof(SPFieldUrlValue))
        {
          // A new SPFieldUrlValue is built on each call, with Description and Url copied across.
          return new SPFieldUrlValue { Description = val.Description, Url = val.Url };
        }
        else if (destinationType == typeof(string))
        {
          var fieldVal = new SPFieldUrlValue { Description = val.Description, Url = val.Url };
          // This produces the stored field text, so the result can be read back through
          // ConvertFrom.
          return fieldVal.ToString();
        }
      }

      // For value types this returns the default instance, such as 0 for int, so a caller unboxing
      // the result never gets null.
      return destinationType.IsValueType ? Activator.CreateInstance(destinationType) : null;
    }

    #endregion
  }
}
