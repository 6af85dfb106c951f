/*
 * Converts between instances of T and the client value collections of the SharePoint client object
 * model by reflecting over T's public properties. Only properties of primitive, string, Guid,
 * DateTime or SPContentTypeId type are used, plus arrays of primitives or strings and nullables of
 * those, and only when they are not marked with ReflectionServerStubIgnoreAttribute. They are
 * cached in a dictionary keyed by lowercased name, built on first use. GetProperties advertises
 * them, GetProperty reads values and turns Guid, DateTime and SPContentTypeId into strings, and
 * CustomCreateFrom goes the other way, building a T through its parameterless constructor and
 * parsing those strings back.
 */
using Quabeno.Tools.SharePoint.Services.Logging;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Quabeno.Tools.SharePoint.ServerStub
{
    /// <summary>
    /// Provides base implementation for enumerating reflection type members and converting ClientValueCollects to said type for use in SP ScriptClient ObjectModel.
    /// </summary>
    internal abstract class ReflectionValueTypeConverter<T> : ValueTypeConverter where T : new()
    {
        #region Fields

        /// <summary>
        /// Cache of convertible properties keyed by lowercased name, null until
        /// InitConvertiblePropertiesDictionary first runs; two public properties whose names differ
        /// only in case would make the Add there throw.
        /// </summary>
        System.Collections.Generic.Dictionary<string, System.Reflection.PropertyInfo> convertiblePropertiesDict = null;
        /// <summary>
        /// Parameterless constructor of the target type, looked up once by GetDefaultConstructor
        /// and reused.
        /// </summary>
        System.Reflection.ConstructorInfo defaultConstructor = null;

        #endregion

        #region Properties

        /// <summary>
        /// Supplied by each derived converter; GetProperties writes one medium-level entry per
        /// advertised property to it.
        /// </summary>
        protected abstract LoggingServiceBase LoggingServiceInstance { get; }

        protected override System.Type TargetType => typeof(T);

        protected override ClientLibraryTargets ClientLibraryTargets => ClientLibraryTargets.All;

        protected override abstract string TargetTypeScriptClientFullName { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Because this is an iterator, the proxyContext check runs only when enumeration starts,
        /// not when the method is called.
        /// </summary>
        protected override IEnumerable<PropertyInformation> GetProperties(ProxyContext proxyContext)
        {
            if (proxyContext == null)
            {
                throw new ArgumentNullException(nameof(proxyContext));
            }

            PropertyInfo[] allConvertibleProperties = this.GetAllConvertibleProperties();
            for (int i = 0; i < allConvertibleProperties.Length; i++)
            {
                PropertyInfo propI = allConvertibleProperties[i];
                // Passing true advertises nullables, Guid, DateTime and SPContentTypeId as string,
                // so int stays int but DateTime? becomes string, matching the strings GetProperty
                // returns.
                Type propertyTargetType = this.GetPropertyTargetType(propI, true);

                // Logs the property as a C# declaration, for example "System.String DueDate { get;
                // set; }", with set omitted for read-only properties.
                this.LoggingServiceInstance.LogMedium($"{this.GetType().Name} for type '{this.TargetType.Name}' creating property:   {propertyTargetType} {propI.Name} {{ get;{(propI.CanWrite ? " set;" : string.Empty)} }}");

                var valueTypeConverterProperty = this.CreateProperty(propI.Name, propertyTargetType);

                yield return valueTypeConverterProperty;
            }
        }

        protected override object GetProperty(object target, string propertyName, ProxyContext proxyContext)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }
            if (proxyContext == null)
            {
                throw new ArgumentNullException(nameof(proxyContext));
            }

            // Names that are not cached, either unknown or of an unsupported type, fall through to
            // the base implementation.
            var convertibleProperty = this.GetConvertibleProperty(propertyName);
            if (convertibleProperty != null)
            {
                var propertyValue = convertibleProperty.GetValue(target);
                // Passing false unwraps a nullable to its underlying type, so a DateTime? holding
                // a value takes the DateTime branch below.
                Type propertyTargetType = this.GetPropertyTargetType(convertibleProperty, false);

                if (propertyValue == null)
                {
                    return null;
                }
                else if (propertyTargetType == typeof(Guid)) // ClientValue does not support Guid, so return it as a string
                {
                    return propertyValue.ToString();
                }
                else if (propertyTargetType == typeof(DateTime)) // ClientValue does not support DateTime by default, so return it as a round-trip string
                {
                    // The round-trip "o" format keeps Kind and fractional seconds, and
                    // CustomCreateFrom parses it back with RoundtripKind.
                    return ((DateTime)propertyValue).ToString("o");
                }
                else if (propertyTargetType == typeof(SPContentTypeId)) // ClientValue does not support SPContentTypeId by default, so return it as a string
                {
                    return ((SPContentTypeId)propertyValue).ToString();
                }
                else
                {
                    return propertyValue;
                }
            }

            return base.GetProperty(target, propertyName, proxyContext);
        }

        /// <summary>
        /// Creates an instance of the target type based on the source ClientValueCollection.
        /// </summary>
        protected override object CustomCreateFrom(NamedClientValueCollection values, ProxyContext context)
        {
            // Invoke with no arguments calls the parameterless constructor, so every property not
            // set below keeps its constructor value.
            object newInstance = this.GetDefaultConstructor().Invoke(null);

            // Keys with no matching cached property, or whose property has no setter, are skipped
            // without error.
            foreach (string key in values.Keys)
            {
                ClientValue cv = null;
                if (values.TryGetValue(key, out cv))
                {
                    PropertyInfo propertyReflectionInfo = this.GetConvertibleProperty(key);
                    if (propertyReflectionInfo != null && propertyReflectionInfo.CanWrite)
                    {
                        object convertedValue = null;
                        Type propertyTargetType = this.GetPropertyTargetType(propertyReflectionInfo, false);

                        // Generic properties (nullables here) and strings are first read as a
                        // string; a null string clears a nullable, and a string property is stored
                        // as is, while a non-null nullable value carries on to be parsed below.
                        if (propertyReflectionInfo.PropertyType.IsGenericType || propertyTargetType == typeof(string))
                        {
                            convertedValue = cv.ConvertTo<string>();
                            if (convertedValue == null || propertyTargetType == typeof(string))
                            {
                                propertyReflectionInfo.SetValue(newInstance, convertedValue);
                                continue;
                            }
                        }

                        // For primitive and array targets the client value is converted straight
                        // to the exact type, ignoring any string read above; for int? with value
                        // "5" the target type is int, giving 5.
                        if (propertyTargetType.IsPrimitive || propertyTargetType.IsArray)
                        {
                            try
                            {
                                convertedValue = ClientValueHelper.GetGenericConverterMethod(propertyTargetType).Invoke(cv, null);
                            }
                            catch (Exception e)
                            {
                                // Wraps the converter failure, with the value rendered as a
                                // string, into an ArgumentException naming the property.
                                this.ThrowConversionError(cv.ConvertTo<string>(), propertyTargetType.Name, propertyReflectionInfo.Name, e);
                            }

                            propertyReflectionInfo.SetValue(newInstance, convertedValue);
                            continue;
                        }

                        // Reuses the string already read for a nullable property, otherwise reads
                        // it now.
                        string stringValue = convertedValue != null ? (string)convertedValue : cv.ConvertTo<string>();

                        if (propertyTargetType == typeof(DateTime))
                        {
                            DateTime dateTimeValue;
                            // RoundtripKind keeps a trailing Z or offset, so a UTC value written
                            // by GetProperty comes back as UTC.
                            if (!DateTime.TryParse(stringValue, null, System.Globalization.DateTimeStyles.RoundtripKind, out dateTimeValue))
                            {
                                this.ThrowConversionError(stringValue, propertyTargetType.Name, propertyReflectionInfo.Name);
                            }
                            propertyReflectionInfo.SetValue(newInstance, dateTimeValue);
                        }
                        else if (propertyTargetType == typeof(Guid))
                        {
                            Guid guidValue;
                            if (!Guid.TryParse(stringValue, out guidValue))
                            {
                                this.ThrowConversionError(stringValue, propertyTargetType.Name, propertyReflectionInfo.Name);
                            }
                            propertyReflectionInfo.SetValue(newInstance, guidValue);
                        }
                        else if (propertyTargetType == typeof(SPContentTypeId))
                        {
                            // The SPContentTypeId constructor throws on a malformed id; the catch
                            // turns that into the same ArgumentException as the other conversion
                            // failures.
                            SPContentTypeId contentTypeValue = default(SPContentTypeId);
                            try
                            {
                                contentTypeValue = new SPContentTypeId(stringValue);
                            }
                            catch (Exception e)
                            {
                                this.ThrowConversionError(stringValue, propertyTargetType.Name, propertyReflectionInfo.Name, e);
                            }
                            propertyReflectionInfo.SetValue(newInstance, contentTypeValue);
                        }
                    }
                }
            }

            return newInstance;
        }

        /// <summary>
        /// Returns the cached properties as a new array in the dictionary's enumeration order.
        /// </summary>
        protected PropertyInfo[] GetAllConvertibleProperties()
        {
            this.InitConvertiblePropertiesDictionary();

            return this.convertiblePropertiesDict.Values.ToArray();
        }

        /// <summary>
        /// Lowercases the lookup name, so "DueDate" and "duedate" both find the key "duedate";
        /// returns null when absent.
        /// </summary>
        protected PropertyInfo GetConvertibleProperty(string propertyName)
        {
            this.InitConvertiblePropertiesDictionary();

            propertyName = propertyName.ToLowerInvariant();
            if (!this.convertiblePropertiesDict.ContainsKey(propertyName))
            {
                return null;
            }

            return this.convertiblePropertiesDict[propertyName];
        }

        /// <summary>
        /// Runs its scan only while the cache is null, so later calls are cheap; the ignore
        /// attribute is also looked up on inherited declarations.
        /// </summary>
        protected void InitConvertiblePropertiesDictionary()
        {
            if (this.convertiblePropertiesDict == null)
            {
                this.convertiblePropertiesDict = new System.Collections.Generic.Dictionary<string, PropertyInfo>();

                foreach (var propertyInfo in this.TargetType.GetProperties())
                {
                    if (!propertyInfo.IsDefined(typeof(ReflectionServerStubIgnoreAttribute), true) && this.IsConvertibleType(propertyInfo.PropertyType))
                    {
                        this.convertiblePropertiesDict.Add(propertyInfo.Name.ToLowerInvariant(), propertyInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Examples: int[] and string[] are convertible, Guid[] is not because its element type is
        /// neither primitive nor string, int? is through the recursive check, and
        /// List&lt;string&gt; is not because only Nullable&lt;&gt; counts among generics.
        /// </summary>
        protected bool IsConvertibleType(Type t)
        {
            if (t.IsPrimitive || t == typeof(string) || t == typeof(Guid) || t == typeof(DateTime) || t == typeof(SPContentTypeId))
            {
                return true;
            }
            else if (t.IsArray)
            {
                var elementType = t.GetElementType();
                if (elementType.IsPrimitive || elementType == typeof(string))
                {
                    return true;
                }
            }
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                return this.IsConvertibleType(Nullable.GetUnderlyingType(t));
            }
            return false;
        }

        /// <summary>
        /// With simplifiedType true every nullable becomes string, as do Guid, DateTime and
        /// SPContentTypeId; with false only the nullable wrapper is removed, so Guid? gives Guid.
        /// </summary>
        protected Type GetPropertyTargetType(PropertyInfo convertibleProperty, bool simplifiedType)
        {
            var type = convertibleProperty.PropertyType;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                if (simplifiedType)
                {
                    return typeof(string);
                }
                type = Nullable.GetUnderlyingType(type);
            }

            if (simplifiedType)
            {
                if (type == typeof(Guid) || type == typeof(DateTime) || type == typeof(SPContentTypeId))
                {
                    return typeof(string);
                }
            }

            return type;
        }

        protected System.Reflection.ConstructorInfo GetDefaultConstructor()
        {
            if (this.defaultConstructor == null)
            {
                this.defaultConstructor = this.TargetType.GetConstructor(Type.EmptyTypes);
            }

            if (this.defaultConstructor == null)
            {
                // Raised when the target type has no public parameterless constructor, since
                // CustomCreateFrom cannot build an instance without one.
                throw new MissingMethodException($"Cannot convert type '{this.TargetType.Name}': No default (empty parameters) constructor found.");
            }

            return this.defaultConstructor;
        }

        protected PropertyInformation CreateProperty(string name, Type type)
        {
            // Every advertised property is described as a basic OData property that is
            // instance-level, writable, required in PUT requests and needs no particular right to
            // write.
            return new PropertyInformation()
            {
                Name = name,  // Property name  
                IsStatic = false,   // Is it a static member?  
                PropertyODataType = ODataType.Basic,  // The type of the property from an Open Data Protocol (odata) standpoint  
                ExcludeFromDefaultRetrieval = false,  // Should this property be included in the default retrieval of this resource type  
                PropertyType = type,  // CLR or framework Property type  
                ReadOnly = false,  // Is the property a read-only property?  
                RequiredForHttpPutRequest = true,  // Is the property required in an HTTP PUT request  
                DefaultValue = null,  // What is the default value for the property?  
                OriginalName = name,  // The original name of the property  
                RESTfulPropertyType = null,  // If the property type for this property has an alias, this value indicates the full name of the RestfulPropertyType  
                RequiredRight = ResourceRight.None // If the requst is to write using a normal SharePoint web service, this indicates the access right required to write this property  
            };
        }

        #endregion

        private void ThrowConversionError(string value, string targetTypeName, string propertyName, Exception baseException = null)
        {
            // The message carries the value, target type, property name and, when present, the
            // full text of the inner exception.
            string msg = $"{this.GetType().Name} could not convert value '{value}' to type '{targetTypeName}' for property '{propertyName}'{(baseException == null ? string.Empty : ":   " + baseException.ToString())}";
            // Both branches throw, so in CustomCreateFrom the SetValue after a failed parse is
            // never reached.
            if (baseException == null)
            {
                throw new ArgumentException(msg);
            }
            else
            {
                throw new ArgumentException(msg, baseException);
            }
        }
    }
}
