using System;

namespace Quabeno.Tools.SharePoint.Extensions
{
    /// <summary>
    /// Provides types of master page refrences where the main master page or a substitiution master page (or special application page container) is being used
    /// </summary>
    [Flags]
    internal enum MasterPageTypes
    {
        /// <summary>
        /// No master file
        /// </summary>
        None = 0x00,

        /// <summary>
        /// The primary master
        /// </summary>
        Master = 0x01,

        /// <summary>
        /// A custom master page (or special application page container)
        /// </summary>
        CustomMaster = 0x02,

        /// <summary>
        /// All master pages
        /// </summary>
        All = 0xff
    }
}
