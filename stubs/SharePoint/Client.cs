// Stand-in for SharePoint Server 2013's server-stub framework (Microsoft.SharePoint.Client in Microsoft.SharePoint.dll):
// no client service is hosted here; the base types exist so the library's reflection stubs compile.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Microsoft.SharePoint.Client
{
    [Flags] public enum ClientLibraryTargets { None = 0, NonRESTful = 1, RESTful = 2, All = 3 }
    public enum ODataType { Void, Primitive, Complex, Array, Basic }
    public enum OperationType { Default, Read, Write }
    [Flags] public enum ResourceUsageHints { None = 0 }
    [Flags] public enum ResourceRight { None = 0 }
    public enum RESTfulParameterSource { Default, Path, QueryString, Body }

    public class ProxyContext { }

    public class ClientValue
    {
        public object Value { get; set; }
        public T ConvertTo<T>() { return (T)Convert.ChangeType(Value, typeof(T)); }
    }
    public class ClientValueCollection : List<ClientValue> { }
    public class NamedClientValueCollection : Dictionary<string, ClientValue> { }

    public class ParameterInformation
    {
        public string Name { get; set; }
        public RESTfulParameterSource RESTfulParameterSource { get; set; }
        public Type ParameterType { get; set; }
        public ODataType ParameterODataType { get; set; }
        public bool IsOptional { get; set; }
        public object DefaultValue { get; set; }
    }
    public class MethodInformation
    {
        public MethodInformation() { Parameters = new List<ParameterInformation>(); }
        public string Name { get; set; }
        public bool IsStatic { get; set; }
        public OperationType OperationType { get; set; }
        public ClientLibraryTargets ClientLibraryTargets { get; set; }
        public string OriginalName { get; set; }
        public bool WildcardPath { get; set; }
        public Type ReturnType { get; set; }
        public ODataType ReturnODataType { get; set; }
        public bool RESTfulExtensionMethod { get; set; }
        public ResourceUsageHints ResourceUsageHints { get; set; }
        public ResourceRight RequiredRight { get; set; }
        public List<ParameterInformation> Parameters { get; private set; }
    }
    public class PropertyInformation
    {
        public string Name { get; set; }
        public bool IsStatic { get; set; }
        public ODataType PropertyODataType { get; set; }
        public bool ExcludeFromDefaultRetrieval { get; set; }
        public Type PropertyType { get; set; }
        public bool ReadOnly { get; set; }
        public bool RequiredForHttpPutRequest { get; set; }
        public object DefaultValue { get; set; }
        public string OriginalName { get; set; }
        public string RESTfulPropertyType { get; set; }
        public ResourceRight RequiredRight { get; set; }
    }

    /// <summary>Exposes a server type to client calls: its properties and methods by reflection.</summary>
    public abstract class ServerStub
    {
        protected abstract Guid TargetTypeId { get; }
        protected abstract string TargetTypeScriptClientFullName { get; }
        protected abstract Type TargetType { get; }
        protected virtual ClientLibraryTargets ClientLibraryTargets { get { return ClientLibraryTargets.All; } }
        protected virtual object GetProperty(object target, string propName, ProxyContext proxyContext)
        {
            var property = TargetType.GetProperty(propName);
            return property == null ? null : property.GetValue(target, null);
        }
        protected virtual object InvokeConstructor(XmlNodeList args, ProxyContext proxyContext) { return Activator.CreateInstance(TargetType); }
        protected virtual object InvokeConstructor(ClientValueCollection args, ProxyContext proxyContext) { return Activator.CreateInstance(TargetType); }
        protected virtual object InvokeMethod(object obj, string methodName, XmlNodeList args, ProxyContext proxyContext, out bool isVoid)
        {
            throw new InvalidOperationException("The method " + methodName + " is not callable.");
        }
        protected virtual object InvokeMethod(object target, string methodName, ClientValueCollection args, ProxyContext proxyContext, out bool isVoid)
        {
            throw new InvalidOperationException("The method " + methodName + " is not callable.");
        }
        protected virtual IEnumerable<MethodInformation> GetMethods(ProxyContext proxyContext) { return Enumerable.Empty<MethodInformation>(); }
        protected virtual IEnumerable<PropertyInformation> GetProperties(ProxyContext proxyContext) { return Enumerable.Empty<PropertyInformation>(); }
        protected string GetMemberName(string name, ProxyContext proxyContext) { return name; }
        protected void CheckBlockedMethod(string methodName, ProxyContext proxyContext) { }
    }

    /// <summary>Converts a server value type for client calls.</summary>
    public abstract class ValueTypeConverter
    {
        protected abstract Type TargetType { get; }
        protected abstract ClientLibraryTargets ClientLibraryTargets { get; }
        protected abstract string TargetTypeScriptClientFullName { get; }
        protected virtual IEnumerable<PropertyInformation> GetProperties(ProxyContext proxyContext) { return Enumerable.Empty<PropertyInformation>(); }
        protected virtual object GetProperty(object target, string propertyName, ProxyContext proxyContext)
        {
            var property = TargetType.GetProperty(propertyName);
            return property == null ? null : property.GetValue(target, null);
        }
        protected virtual object CustomCreateFrom(NamedClientValueCollection values, ProxyContext context) { return Activator.CreateInstance(TargetType); }
    }
}

namespace Microsoft.SharePoint.Navigation
{
    public class SPNavigationNode
    {
        public string Title { get; set; }
        public string Url { get; set; }
    }
}
