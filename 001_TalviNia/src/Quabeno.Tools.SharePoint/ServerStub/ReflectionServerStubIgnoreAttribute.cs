/*
 * Placed on a public static method of a callable class, it keeps that method out of the exposed
 * method table.
 */
using System;

namespace Quabeno.Tools.SharePoint.ServerStub
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    internal class ReflectionServerStubIgnoreAttribute : Attribute
    {
        public ReflectionServerStubIgnoreAttribute()
        {
        }
    }
}
