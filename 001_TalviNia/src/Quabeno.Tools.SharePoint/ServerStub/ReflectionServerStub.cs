/*
 * Exposes public static methods of specially marked classes in the executing assembly as
 * client-callable methods of a SharePoint client object model server stub for type T.
 * ClientValueHelper caches the generic ClientValue.ConvertTo method closed over each parameter
 * type. ReflectionServerStub discovers the methods once into a name-keyed dictionary and publishes
 * their signatures through GetMethods. InvokeMethod resolves the requested name against that same
 * dictionary, converts the incoming client values into the declared parameter types, and fills
 * SPWeb and SPSite parameters from the current SPContext instead of from the client arguments.
 */
using Quabeno.Tools.SharePoint.Services.Logging;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

namespace Quabeno.Tools.SharePoint.ServerStub
{
    // Generic ServerStub-Implementation 
    // Reflection based

    internal class ClientValueHelper
    {
        /// <summary>
        /// Maps each parameter type to ClientValue.ConvertTo closed over that type, so
        /// MakeGenericMethod runs once per type and not once per call.
        /// </summary>
        private static Dictionary<Type, MethodInfo> genericConverterMethodsDict;

        /// <summary>
        /// A synchronized static method locks on the type, so concurrent first calls cannot both
        /// create or fill the shared dictionary.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static MethodInfo GetGenericConverterMethod(Type typeToConvert)
        {
            if (genericConverterMethodsDict == null)
            {
                genericConverterMethodsDict = new Dictionary<Type, MethodInfo>();
            }

            if (!genericConverterMethodsDict.ContainsKey(typeToConvert))
            {
                // For a parameter of type Int32 this stores ClientValue.ConvertTo<Int32>. It is an
                // instance method with no parameters, which is why callers invoke it on the
                // argument value with a null argument array.
                genericConverterMethodsDict.Add(typeToConvert, typeof(ClientValue).GetMethod("ConvertTo").MakeGenericMethod(typeToConvert));
            }

            return genericConverterMethodsDict[typeToConvert];
        }
    }


    internal abstract class ReflectionServerStub<T>
        : Microsoft.SharePoint.Client.ServerStub where T : new()

