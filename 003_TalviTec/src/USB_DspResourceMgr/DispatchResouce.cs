using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace TalviTec.USB_DspResourceMgr
{
    /// <summary>
    /// This module dispatches the resources without CLR.
    /// </summary>
    public static class DispatchResouce
    {
        /// <summary>
        /// Guards Initialize; the static constructor runs once per AppDomain on its own.
        /// </summary>
        static private object lo = new object();
        static bool isd = false;
        static bool iid = false;
        static bool ind = false;
        static bool iod = false;
        static bool ipd = false;
        private const int sks = 32;
        private const int mm = 1143178598;

        /// <summary>
        /// The result code of attach() or deetch().
        /// 0 = succeeive, other or less 0 = fail.
        /// </summary>
        private static int m_st;
        /// <summary>
        /// The encrypted key.
        /// </summary>
        private static byte[] mJ;
        /// <summary>
        /// The encrypted security ID.
        /// </summary>
        private static byte[] mk = {
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00
        };
        /// <summary>
        /// Attach the given security ID with the resource etc.
        /// </summary>
        /// <param name="id">The security ID to make unique.</param>
        /// <param name="arg">The address of key strings.</param>
        /// <returns>0 or positive = successive, -1 = fail.</returns>
        [DllImport("usbDspResMgr.dll")]
        public static extern int attach(int id,
                                        IntPtr arg);
        /// <summary>
        /// Dettach the given security ID from the resource etc.
        /// </summary>
        /// <param name="a1">unused. Previous implementation was address of registry subkey string</param>
        /// <param name="a2">unused. (previously address of registry value name was)</param>
        /// <returns>0 or positive = successive, -1 = fail.</returns>
        [DllImport("usbDspResMgr.dll")]
        public static extern int detach(IntPtr a1, IntPtr a2);
        /// <summary>
        /// This class is a static class, so it is not need to construct.
        /// </summary>
        static DispatchResouce()
        {
            /* Randomize security ID for istance-program identification. */
            if (!isd)
            {
                // The 32 random bytes in mJ are handed to attach and later used as the AES-256 key
                // in Initialize, so a new value exists per process.
                RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

                mJ = new byte[sks];
                rng.GetBytes(mJ);

                if (!ind)
                {
                    mk[6] ^= mk[3];
                    ind = true;
                }

                IntPtr junk_ptr = IntPtr.Zero;
                try
                {
                    // Allocating inside a constrained finally region keeps junk_ptr assigned even
                    // if a thread abort occurs, so the outer finally always frees it.
                    System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                    try{ }
                    finally
                    {
                        junk_ptr = Marshal.AllocCoTaskMem(mJ.Length);
                    }
                    Marshal.Copy(mJ, 0, junk_ptr, mJ.Length);
                    m_st = DispatchResouce.attach(mm, junk_ptr);
                }
                finally
                {
                    // The native buffer is freed right after attach, so the native side must copy
                    // the key during the call.
                    if (junk_ptr != IntPtr.Zero)
                        Marshal.FreeCoTaskMem(junk_ptr);
                }
                if (!iod)
                {
                    mk[12] += 35;
                    iod = true;
                }
                /* If attach() succeeded, then module is initialized. */
                if (m_st == 0)
                {
                    isd = true;
                }
            }
        }
        /// <summary>
        /// Initialize resouce.
        /// This method does not call before calling this.
        /// </summary>
        /// <returns>0 or positive = succeeive, else fail.</returns>
        public static int Initialize()
        {
            lock (lo)
            {
                // Runs the encrypt-and-detach step at most once, and only after attach succeeded.
                if (!iid && m_st == 0)
                {
                    RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                    byte[] iv = new byte[16];
                    byte[] _k = null;

                    /* Randomize IV key. */
                    rng.GetBytes(iv);
                    if (ind && !ipd)
                    {
                        mk[3] = 33;
                        ipd = true;
                    }
                    // AES-256 with a 128-bit block and a fresh random IV each call; the 16-byte
                    // input becomes 32 bytes because of PKCS7 padding.
                    using (AesManaged aesAlg = new AesManaged())
                    {
                        aesAlg.KeySize = 256;
                        aesAlg.BlockSize = 128;
                        ICryptoTransform ict = aesAlg.CreateEncryptor(mJ, iv);

                        _k = ict.TransformFinalBlock(mk, 0, mk.Length);
                        ict.Dispose();
                    }
                    IntPtr junk_ptr = IntPtr.Zero;
                    IntPtr junk_ptr2 = IntPtr.Zero;
                    try
                    {
                        System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                        try { }
                        finally
                        {
                            junk_ptr = Marshal.AllocCoTaskMem(iv.Length);
                            junk_ptr2 = Marshal.AllocCoTaskMem(_k.Length);
                        }
                        Marshal.Copy(iv, 0, junk_ptr, iv.Length);
                        Marshal.Copy(_k, 0, junk_ptr2, _k.Length);
                        // m_st is overwritten with detach's status, so later calls return that
                        // status again.
                        m_st = detach(junk_ptr, junk_ptr2);
                    }
                    finally
                    {
                        if (junk_ptr != IntPtr.Zero)
                            Marshal.FreeCoTaskMem(junk_ptr);
                        if (junk_ptr2 != IntPtr.Zero)
                            Marshal.FreeCoTaskMem(junk_ptr2);
                    }
                }

                /* If this state is succeeive, the resource has been released. */
                if (m_st == 0)
                {
                    iid = true;
                }

                // Callers treat only 0 as success; a failed result is returned on every call after
                // it.
                return m_st;
            }
        }
    }
}
