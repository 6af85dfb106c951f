/*
 * Turns a SecureString into an ordinary managed string by copying it into unmanaged memory,
 * reading it out and zeroing that memory.
 */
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
            var unmanagedString = IntPtr.Zero;
            string result;
            try
            {
                // The finally block zeroes and frees the unmanaged copy even when reading it
                // fails. The returned managed string itself is not cleared.
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                result = Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
            return result;
        }
    }
}
