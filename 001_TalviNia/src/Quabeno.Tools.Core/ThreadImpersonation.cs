/*
 * Logs on with the given credentials through LogonUser, using an interactive logon, and
 * impersonates the resulting token on the current thread. The impersonation lasts until Dispose
 * undoes it and closes the token, so the object belongs in a using block. A failed logon throws a
 * Win32Exception carrying the system error code.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;

namespace Quabeno.Tools.Core
{
    /// <summary>
    /// Impersonation a user to get access to a network path.
    /// </summary>
    /// <example><code>
    /// using (new ThreadImpersonation("domain", "username", "password"))
    /// {
    ///     // you have access to network path now
    /// }
    /// </code></example>
    internal class ThreadImpersonation : IDisposable
    {
        #region DLLImports
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the failure code after a false return.
        /// </summary>
        [DllImport( "advapi32.dll", SetLastError = true )]
        private static extern bool LogonUser( string lpszUsername, string lpszDomain, string lpszPassword,
           int dwLogonType, int dwLogonProvider, ref IntPtr phToken );

        [DllImport( "kernel32.dll", CharSet = CharSet.Auto )]
        private static extern bool CloseHandle( IntPtr handle );
        #endregion
        #region constants
        private const int Logon32ProviderDefault = 0;
        private const int Logon32LogonInteractive = 2;
        #endregion
        #region private variables
        private IntPtr userToken;
        private WindowsImpersonationContext impersonationContext;
        #endregion
        #region constructor
        [PermissionSet( SecurityAction.Demand, Name = "FullTrust" )]
        public ThreadImpersonation( string domain, string username, string password )
        {
            userToken = new IntPtr( 0 );

            // The token must start as zero because LogonUser fills it through the ref parameter.
            userToken = IntPtr.Zero;

            if ( !( LogonUser( username, domain, password, Logon32LogonInteractive, Logon32ProviderDefault, ref userToken ) ) )
            {
                throw new Win32Exception( Marshal.GetLastWin32Error() );
            }

            // Only the identity is disposed here; the impersonation context stays active until
            // Dispose.
            using ( WindowsIdentity wi = new WindowsIdentity( userToken ) )
            {
                impersonationContext = wi.Impersonate();
            }
        }
        #endregion

        bool IsInContext { get { return ( impersonationContext != null ); } }

        #region IDisposable implementation

        [PermissionSet( SecurityAction.Demand, Name = "FullTrust" )]
        public void Dispose()
        {
            // Repeated calls do nothing, because the context is set to null at the end.
            if ( !IsInContext )
            {
                return;
            }

            impersonationContext.Undo();

            // The token is closed only after impersonation has been undone.
            if ( userToken != IntPtr.Zero )
            {
                CloseHandle( userToken );
            }

            impersonationContext = null;
        }
        #endregion
    }
}
