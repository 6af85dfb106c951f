/*
 * Names the property-bag entry that an entity property maps to, and checks which property types
 * that mapping accepts.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Quabeno.Tools.SharePoint.Data
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    internal class PropertyBagMappingAttribute : Attribute
    {
        #region CONSTRUCTORS

        public PropertyBagMappingAttribute(string propertyBagName)
        {
            this.PropertyBagName = propertyBagName;
        }

        #endregion

        #region PROPERTIES
        public virtual string PropertyBagName { get; private set; }
        #endregion

        #region METHODS

        internal bool IsAllowedType(Type type)
        {
            // Only the exact types string, int and DateTime pass. Nullable forms such as int? or
            // DateTime?, and other numeric types such as long, are rejected.
            return type == typeof(string) || type == typeof(int) || type == typeof(DateTime);
        }
        #endregion
    }
}
