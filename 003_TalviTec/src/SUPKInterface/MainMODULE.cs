using System.Runtime.InteropServices;
using System;
using System.Text;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using TalviTec.USB_DspResourceMgr;

namespace TalviTec.SUPKInterface
{
    /// <summary>
    /// Holds a per-process random secret given once to the native signer; CalcSign refuses work if
    /// that setup failed.
    /// </summary>
    class MainMODULE
    {
        /// <summary>
        /// Limit the size of the character string.
        /// </summary>
        private const int MAX_D_LENGTH = (10 * 1024 * 1024);
        /// <summary>
        /// Limit the size of the character string.
        /// </summary>
        private const int MAX_S_LENGTH = 1024;

        /// <summary>
        /// 32 random bytes: the first 16 are the AES IV and the last 16 the AES-128 key in
        /// CalcSign, and they must match what nkz_i received.
        /// </summary>
        private static byte[] ss;
        /// <summary>
        /// The result code of nkz_i().
        /// 0 = successive, other or less 0 = fail.
        /// </summary>
        private static int m_st;
        /// <summary>
        /// This function initialize JWT Signature library.
        /// </summary>
        /// <param name="pSS">shared key</param>
        /// <returns>0 or positive = successive, else fail.</returns>
        [DllImport("supkBase64.dll")]
        public static extern int nkz_i(IntPtr pSS);

        /// <summary>
        /// Sign data (caller have to call nkz_d() after calling this function.)
        /// </summary>
        /// <param name="dl">length of header</param>
        /// <param name="pD">header</param>
        /// <param name="kl">length of payload</param>
        /// <param name="pK">payload</param>
        /// <param name="sel">optional: must be 0 if not used.</param>
        /// <param name="pSe">optional: can be a null if not used.</param>
        /// <returns>0 or positive = successive, else fail.</returns>
        [DllImport("supkBase64.dll")]
        public static extern int nkz_s(int dl, IntPtr pD,
                                        int kl, IntPtr pK,
                                        int sel, IntPtr pSe,
                                        int  a,
                                        out int sSi, out IntPtr pSi);
        /// <summary>
        /// The method releases allocated memory area if needed.
        /// </summary>
        [DllImport("supkBase64.dll")]
        public static extern void nkz_d(IntPtr p);

        /// <summary>
        /// This module dispatches.
        /// </summary>
        static MainMODULE()
        {
            try
            {
                RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

                ss = new byte[32];
                rng.GetBytes(ss);
                IntPtr junk_ptr = IntPtr.Zero;
                try
                {
                    System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                    try { }
                    finally
                    {
                        junk_ptr = Marshal.AllocCoTaskMem(ss.Length);
                    }
                    Marshal.Copy(ss, 0, junk_ptr, ss.Length);
                    m_st = nkz_i(junk_ptr);
                }
                finally
                {
                    if (junk_ptr != IntPtr.Zero)
                        Marshal.FreeCoTaskMem(junk_ptr);
                }
            }
            catch (Exception)
            {
                // 102 marks a managed exception during setup; CalcSign then returns it on every
                // call.
                m_st = 102;
            }
        }
        /// <summary>
        /// The method calculates JWT signature.
        /// </summary>
        /// <param name="h">header</param>
        /// <param name="p">payload</param>
        /// <param name="k">RSA private key</param>
        /// <param name="s">IV Key string</param>
        /// <param name="a">Character code of IV Key string</param>
        /// <returns>0 or positive = successive, else fail.</returns>
        public static int CalcSign(byte[] h, byte[] p, byte[] k, byte[] s, int a,
                                    out string g)
        {
            // Failed initialization is passed straight back.
            if (m_st != 0)
            {
                g = null;
                return m_st;
            }
            // Limits are 10 MiB for header and payload and 1024 bytes for the optional string;
            // codes 300, 302 and 304 say which one was exceeded.
            if (h.Length > MAX_D_LENGTH)
            {
                g = null;
                return 300;
            }
            if (p.Length > MAX_D_LENGTH)
            {
                g = null;
                return 302;
            }
            if (s != null && s.Length > MAX_S_LENGTH)
            {
                g = null;
                return 304;
            }
            // Base64url with no padding, joined as "header.payload", e.g. "+/=" characters become
            // "-_" with '=' dropped.
            string j = Convert.ToBase64String(h).TrimEnd("=".ToCharArray()).Replace('/', '_').Replace('+', '-');
            j += ".";
            j += Convert.ToBase64String(p).TrimEnd("=".ToCharArray()).Replace('/', '_').Replace('+', '-');

            byte[] k0 = Encoding.ASCII.GetBytes(j);
            byte[] k1;
            int l = 0;
            int st;
            byte[] iv_key = new byte[16];
            byte[] enc_iv_key = new byte[16];
            byte[] tmp;
            IntPtr junk_ptr = IntPtr.Zero;
            IntPtr junk_ptr2 = IntPtr.Zero;
            IntPtr junk_ptr3 = IntPtr.Zero;
            IntPtr junk_ptr4 = IntPtr.Zero;

            Array.Copy(ss, 16, enc_iv_key, 0, 16);
            Array.Copy(ss, 0, iv_key, 0, 16);
            // 暗号化
            using (AesManaged aesAlg = new AesManaged())
            {
                // AES128, CBC
                aesAlg.KeySize = 128;
                aesAlg.BlockSize = 128; // AESの場合は128bit固定
                // Initial vector(初期ベクトル)生成
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(enc_iv_key, iv_key);
                // The signing input reaches native code only AES-encrypted with ss; the native
                // side must decrypt with the same key.
                k1 = encryptor.TransformFinalBlock(k0, 0, k0.Length);
                encryptor.Dispose();
            }
            if (s != null)
            {
                l = s.Length;
            }
            try
            {
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                try { }
                finally
                {
                    junk_ptr2 = Marshal.AllocCoTaskMem(k1.Length);
                    junk_ptr3 = Marshal.AllocCoTaskMem(k.Length);
                    // When s is null or empty, junk_ptr4 stays zero and is passed as a null
                    // pointer with length 0.
                    if (l > 0)
                    {
                        junk_ptr4 = Marshal.AllocCoTaskMem(l);
                    }
                }
                Marshal.Copy(k1, 0, junk_ptr2, k1.Length);
                Marshal.Copy(k, 0, junk_ptr3, k.Length);
                if (l > 0)
                {
                    Marshal.Copy(s, 0, junk_ptr4, s.Length);
                }
                // l is reused to receive the output length, and junk_ptr receives a native buffer
                // released only through nkz_d.
                st = nkz_s(k1.Length, junk_ptr2,
                                k.Length, junk_ptr3,
                                l, junk_ptr4,
                                a,
                                out l, out junk_ptr);
                if (l > 0)
                {
                    tmp = new byte[l];
                    Marshal.Copy(junk_ptr, tmp, 0, l);
                    g = Encoding.ASCII.GetString(tmp);
                }
                else
                {
                    g = null;
                }
            }
            finally
            {
                if (junk_ptr2 != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(junk_ptr2);
                if (junk_ptr3 != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(junk_ptr3);
                if (junk_ptr4 != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(junk_ptr4);
                // Native output must be released with nkz_d, not FreeCoTaskMem.
                if (junk_ptr != IntPtr.Zero)
                    nkz_d(junk_ptr);
            }
            return st;
        }
    }
}
