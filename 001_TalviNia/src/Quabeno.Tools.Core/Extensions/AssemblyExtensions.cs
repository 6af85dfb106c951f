using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace Quabeno.Tools.Core.Extensions
{
    /// <summary>
    /// Contains helpers methods for <see cref="Assembly"/>
    /// </summary>
    internal static class AssemblyExtensions
    {
        /// <summary>
        /// Caches whether a given assembly is a debug build.
        /// </summary>
        /// <remarks>The amount of possible assembly definitions during runtime
        /// is limited. Thus, it is no problem to cache a dictionary of all
        /// program assemblies and their debug state.</remarks>
        private static Dictionary<string, bool> isDebugBuildCache = new Dictionary<string, bool>();

        /// <summary>
        /// Returns whether a assembly was built using Debug settings.
        /// </summary>
        /// <param name="assembly"><see cref="Assembly"/> instance.</param>
        /// <returns>True if instance was built using Debug settings,
        /// false otherwise.</returns>
        public static bool IsDebugBuild( this Assembly assembly )
        {
            if ( assembly == null )
            {
                throw new ArgumentNullException( "assembly" );
            }

            // Add cached value if not existing
            if ( !isDebugBuildCache.ContainsKey( assembly.FullName ) )
            {
                isDebugBuildCache[ assembly.FullName ] = false;

                foreach ( object o in assembly.GetCustomAttributes( false ) )
                {
                    if ( o is DebuggableAttribute )
                    {
                        var d = (DebuggableAttribute)o;
                        isDebugBuildCache[ assembly.FullName ] = d.IsJITTrackingEnabled;
                    }
                }
            }

            // Return cached value
            return isDebugBuildCache[ assembly.FullName ];
        }
    }
}
