/*
 * Wraps DTLS method pointers from the native library in SslMethod objects, held in public static
 * fields. The static constructor fills all five fields the first time the class is used. Each
 * wrapper passes false as the owner flag to Base.
 */
using System;
using System.Runtime.CompilerServices;
using OpenSSL.Core.Interop;

namespace OpenSSL.Core
{
    /// <summary>
    /// Specifies the available SSL/TLS methods.
    /// </summary>
    public class SslMethod : Base
    {
        #region Properties and Fields

        public static SslMethod DTLS_client_method;
        public static SslMethod DTLSv1_method;
        public static SslMethod DTLSv1_server_method;
        public static SslMethod DTLSv1_client_method;
        public static SslMethod DTLSv1_2_client_method;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Private, so instances come only from the static constructor, one for each native method
        /// getter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private SslMethod(IntPtr ptr, bool owner)
            : base(ptr, owner)
        {
        }

        /// <summary>
        /// Initializes all fields in the static class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static SslMethod()
        {
            // Each getter's returned pointer is wrapped as is; nothing checks it for zero before
            // wrapping.
            DTLS_client_method = new SslMethod(Native.DTLS_client_method(), false);
            DTLSv1_method = new SslMethod(Native.DTLSv1_method(), false);
            DTLSv1_server_method = new SslMethod(Native.DTLSv1_server_method(), false);
            DTLSv1_client_method = new SslMethod(Native.DTLSv1_client_method(), false);
            DTLSv1_2_client_method = new SslMethod(Native.DTLSv1_2_client_method(), false);
        }


        #endregion
    }
}
