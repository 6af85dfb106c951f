using System;

namespace Quabeno.Tools.SharePoint.Search
{
    /// <summary>
    /// An attribute object pertaining to managed-property mapping.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    internal class ManagedPropertyMappingAttribute : Attribute
    {
        /// <summary>
        /// Constructs a new instance of type <see cref="ManagedPropertyMappingAttribute" />.
        /// </summary>
        /// <param name="managedPropertyName">Managed-property name to map value.</param>
        public ManagedPropertyMappingAttribute(string managedPropertyName)
            : base()
        {
            // Null and empty names both throw, but a whitespace name is accepted. This keeps
            // ManagedPropertyName non-null for GetHashCode and Equals.
            if (string.IsNullOrEmpty(managedPropertyName))
            {
                throw new ArgumentNullException("managedPropertyName");
            }

            this.ManagedPropertyName = managedPropertyName;
        }

        /// <summary>
        /// Managed-proeprty name that returns value used in this attribute of type <see cref="ManagedPropertyMappingAttribute" />.
        /// </summary>
        public string ManagedPropertyName { get; private set; }

        #region

        /// <summary>
        /// Serves as a hash function for the current <see cref="ManagedPropertyMappingAttribute" /> of type <see cref="Object" />.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ManagedPropertyName.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current <see cref="ManagedPropertyMappingAttribute" /> of type <see cref="Object" />.
        /// </summary>
        public override bool Equals(object obj)
        {
            var otherAttribute = obj as ManagedPropertyMappingAttribute;

            // The names are compared with the default string Equals, which is ordinal and
            // case-sensitive. This matches the string hash used by GetHashCode.
            return otherAttribute != null && this.ManagedPropertyName.Equals(otherAttribute.ManagedPropertyName);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            return this.ManagedPropertyName;
        }

        #endregion
    }
}
