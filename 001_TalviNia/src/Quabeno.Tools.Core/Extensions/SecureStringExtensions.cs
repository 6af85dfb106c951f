using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Quabeno.Tools.Core.Extensions
{
    internal static class SecureStringExtensions
    {
        public static string ToPlainText(this SecureString secureString)
        {
            if (secureString == null)
            {
                return null;
            }
            var intPtr = IntPtr.Zero;
            string result;
            try
            {
                intPtr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                result = Marshal.PtrToStringUni(intPtr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(intPtr);
            }
            return result;
        }
    }
}
