/*
 * Converts values between the types that SharePoint list items store and plain .NET types, in both
 * directions, for a given web. One method tries a fixed sequence of checks: an exact type match;
 * building SharePoint field values from ids, id lists or strings; taking ids or choice lists back
 * out of those values; URL conversion through UrlConverter; and general conversion of IConvertible
 * values using the web's language as culture. The generic overload wraps it and turns a null
 * result into the type's default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

using Microsoft.SharePoint;
using Quabeno.Tools.SharePoint.Data;

namespace Quabeno.Tools.SharePoint.Extensions
{
    internal static class ObjectExtensions
    {
        /// <summary>
        /// The first check that matches wins, so the order matters; a null targetType, or a
        /// combination that no check handles, gives null.
        /// </summary>
        public static object ConvertSharePointFieldValue(this object obj, SPWeb web, Type targetType)
        {
            if (obj != null && targetType != null)
            {
                // Only an exact runtime type match returns the input unchanged; a derived type
                // falls through to the checks below.
                if (targetType == obj.GetType()) return obj;

                if (targetType == typeof(SPContentTypeId)) return new SPContentTypeId(obj.ToString());

                if (targetType == typeof(SPFieldUserValue))
                {
                    if (obj is int)
                    {
                        // User ids below 1 count as empty and give null, so 0 or -1 means no user.
                        return (int) obj < 1 ? null : new SPFieldUserValue(web, (int) obj, null);
                    }
                    
                    if (obj is int?)
                    {
                        var userId = (int?) obj;
                        return userId.Value < 1 ? null : new SPFieldUserValue(web, userId.Value, null);
                    }
                    
                    // Any other input is turned into a string and parsed by the SPFieldUserValue
                    // string constructor.
                    return new SPFieldUserValue(web, obj.ToString());
                }

                if (targetType == typeof(SPFieldUserValueCollection))
                {
                    if (obj is int[] || obj is List<int> || obj is IEnumerable<int>)
                    {
                        var collection = new SPFieldUserValueCollection();

                        // Every id becomes a user value, including ids below 1; the lookup
                        // collection below drops those instead.
                        collection.AddRange(((IEnumerable<int>) obj).Select(n => new SPFieldUserValue(web, n, null)));

                        return collection;
                    }

                    return new SPFieldUserValueCollection(web, obj.ToString());
                }

                if (targetType == typeof(SPFieldLookupValue))
                {
                    if (obj is int)
                    {
                        // As with users, a lookup id below 1 gives null rather than a lookup
                        // value.
                        return (int) obj < 1 ? null : new SPFieldLookupValue((int) obj, null);
                    }
                    
                    if (obj is int?)
                    {
                        var lookupId = (int?) obj;
                        return lookupId.Value < 1 ? null : new SPFieldLookupValue(lookupId.Value, null);
                    }
                    
                    return new SPFieldLookupValue(obj.ToString());
                }

                if (targetType == typeof(SPFieldLookupValueCollection))
                {
                    if (obj is int[] || obj is List<int> || obj is IEnumerable<int>)
                    {
                        var collection = new SPFieldLookupValueCollection();

                        // Ids of 0 or less are dropped, so { 3, 0, 7 } yields two lookups, 3 and
                        // 7.
                        collection.AddRange(((IEnumerable<int>) obj).Where(n => n > 0).Select(n => new SPFieldLookupValue(n, null)));

                        return collection;
                    }

                    return new SPFieldLookupValueCollection(obj.ToString());
                }

                if (targetType == typeof(SPFieldMultiChoiceValue))
                {
                    if (obj is string[] || obj is List<string> || obj is IEnumerable<string>)
                    {
                        var collection = new SPFieldMultiChoiceValue();

                        // Each string becomes one selected choice, in the order given.
                        foreach (var item in (IEnumerable<string>) obj)
                        {
                            collection.Add(item);
                        }

                        return collection;
                    }

                    return new SPFieldMultiChoiceValue(obj.ToString());
                }

                if (targetType == typeof(SPFieldMultiColumnValue))
                {
                    return new SPFieldMultiColumnValue(obj.ToString());
                }

                if (targetType == typeof(SPFieldRatingScaleValue))
                {
                    return new SPFieldRatingScaleValue(obj.ToString());
                }

                if (targetType == typeof(SPFieldUrlValue))
                {
                    // Only an exact UrlValue goes through UrlConverter; any other input is parsed
                    // from its string form.
                    if (obj.GetType() == typeof(UrlValue))
                    {
                        return new UrlConverter().ConvertTo(obj, targetType);
                    }

                    return new SPFieldUrlValue(obj.ToString());
                }

                // conversions from SP values

                if (obj is SPFieldLookupValue && targetType == typeof(int))
                {
                    // From here on the input is already a SharePoint field value and is taken
                    // apart again; lookup and user values give their LookupId when an int is asked
                    // for.
                    return ((SPFieldLookupValue) obj).LookupId;
                }

                if (obj is SPFieldUserValue && targetType == typeof(int))
                {
                    return ((SPFieldUserValue) obj).LookupId;
                }

                if (obj is SPFieldLookupValueCollection)
                {
                    if (targetType == typeof(List<int>))
                    {
                        return ((SPFieldLookupValueCollection) obj).Select(n => n.LookupId).ToList();
                    }

                    if (targetType == typeof(int[]) || targetType == typeof(IEnumerable<int>))
                    {
                        // A request for IEnumerable<int> is answered with an array, which
                        // satisfies that interface.
                        return ((SPFieldLookupValueCollection) obj).Select(n => n.LookupId).ToArray();
                    }
                }

                if (obj is SPFieldUserValueCollection)
                {
                    if (targetType == typeof(List<int>))
                    {
                        return ((SPFieldUserValueCollection) obj).Select(n => n.LookupId).ToList();
                    }

                    if (targetType == typeof(int[]) || targetType == typeof(IEnumerable<int>))
                    {
                        return ((SPFieldUserValueCollection) obj).Select(n => n.LookupId).ToArray();
                    }
                }

                if (obj is SPFieldMultiChoiceValue)
                {
                    if (targetType == typeof(List<string>) || targetType == typeof(string[]) ||
                        targetType == typeof(IEnumerable<string>))
                    {
                        var list = new List<string>();

                        var collection = (SPFieldMultiChoiceValue) obj;

                        // Choices are copied by index; a string[] target gets an array, while
                        // List<string> and IEnumerable<string> get the list.
                        for (var i = 0; i < collection.Count; i++)
                        {
                            list.Add(collection[i]);
                        }

                        if (targetType == typeof(string[]))
                        {
                            return list.ToArray();
                        }

                        return list;
                    }
                }

                if (obj is SPFieldUrlValue || obj is string)
                {
                    if (targetType == typeof(UrlValue))
                    {
                        return new UrlConverter().ConvertFrom(obj);
                    }
                }

                // This is the fallback for primitive-like values. The target's converter is tried
                // from the source type first, then the source's converter to the target, then
                // Convert.ChangeType, all with the culture whose LCID is the web's language.
                // Exceptions from these conversions are not caught here and reach the caller.
                if (obj is IConvertible)
                {
                    // A nullable target is unwrapped, so a string "5" asked for as int? is
                    // converted as int.
                    targetType = Nullable.GetUnderlyingType(targetType) ?? targetType;

                    var converter = TypeDescriptor.GetConverter(targetType);
                    
                    if (converter != null && converter.CanConvertFrom(obj.GetType()))
                    {
                        return converter.ConvertFrom(null, new CultureInfo((int) web.Language), obj);
                    }

                    converter = TypeDescriptor.GetConverter(obj.GetType());
                    
                    if (converter != null && converter.CanConvertTo(targetType))
                    {
                        return converter.ConvertTo(null, new CultureInfo((int) web.Language), obj, targetType);
                    }

                    return Convert.ChangeType(obj, targetType, new CultureInfo((int) web.Language));
                }

                // Input that is not IConvertible, when asked for as a string, is returned as its
                // ToString text.
                if (targetType == typeof(string))
                {
                    return obj.ToString();
                }
            }
            else if (obj == null && targetType != null)
            {
                // A null input for a multi-value target gives an empty collection rather than
                // null; every other target falls through to null.
                if (targetType == typeof(SPFieldMultiChoiceValue))
                {
                    return new SPFieldMultiChoiceValue();
                }
                if (targetType == typeof(SPFieldLookupValueCollection))
                {
                    return new SPFieldLookupValueCollection();
                }
                if (targetType == typeof(SPFieldUserValueCollection))
                {
                    return new SPFieldUserValueCollection();
                }

            }

            return null;

        }

        public static T ConvertSharePointFieldValue<T>(this object obj, SPWeb web)
        {
            var value = ConvertSharePointFieldValue(obj, web, typeof(T));
            // A null result becomes default(T), so for T = int a missing lookup gives 0; a
            // non-null result of another type makes the cast throw InvalidCastException.
            return value == null ? default(T) : (T) value;
        }
    }
}
