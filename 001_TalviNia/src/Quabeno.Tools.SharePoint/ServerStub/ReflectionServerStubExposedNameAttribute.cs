/*
 * Gives a class or a method a replacement name in the exposed "Class_Method" name. The constructor
 * rejects a null or whitespace name.
 */
using Quabeno.Tools.Core.Extensions;

using System;

namespace Quabeno.Tools.SharePoint.ServerStub
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    internal class ReflectionServerStubExposedNameAttribute : Attribute
    {
        public ReflectionServerStubExposedNameAttribute(String name)
        {
            if (name.IsNullOrWhitespace())
            {
                throw new ArgumentException("Name cannot be null or empty.");
            }

            this.Name = name;
        }

        public String Name { get; private set; }
    }
}
