/*
 * Adds license validation flags, each a distinct power of two starting at 512, so several failures
 * combine into one Int64 and each can be tested separately.
 */
using Quabeno.Tools.Core.Licensing;

using System;

namespace Quabeno.Tools.SharePoint.Services.Licensing
{
    internal class ProductLicenseValidationCode : LicenseValidationCode
    {
        #region Constants

        public const Int64 ExpiredByDate = 512;

        public const Int64 ExpiredByDays = 1024;

        public const Int64 InvalidFarmId = 2048;

        public const Int64 InvalidProductId = 4096;

        public const Int64 InvalidProductVersion = 8192;

        public const Int64 InvalidWebFrontendServers = 16384;

        #endregion
    }
}