    {
        #region fields

        /// <summary>
        /// Keys are lower-cased "Class_Method" names built by GetFullMethodName. The dictionary is
        /// filled once, on first use, by InitCallableMethodsDictionary.
        /// </summary>
        private Dictionary<String, MethodInfo> callableMethodsDict;

        #endregion
        /// <summary>
        /// Caches the reflected parameter arrays per method. The cache holds every parameter,
        /// including SPWeb and SPSite, and is filtered on each read when needed.
        /// </summary>
        Dictionary<MethodInfo, ParameterInfo[]> callableMethodParametersDict;

        #region abstracts

        protected abstract LoggingServiceBase LoggingServiceInstance { get; }

        protected abstract override Guid TargetTypeId { get; }

        protected abstract override String TargetTypeScriptClientFullName { get; }
        #endregion

        #region properties

        protected override Type TargetType
        {
            get
            {
                return typeof(T);
            }
        }

        protected override ClientLibraryTargets ClientLibraryTargets
        {
            get
            {
                return ClientLibraryTargets.All;
            }
        }

        #endregion

        #region methods of implement

        /// <summary>
        /// Checks the arguments and that target is a non-null T, maps the client member name
        /// through the base class, and lets the base class read the property.
        /// </summary>
        protected override object GetProperty(object target, string propName, ProxyContext proxyContext)
        {
            if (propName == null)
            {
                throw new ArgumentNullException("propName");
            }

            if (proxyContext == null)
            {
                throw new ArgumentNullException("proxyContext");
            }

            T obj;

            try
            {
                // A target of the wrong type is reported as an ArgumentNullException for "target",
                // the same as a null target.
                obj = (T)target;
            }
            catch (Exception)
            {
                throw new ArgumentNullException("target");
            }

            if (obj == null)
            {
                throw new ArgumentNullException("target");
            }

            propName = base.GetMemberName(propName, proxyContext);

            return base.GetProperty(target, propName, proxyContext);
        }

        protected override object InvokeConstructor(XmlNodeList args, ProxyContext proxyContext)
        {
            if (proxyContext == null)
            {
                throw new ArgumentNullException("proxyContext");
            }

            // Constructor requests still pass the base blocked-method check under the name
            // ".ctor", which matches the ".ctor" entry that GetMethods publishes.
            base.CheckBlockedMethod(".ctor", proxyContext);

            return new T();
        }

        protected override object InvokeConstructor(ClientValueCollection args, ProxyContext proxyContext)
        {
            if (proxyContext == null)
            {
                throw new ArgumentNullException("proxyContext");
            }

            base.CheckBlockedMethod(".ctor", proxyContext);

            return new T();
        }

        /// <summary>
        /// Requests that arrive as XML are handled entirely by the base class. Only the
        /// ClientValueCollection overload uses the reflected method table.
        /// </summary>
        protected override object InvokeMethod(object obj, string methodName, XmlNodeList args, ProxyContext proxyContext, out bool isVoid)
        {
            return base.InvokeMethod(obj, methodName, args, proxyContext, out isVoid);
        }

        protected override object InvokeMethod(object target, string methodName, ClientValueCollection args, ProxyContext proxyContext, out bool isVoid)
        {
            if (proxyContext == null)
            {
                throw new ArgumentNullException("proxyContext");
            }

            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            // The cast rejects a target of another type with an InvalidCastException. The target
            // is not passed on, because the resolved methods are static.
            T targetClr = (T)target;

            // The lookup is case-insensitive because GetCallableMethod lower-cases the name and
            // the dictionary keys are stored lower-cased.
            MethodInfo method = this.GetCallableMethod(base.GetMemberName(methodName, proxyContext));

            if (method != null)
            {
                isVoid = (method.ReturnType == typeof(void));

                List<object> parameterValues = new List<object>();

                System.Int32 argumentIndex = 0;
                // argumentIndex advances only for parameters that are not SPWeb or SPSite, so
                // client arguments line up with the filtered list published by GetMethods. For
                // M(SPWeb web, String a, Int32 b), the web comes from SPContext, args[0] becomes a
                // and args[1] becomes b.
                foreach (ParameterInfo pInfo in this.GetCallableMethodParameters(method, true))
                {
                    if (pInfo.ParameterType == typeof(SPWeb))
                    {
                        parameterValues.Add(SPContext.Current.Web);
                    }
                    else if (pInfo.ParameterType == typeof(SPSite))
                    {
                        parameterValues.Add(SPContext.Current.Site);
                    }
                    else
                    {
                        try
                        {
                            // Calls the cached ConvertTo<ParameterType> on the client value at the
                            // current argument position.
                            parameterValues.Add(ClientValueHelper.GetGenericConverterMethod(pInfo.ParameterType).Invoke(args[argumentIndex], null));
                        }
                        catch (Exception ex)
                        {
                            this.LoggingServiceInstance.LogUnexpected(String.Format("Exception in ReflectionServerStub.InvokeMethod: Error trying to convert value for '{0}' to type '{1}'.   {2}", pInfo.Name, pInfo.ParameterType.Name, ex.ToString()));

                            // The conversion failure is logged with the parameter name and target
                            // type, then rethrown unchanged so the request fails.
                            throw;
                        }
                        argumentIndex = argumentIndex + 1;
                    }
                }

                try
                {
                    if (isVoid)
                    {
                        // A null instance is passed because every method in the table was
                        // collected with BindingFlags.Static.
                        method.Invoke(null, parameterValues.ToArray());

                        return null;
                    }
                    else
                    {
                        return method.Invoke(null, parameterValues.ToArray());
                    }
                }
                catch (TargetInvocationException ex)
                {
                    // Formatting "{0}" into the text keeps a literal "{0}" placeholder, which the
                    // second String.Format below fills with the exception text.
                    String logText = String.Format("TargetInvocationException in ReflectionServerStub.InvokeMethod: {0}", "{0}");

                    if (ex.InnerException == null)
                    {
                        this.LoggingServiceInstance.LogUnexpected(String.Format(logText, ex.ToString()));

                        throw ex;
                    }
                    else
                    {
                        this.LoggingServiceInstance.LogUnexpected(String.Format(logText, ex.InnerException.ToString()));

                        // Reflection wraps exceptions thrown by the invoked method. Rethrowing the
                        // inner exception lets the caller see the method's own exception type and
                        // message.
                        throw ex.InnerException;
                    }
                }
            }
            else
            {
                // Names not found in the reflected table are handed to the base implementation.
                return base.InvokeMethod(target, methodName, args, proxyContext, out isVoid);
            }
        }

        /// <summary>
        /// This is an iterator, so the method scan, the logging and any exception happen only as
        /// the caller enumerates the result.
        /// </summary>
        protected override IEnumerable<MethodInformation> GetMethods(ProxyContext proxyContext)
        {
            if (proxyContext == null)
            {
                throw new ArgumentNullException("proxyContext");
            }

            MethodInfo[] methods = this.GetCallableMethods();

            foreach (MethodInfo method in methods)
            {
                String methodName = this.GetFullMethodName(method);

                MethodInformation methodInformation = null;

                try
                {
                    // SPWeb and SPSite parameters are left out of the published signature because
                    // InvokeMethod supplies them from SPContext.
                    ParameterInformation[] methodParameters = CreateParameters(this.GetCallableMethodParameters(method, false));

                    methodInformation = CreateMethod(methodName, method.ReturnType, GetODataTypeFromType(method.ReturnType), methodParameters);

                    LoggingServiceInstance.LogMedium(String.Format(
                        "{0} creating API-Method:   {1} {2}({3})",
                        this.GetType().Name,
                                methodInformation.ReturnType,
                                methodName,
                                String.Join(
                                    ", ",
                                    methodParameters.Select(p => (p.ParameterType) + " " + p.Name)
                                )));
                }
                catch (Exception ex)
                {
                    LoggingServiceInstance.LogUnexpected(ex.ToString());

                    throw;
                }

                yield return methodInformation;
            }

            // After the reflected methods, a parameterless ".ctor" entry is always added, matching
            // the InvokeConstructor overloads that create a new T.
            yield return CreateMethod(".ctor", null, ODataType.Void);
        }

        protected override IEnumerable<PropertyInformation> GetProperties(ProxyContext proxyContext)
        {
            if (proxyContext == null)
            {
                throw new ArgumentNullException("proxyContext");
            }

            // No properties are published for the target type.
            return new List<PropertyInformation>();
        }

        #endregion

        #region protected helpers

        protected MethodInfo[] GetCallableMethods()
        {
            this.InitCallableMethodsDictionary();

            return this.callableMethodsDict.Values.ToArray();
        }

        /// <summary>
        /// Returns null for an unknown name, which InvokeMethod takes as the signal to defer to the
        /// base class.
        /// </summary>
        protected MethodInfo GetCallableMethod(String methodName)
        {
            this.InitCallableMethodsDictionary();

            methodName = methodName.ToLowerInvariant();

            if (!this.callableMethodsDict.ContainsKey(methodName))
            {
                return null;
            }

            return this.callableMethodsDict[methodName];
        }

        /// <summary>
        /// With includeSharePointObjects false, SPWeb and SPSite parameters are removed from the
        /// cached array. For (SPSite s, Guid id) the result is just (Guid id).
        /// </summary>
        protected ParameterInfo[] GetCallableMethodParameters(MethodInfo method, Boolean includeSharePointObjects)
        {
            if (callableMethodParametersDict == null)
            {
                callableMethodParametersDict = new Dictionary<MethodInfo, ParameterInfo[]>();
            }

            if (!this.callableMethodParametersDict.ContainsKey(method))
            {
                this.callableMethodParametersDict.Add(method, method.GetParameters());
            }

            if (includeSharePointObjects)
            {
                return this.callableMethodParametersDict[method];
            }
            else
            {
                return this.callableMethodParametersDict[method].Where(m => ((m.ParameterType != typeof(SPWeb)) && (m.ParameterType != typeof(SPSite)))).ToArray();
            }
        }

        protected void InitCallableMethodsDictionary()
        {
            if (this.callableMethodsDict == null)
            {
                this.callableMethodsDict = new Dictionary<string, MethodInfo>();

                // Collects public static methods of classes marked with
                // ReflectionServerStubCallableAttribute (inherited marks count) and drops methods
                // marked with ReflectionServerStubIgnoreAttribute.
                MethodInfo[] methods = Assembly.GetExecutingAssembly().GetTypes().Where(t => t.IsDefined(typeof(ReflectionServerStubCallableAttribute), true)).SelectMany(c => c.GetMethods(BindingFlags.Static | BindingFlags.Public), (c, m) => new { t = c, m = m }).Where(a => !a.m.IsDefined(typeof(ReflectionServerStubIgnoreAttribute), true)).Select(a => a.m).ToArray();

                foreach (MethodInfo method in methods)
                {
                    String fullMethodName = this.GetFullMethodName(method).ToLowerInvariant();

                    // When two methods map to the same lower-cased name, the one met first in the
                    // scan keeps the name. The later one is only logged and cannot be called.
                    if (this.callableMethodsDict.ContainsKey(fullMethodName))
                    {
                        LoggingServiceInstance.LogUnexpected(String.Format("Another method with the name '{0}' is already marked as 'ServerStubCallable'. All API method names must be unambigous.", fullMethodName));
                    }
                    else
                    {
                        this.callableMethodsDict.Add(fullMethodName, method);
                    }
                }
            }
        }

        protected String GetFullMethodName(MethodInfo method)
        {
            // An ExposedName attribute on the declaring class or on the method replaces that part
            // of the name.
            String serverStubClassName = method.ReflectedType.IsDefined(typeof(ReflectionServerStubExposedNameAttribute), false) ? method.ReflectedType.GetCustomAttributes<ReflectionServerStubExposedNameAttribute>().FirstOrDefault().Name : method.ReflectedType.Name;

            String serverStubMethodName = method.IsDefined(typeof(ReflectionServerStubExposedNameAttribute), false) ? method.GetCustomAttributes<ReflectionServerStubExposedNameAttribute>().FirstOrDefault().Name : method.Name;

            // Class OrderApi with method Load gives "OrderApi_Load". With
            // [ReflectionServerStubExposedName("Orders")] on the class, it gives "Orders_Load".
            return string.Format("{0}_{1}", serverStubClassName, serverStubMethodName);
        }

        #endregion

        #region helpers

        /// <summary>
        /// Maps a CLR type to the OData category used in the published metadata.
        /// </summary>
        private ODataType GetODataTypeFromType(Type t)
        {
            if (t == typeof(void))
            {
                return ODataType.Void;
            }

            // The array check runs before the primitive check, so Int32[] is reported as Array and
            // not as Primitive.
            if (t.IsArray)
            {
                return ODataType.Array;
            }

            // Decimal and Nullable<Int32> are not IsPrimitive and match none of the listed types,
            // so they fall through to Complex.
            if (t.IsPrimitive || t == typeof(String) || t == typeof(Guid) || t == typeof(DateTime))
            {
                return ODataType.Primitive;
            }

            return ODataType.Complex;
        }
        private ParameterInformation[] CreateParameters(ParameterInfo[] methodParameters)
        {
            List<ParameterInformation> methodParametersList = new List<ParameterInformation>();
            foreach (ParameterInfo pInfo in methodParameters)
            {
                methodParametersList.Add(this.CreateParameter(pInfo.Name, pInfo.ParameterType, this.GetODataTypeFromType(pInfo.ParameterType)));
            }
            return methodParametersList.ToArray();
        }
        private ParameterInformation CreateParameter(String name, Type type, ODataType parameterODataType)
        {
            ParameterInformation parameterInformation = new ParameterInformation();

            parameterInformation.Name = name;
            parameterInformation.RESTfulParameterSource = RESTfulParameterSource.Default;
            parameterInformation.ParameterType = type;
            parameterInformation.ParameterODataType = parameterODataType;
            // Every published parameter is marked optional, with DBNull.Value as its default.
            parameterInformation.IsOptional = true;
            parameterInformation.DefaultValue = DBNull.Value;

            return parameterInformation;
        }
        private MethodInformation CreateMethod(String name, Type returnType, ODataType returnODataType, params ParameterInformation[] parameters)
        {
            MethodInformation methodInformation = new MethodInformation();

            methodInformation.Name = name;
            methodInformation.IsStatic = false;
            methodInformation.OperationType = OperationType.Default;
            methodInformation.ClientLibraryTargets = ClientLibraryTargets.All;
            methodInformation.OriginalName = name;
            methodInformation.WildcardPath = false;
            methodInformation.ReturnType = returnType;
            methodInformation.ReturnODataType = returnODataType;
            methodInformation.RESTfulExtensionMethod = false;
            methodInformation.ResourceUsageHints = ResourceUsageHints.None;
            methodInformation.RequiredRight = ResourceRight.None;

            // CreateMethod(".ctor", null, ODataType.Void) passes an empty params array, which adds
            // no parameters.
            if ((parameters != null) && (parameters.Length > 0))
            {
                foreach (ParameterInformation pInfo in parameters)
                {
                    methodInformation.Parameters.Add(pInfo);
                }
            }

            return methodInformation;
        }

        #endregion
    }
}
