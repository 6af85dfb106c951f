/*
 * Converts raw SharePoint field values to requested CLR types and back. The public method tries
 * steps in a fixed order: empty multi-value defaults for null input, the object itself when types
 * already match, conversion into a SharePoint value type picked by target type name, conversion
 * out of one picked by source type name, then TypeDescriptor converters, IConvertible, and
 * ToString for string targets. Culture-sensitive steps use the web's language as the culture. Each
 * private helper handles one SharePoint value type, and a combination no step handles yields null.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Quabeno.Tools.Core.Extensions;
using Quabeno.Tools.SharePoint.Data;

namespace Quabeno.Tools.SharePoint.Extensions
{
	/// <summary>
	/// Contains extensions to the Object base class to simplify retrieving data from a SharePoint repository.
	/// </summary>
	internal static class ObjectExtensions
	{
		/// <summary>
		/// Converts the SharePoint field value to its desired Data Type if needed and returns that value
		/// </summary>
		public static T ConvertSharePointFieldValue<T>(this object obj, SPWeb web)
		{
			// All conversion logic lives in the non-generic overload; this wrapper only casts its
			// result.
			var result = ConvertSharePointFieldValue(obj, web, typeof (T));
			// A null result becomes default(T), so a value-type target gets its default instead of
			// a cast failure, e.g. converting null to int gives 0.
			if (result == null) return default(T);
			return (T) result;
		}

		/// <summary>
		/// Converts the SharePoint field value to its desired Data Type if needed and returns that value
		/// </summary>
		public static object ConvertSharePointFieldValue(this object obj, SPWeb web, Type targetType)
		{
			// For null input, multi-value targets get a fresh empty value rather than null; every
			// other target gets null.
			if (obj == null && targetType != null)
			{
				switch (targetType.FullName)
				{
					case "Microsoft.SharePoint.SPFieldMultiChoiceValue":
						return new SPFieldMultiChoiceValue();
					case "Microsoft.SharePoint.SPFieldLookupValueCollection":
						return new SPFieldLookupValueCollection();
					case "Microsoft.SharePoint.SPFieldUserValueCollection":
						return new SPFieldUserValueCollection();
					default:
						return null;
				}
			}
			if (obj != null && targetType != null)
			{
				var sourceType = obj.GetType();
				// The same instance is returned unchanged when no conversion is needed.
				if (sourceType == targetType)
					return obj;

				// Dispatch on the target type name; each matched case returns at once, so these
				// take priority over the source-type dispatch and generic converters below.
				switch (targetType.FullName)
				{
					case "Microsoft.SharePoint.SPContentTypeId":
						return new SPContentTypeId(obj.ToString());
					case "Microsoft.SharePoint.SPFieldUserValue":
						return ConvertToSPFieldUserValue(web, obj);
					case "Microsoft.SharePoint.SPFieldUserValueCollection":
						return ConvertToSPFieldUserValueCollection(web, obj);
					case "Microsoft.SharePoint.SPFieldLookupValue":
						return ConvertToSPFieldLookupValue(obj);
					case "Microsoft.SharePoint.SPFieldLookupValueCollection":
						return ConvertToSPFieldLookupValueCollection(obj);
					case "Microsoft.SharePoint.SPFieldMultiChoiceValue":
						return ConvertToSPFieldMultiChoiceValue(obj);
					case "Microsoft.SharePoint.SPFieldMultiColumnValue":
						return new SPFieldMultiColumnValue(obj.ToString());
					case "Microsoft.SharePoint.SPFieldRatingScaleValue":
						return new SPFieldRatingScaleValue(obj.ToString());
					case "Microsoft.SharePoint.SPFieldUrlValue":
						return ConvertToSPFieldUrlValue(obj);
				}

				// Dispatch on the source type name; these helpers return null for targets they
				// don't support rather than falling through to the generic converters.
				switch (sourceType.FullName)
				{
					case "Microsoft.SharePoint.SPFieldLookupValue":
						return ConvertFromSPFieldLookupValue(obj, targetType);
					case "Microsoft.SharePoint.SPFieldLookupValueCollection":
						return ConvertFromSPFieldLookupValueCollection(obj, targetType);
					case "Microsoft.SharePoint.SPFieldUserValue":
						return ConvertFromSPFieldUserValue(obj, targetType);
					case "Microsoft.SharePoint.SPFieldUserValueCollection":
						return ConvertFromSPFieldUserValueCollection(obj, targetType);
					case "Microsoft.SharePoint.SPFieldMultiChoiceValue":
						return ConvertFromSPFieldMultiChoiceValue(obj, targetType);
					case "Microsoft.SharePoint.SPFieldUrlValue":
					case "System.String":
					// An SPFieldUrlValue or string source becomes a UrlValue through UrlConverter;
					// any other target breaks out to the generic steps.
					if(targetType == typeof(UrlValue))
						return new UrlConverter().ConvertFrom(obj);
					break;
				}

				// Nullable targets use the converter of their underlying type, e.g. int? looks up
				// the converter for int.
				var targetTypeConverter = TypeDescriptor.GetConverter(Nullable.GetUnderlyingType(targetType) ?? targetType);
				// Try a SharePoint FieldValue Converter
				if (targetTypeConverter != null && targetTypeConverter.CanConvertFrom(sourceType))
				{
					// The culture comes from the web's language LCID, e.g. 1033 gives en-US, so
					// parsed numbers and dates follow the site's locale.
					return targetTypeConverter.ConvertFrom(null, new CultureInfo((int) web.Language), obj);
				}
				// When the target cannot read the source, the source's own converter is asked to
				// write the target type instead.
				var sourceTypeConverter = TypeDescriptor.GetConverter(sourceType);
				if (sourceTypeConverter != null && sourceTypeConverter.CanConvertTo(Nullable.GetUnderlyingType(targetType) ?? targetType))
				{
					return sourceTypeConverter.ConvertTo(null, new CultureInfo((int) web.Language), obj, Nullable.GetUnderlyingType(targetType) ?? targetType);
				}
				// Primitive-like values fall back to Convert.ChangeType, again unwrapping a
				// nullable target to its underlying type.
				if (obj is IConvertible)
				{
					targetType = Nullable.GetUnderlyingType(targetType) ?? targetType;
					return Convert.ChangeType(obj, targetType, new CultureInfo((int) web.Language));
				}
				// Last resort for string targets when nothing above applied.
				if (targetType == typeof(string))
				{
					return obj.ToString();
				}

			}
			return null;
		}
		/// <summary>
		/// Copies each choice into a List&lt;string&gt;; a string[] target gets an array of it, a
		/// List&lt;string&gt; or IEnumerable&lt;string&gt; target gets the list, a string target
		/// gets the value's text, and anything else gets null.
		/// </summary>
		private static object ConvertFromSPFieldMultiChoiceValue(object obj, Type targetType)
		{
			// From SPFieldMultiChoiceValue
			if (targetType == typeof(List<string>) || targetType == typeof(string[]) || targetType == typeof(IEnumerable<string>))
			{
				var result = new List<string>();
				var values = ((SPFieldMultiChoiceValue) obj);
				for (var i = 0; i < values.Count; i++)
				{
					result.Add(values[i]);
				}

				if (targetType == typeof(string[]))
					return result.ToArray();

				return result;
			}
			if (targetType == typeof(string))
			{
				return obj.ToString();
			}
			return null;
		}

		/// <summary>
		/// Projects each user to its LookupId: List&lt;int&gt; gets a list, int[] or
		/// IEnumerable&lt;int&gt; gets an array.
		/// </summary>
		private static object ConvertFromSPFieldUserValueCollection(object obj, Type targetType)
		{
			// From SPFieldUserValueCollection
			if (targetType == typeof(List<int>))
			{
				return ((SPFieldUserValueCollection) obj).Select(n => n.LookupId).ToList();
			}
			if (targetType == typeof(int[]) || targetType == typeof(IEnumerable<int>))
			{
				return ((SPFieldUserValueCollection) obj).Select(n => n.LookupId).ToArray();
			}
			if (targetType == typeof(string))
			{
				return obj.ToString();
			}
			return null;
		}

		/// <summary>
		/// Projects each lookup to its LookupId: List&lt;int&gt; gets a list, int[] or
		/// IEnumerable&lt;int&gt; gets an array.
		/// </summary>
		private static object ConvertFromSPFieldLookupValueCollection(object obj, Type targetType)
		{
			// From SPFieldLookupValueCollection
			if (targetType == typeof(List<int>))
			{
				return ((SPFieldLookupValueCollection) obj).Select(n => n.LookupId).ToList();
			}
			if (targetType == typeof(int[]) || targetType == typeof(IEnumerable<int>))
			{
				return ((SPFieldLookupValueCollection) obj).Select(n => n.LookupId).ToArray();
			}
			if (targetType == typeof(string))
			{
				return obj.ToString();
			}
			return null;
		}

		/// <summary>
		/// An int or int? target receives only the user's LookupId, dropping the display text.
		/// </summary>
		private static object ConvertFromSPFieldUserValue(object obj, Type targetType)
		{
			// From SPFieldUserValue
			if (targetType == typeof(int) || targetType == typeof(int?))
			{
				return ((SPFieldUserValue) obj).LookupId;
			}
			if (targetType == typeof(string))
			{
				return obj.ToString();
			}
			return null;
		}

		/// <summary>
		/// An int or int? target receives only the LookupId, dropping the lookup text.
		/// </summary>
		private static object ConvertFromSPFieldLookupValue(object obj, Type targetType)
		{
			// From SPFieldLookupValue
			if (targetType == typeof(int) || targetType == typeof(int?))
			{
				return ((SPFieldLookupValue) obj).LookupId;
			}
			if (targetType == typeof(string))
			{
				return obj.ToString();
			}
			return null;
		}

		/// <summary>
		/// A UrlValue goes through UrlConverter; any other input is parsed from its string form.
		/// </summary>
		private static object ConvertToSPFieldUrlValue(object obj)
		{
			if (obj.GetType() == typeof (UrlValue))
				return new UrlConverter().ConvertTo(obj, typeof(SPFieldUrlValue));
			return new SPFieldUrlValue(obj.ToString());
		}

		/// <summary>
		/// A string sequence becomes one choice per item; anything else is parsed from its string
		/// form.
		/// </summary>
		private static object ConvertToSPFieldMultiChoiceValue(object obj)
		{
			if (obj is string[] || obj is List<string> || obj is IEnumerable<string>)
			{
				var result = new SPFieldMultiChoiceValue();
				foreach (var item in ((IEnumerable<string>) obj))
				{
					result.Add(item);
				}
				return result;
			}
			return new SPFieldMultiChoiceValue(obj.ToString());
		}

		/// <summary>
		/// IDs below 1 are dropped, e.g. {3, 0, 5} yields lookups 3 and 5 with null text;
		/// non-integer input is parsed from its string form.
		/// </summary>
		private static object ConvertToSPFieldLookupValueCollection(object obj)
		{
			if (obj is int[] || obj is List<int> || obj is IEnumerable<int>)
			{
				var result = new SPFieldLookupValueCollection();
				result.AddRange(((IEnumerable<int>) obj).Where(n => n > 0).Select(n => new SPFieldLookupValue(n, null)));
				return result;
			}
			return new SPFieldLookupValueCollection(obj.ToString());
		}

		/// <summary>
		/// An integer below 1 returns null, e.g. 0 gives null rather than a lookup; other input is
		/// parsed from its string form.
		/// </summary>
		private static object ConvertToSPFieldLookupValue(object obj)
		{
			if (obj is int)
			{
				if ((int) obj < 1) return null;
				return new SPFieldLookupValue((int) obj, null);
			}
			if (obj is int?)
			{
				if (((int?) obj).Value < 1) return null;
				return new SPFieldLookupValue(((int?) obj).Value, null);
			}
			return new SPFieldLookupValue(obj.ToString());
		}

		/// <summary>
		/// Each integer becomes a user value bound to the web, with IDs kept as given; other input
		/// is parsed from its string form.
		/// </summary>
		private static object ConvertToSPFieldUserValueCollection(SPWeb web, object obj)
		{
			if (obj is int[] || obj is List<int> || obj is IEnumerable<int>)
			{
				var result = new SPFieldUserValueCollection();
				result.AddRange(((IEnumerable<int>) obj).Select(n => new SPFieldUserValue(web, n, null)));
				return result;
			}
			return new SPFieldUserValueCollection(web, obj.ToString());
		}

		/// <summary>
		/// An integer below 1 returns null; valid IDs and string forms are resolved against the
		/// given web.
		/// </summary>
		private static object ConvertToSPFieldUserValue(SPWeb web, object obj)
		{
			if (obj is int)
			{
				if ((int) obj < 1) return null;
				return new SPFieldUserValue(web, (int) obj, null);
			}
			if (obj is int?)
			{
				if (((int?) obj).Value < 1) return null;
				return new SPFieldUserValue(web, ((int?) obj).Value, null);
			}
			return new SPFieldUserValue(web, obj.ToString());
		}
	}
}
