/*
 * Bit flags for master page kinds. All sets all eight low bits.
 */
using System;

namespace Quabeno.Tools.SharePoint.Extensions
{
    [Flags]
    internal enum MasterPageTypes
    {
        None = 0x00,
        Master = 0x01,
        CustomMaster = 0x02,
        All = 0xFF
    }
}
