/*
 * Marks a class whose public static methods the reflection server stub exposes.
 */
using System;

namespace Quabeno.Tools.SharePoint.ServerStub
{	
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	internal class ReflectionServerStubCallableAttribute : Attribute
	{	
		public ReflectionServerStubCallableAttribute()
		{
		}
	}
}
