/*
 * Encrypts and decrypts byte arrays, strings and files with Rijndael, and protects strings with
 * Windows DPAPI. Every Rijndael path gets its transform from GetEncryptor or GetDecryptor, which
 * cache one transform per key/IV pair in per-thread hashtables. When a core operation throws, the
 * matching cache entry is dropped, so the next call builds a fresh transform. Overloads without an
 * IV pass the key itself as the IV, and the Default overloads supply the class's built-in key or
 * entropy. The byte and string wrappers log failures and return a fallback value, while the file
 * and DPAPI methods let exceptions reach the caller.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace App.Security
{
    #region Encrypt
    [Obfuscation(Exclude = false, Feature = "stringencryption")]
    internal static class RijndaelCipher {

        /// <summary>
        /// Because the field is ThreadStatic, each thread has its own table and sees null at first.
        /// That is why GetEncryptor creates the table lazily: a field initializer would run for
        /// only one thread.
        /// </summary>
        [ThreadStatic]
        private static Hashtable encryptCache;
        [ThreadStatic]
        private static Hashtable decryptCache;
        private static byte[] defaultKey;
        /// <summary>
        /// This is the DPAPI entropy used by ProtectLocal and UnprotectLocal. Data protected with
        /// it can only be unprotected with the same string.
        /// </summary>
        private static string defaultEntropy;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static RijndaelCipher()
        {
            // This runs before the fields below are assigned. If it reached a Default method on
            // this same thread, that method would see a null key or entropy.
            AppStartup.Bootstrap.Initialize();
            defaultEntropy = "ChannelPackager.xml";
            defaultKey = new byte[] {
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
            };
        }

        /// <summary>
        /// Builds the cache key by Base64-encoding the key, then appending the encoded IV. For
        /// example, key {1,2,3} with IV {4,5,6} gives "AQID" + "BAUG" = "AQIDBAUG".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetCacheKey(object k, object e) {
            string k1 = Convert.ToBase64String((byte[])k);
            // This is a reference comparison, not a content comparison. When the key array is
            // passed as its own IV, only "AQID" is used. Two separate arrays with equal bytes get
            // a longer key and therefore a separate cache entry.
            if (k == e) {
                return k1;
            }
            string k2 = Convert.ToBase64String((byte[])e);
            return k1 + k2;
        }
        
        /// <summary>
        /// Returns the cached encryptor for this key/IV pair, or creates one and stores it, so
        /// repeated calls on one thread reuse a single transform.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ICryptoTransform GetEncryptor(object k, object e) {
            ICryptoTransform transform;
            string k1 = GetCacheKey(k, e);
            if (encryptCache == null) {
                encryptCache = new Hashtable();
            }
            transform = (ICryptoTransform)encryptCache[k1];
            
            if (transform == null) {
                RijndaelManaged algo = new RijndaelManaged();
                algo.KeySize = 256;
                transform = algo.CreateEncryptor((byte[])k, (byte[])e);
                encryptCache[k1] = transform;
            }
            
            return transform;
        }
        
        /// <summary>
        /// The table is assumed to exist. It always does here, because this is only reached after
        /// GetEncryptor ran on the same thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RemoveEncryptorCache(object k, object e) {
            string k1 = GetCacheKey(k, e);
            encryptCache.Remove(k1);
        }
        
        /// <summary>
        /// Mirrors GetEncryptor, using the per-thread decryptor table.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ICryptoTransform GetDecryptor(object k, object e) {
            ICryptoTransform transform;
            string k1 = GetCacheKey(k, e);
            if (decryptCache == null) {
                decryptCache = new Hashtable();
            }
            transform = (ICryptoTransform)decryptCache[k1];
            
            if (transform == null) {
                RijndaelManaged algo = new RijndaelManaged();
                algo.Padding = PaddingMode.ISO10126;
                transform = algo.CreateDecryptor((byte[])k, (byte[])e);
                decryptCache[k1] = transform;
            }
            
            return transform;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RemoveDecryptorCache(object k, object e) {
            string k1 = GetCacheKey(k, e);
            decryptCache.Remove(k1);
        }
        
        #region Byte Array

        /// <summary>
        /// Pushes the whole input through a write-mode CryptoStream into memory. FlushFinalBlock
        /// pads and emits the last block: with the default 16-byte block and PKCS7 padding, 20
        /// input bytes become 32, and 16 bytes also become 32.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] EncryptBytesCore(object b, object k, object e) {
            using (MemoryStream to = new MemoryStream()) {
                ICryptoTransform ict = GetEncryptor(k, e);
                try {
                    using (CryptoStream cs = new CryptoStream(to, ict, CryptoStreamMode.Write)) {
                        cs.Write((byte[])b, 0, ((byte[])b).Length);
                        cs.FlushFinalBlock();
                    }
                    return to.ToArray();
                }
                catch {
                    RemoveEncryptorCache(k, e);
                    throw;
                }
            }
        }

        /// <summary>
        /// The key doubles as the IV, so it must be exactly one block long (16 bytes at the default
        /// block size) for CreateEncryptor to accept it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] EncryptBytesDefaultIv(object b, object k) {
            return EncryptBytesWithIv(b, k, k);
        }

        /// <summary>
        /// Any failure is logged and an empty array is returned. Even empty input encrypts to one
        /// 16-byte padding block, so a zero-length result only comes from a failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] EncryptBytesWithIv(object b, object k, object e) {
            try {
                return EncryptBytesCore(b, k, e);
            }
            catch (Exception ex) {
                Diagnostics.Logger.AppendLog_Error("此方法异常。加密解密时异常！" + "，异常！" + ex + ResourceStrings.StringLookup.GetString2(18444) + ex.ToString(), false);
            }
            return new byte[0];
        }
        #endregion

        #region String             

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EncryptString(object s, object k) {
            return EncryptStringWithIv(s, k, k);
        }

        /// <summary>
        /// Encodes the string as UTF-8, encrypts it and returns Base64. A non-string argument fails
        /// the cast inside the try, so it is logged and returns string.Empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EncryptStringWithIv(object s, object k, object e) {
            try {
                byte[] inByte = System.Text.Encoding.UTF8.GetBytes((string)s);
                return Convert.ToBase64String(EncryptBytesCore(inByte, k, e));
            }
            catch (Exception ex) {
                Diagnostics.Logger.AppendLog_Error("此方法异常。加密：" + "时异常！" + ex + ResourceStrings.StringLookup.GetString2(18444) + ex.ToString(), false);
            }
            return string.Empty;
        }
        
        /// <summary>
        /// Same flow as EncryptBytesCore with the decryptor. A wrong key, IV or padding usually
        /// surfaces at FlushFinalBlock as a CryptographicException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] DecryptBytesCore(object b, object k, object e) {
            using (MemoryStream to = new MemoryStream()) {
                ICryptoTransform ict = GetDecryptor(k, e);
                try {
                    using (CryptoStream cs = new CryptoStream(to, ict, CryptoStreamMode.Write)) {
                        cs.Write((byte[])b, 0, ((byte[])b).Length);
                        cs.FlushFinalBlock();
                    }
                    return to.ToArray();
                }
                catch {
                    RemoveDecryptorCache(k, e);
                    throw;
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] DecryptBytesDefaultIv(object b, object k) {
            return DecryptBytesWithIv(b, k, k);
        }
       
        /// <summary>
        /// On failure, the same input array instance is returned, so the caller gets the original
        /// bytes back.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] DecryptBytesWithIv(object b, object k, object e) {
            try {
                return DecryptBytesCore(b, k, e);
            }
            catch (Exception ex) {
                // The input is logged as hex without separators; for example {0xAB,0x01} is
                // written as "AB01".
                Diagnostics.Logger.AppendLog_Error("此方法异常。解密：" + System.BitConverter.ToString((byte[])b).Replace("-", "") + "时异常！" + ex + ResourceStrings.StringLookup.GetString2(18444) + ex.ToString(), false);
            }
            return (byte[])b;
        }
        #endregion

        #region String

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DecryptString(object s, object k) {
            return DecryptStringWithIv(s, k, k);
        }

        /// <summary>
        /// Reverses EncryptStringWithIv in three steps: Base64 decode, decrypt, then UTF-8 decode.
        /// On any failure the input string is returned as is, so text that was never encrypted
        /// passes through unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DecryptStringWithIv(object s, object k, object e) {
            try {
                byte[] inByte = Convert.FromBase64String((string)s);          
                byte[] toByte = DecryptBytesCore(inByte, k, e);         
                return System.Text.Encoding.UTF8.GetString(toByte);
            }
            catch (Exception ex) {
                Diagnostics.Logger.AppendLog_Error("此方法异常已处理。解密：" + s + "时异常！" + ex + ResourceStrings.StringLookup.GetString2(18444) + ex.ToString(), true);
            }
            return (string)s;
        }
        #endregion

        #region File           

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void EncryptToFile(object s, object fp, object k) {
            EncryptToFileWithIv(s, fp, k, k);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void EncryptToFileWithIv(object s, object fp, object k, object e) {
            // FileMode.Create truncates an existing file. The final padded block is written when
            // the CryptoStream is disposed at the end of its using block, before the file closes.
            using (FileStream fs = new FileStream((string)fp, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) {
                ICryptoTransform ict = GetEncryptor(k, e);
                try {
                    using (CryptoStream cs = new CryptoStream(fs, ict, CryptoStreamMode.Write)) {
                        byte[] bs = new UTF8Encoding().GetBytes((string)s);
                        for (int bi = 0; bi < bs.Length; bi++) {
                            byte tb = bs[bi];
                            cs.WriteByte(tb);
                        }
                    }
                }
                catch {
                    RemoveEncryptorCache(k, e);
                    throw;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DecryptFromFile(object fp, object k) {
            return DecryptFromFileWithIv(fp, k, k);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DecryptFromFileWithIv(object fp, object k, object e) {
            using (FileStream fs = new FileStream((string)fp, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                ICryptoTransform ict = GetDecryptor(k, e);
                try {
                    // StreamReader decodes the decrypted stream, defaulting to UTF-8, which
                    // matches what EncryptToFileWithIv writes. Padding errors appear while reading
                    // to the end.
                    using (CryptoStream cs = new CryptoStream(fs, ict, CryptoStreamMode.Read)) {
                        using (StreamReader sr = new StreamReader(cs)) {
                            return sr.ReadToEnd();
                        }
                    }
                }
                catch {
                    RemoveDecryptorCache(k, e);
                    throw;
                }
            }
        }
        #endregion

        #region Dpapi（Data Protection API）
        /// <summary>
        /// Converts the text and the entropy string to UTF-8, protects the text with DPAPI under
        /// the given scope, and returns Base64. Exceptions are not caught.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ProtectWithScope(DataProtectionScope dps, object s, object sKey) {
            byte[] inBytes;
            byte[] entropy;
            byte[] protectedBytes;

            inBytes = Encoding.UTF8.GetBytes((string)s);

            entropy = Encoding.UTF8.GetBytes((string)sKey);

            protectedBytes = ProtectedData.Protect(inBytes, entropy, dps);
            return Convert.ToBase64String(protectedBytes);
        }

        /// <summary>
        /// Unprotect succeeds only with the same entropy string and a scope context that can open
        /// the data. Otherwise ProtectedData throws a CryptographicException to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string UnprotectWithScope(DataProtectionScope dps, object s, object sKey) {
            byte[] entropy;
            byte[] protectedBytes;
            byte[] toBytes;

            protectedBytes = Convert.FromBase64String((string)s);

            entropy = Encoding.UTF8.GetBytes((string)sKey);
            toBytes = ProtectedData.Unprotect(protectedBytes, entropy, dps);
            return Encoding.UTF8.GetString(toBytes);
        }
        #endregion

        #region Simple Usage

        /// <summary>
        /// The built-in key goes through EncryptString, so it is also the IV.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EncryptStringDefault(object s) {
            return EncryptString(s, defaultKey);
        }

        /// <summary>
        /// A value that fails to decrypt comes back unchanged, as DecryptStringWithIv returns its
        /// input.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DecryptStringDefault(object s) {
            return DecryptString(s, defaultKey);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void EncryptToFileDefault(object s, object fp) {
            EncryptToFile(s, fp, defaultKey);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DecryptFromFileDefault(object fp) {
            return DecryptFromFile(fp, defaultKey);
        }

        /// <summary>
        /// Uses LocalMachine scope with the class's built-in entropy string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ProtectLocal(object s) {
            return ProtectLocalWithEntropy(s, defaultEntropy);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string UnprotectLocal(object s) {
            return UnprotectLocalWithEntropy(s, defaultEntropy);
        }

        /// <summary>
        /// LocalMachine scope lets any process on the same machine unprotect the data if it
        /// supplies the same entropy.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ProtectLocalWithEntropy(object s, object sKey) {
            return ProtectWithScope(DataProtectionScope.LocalMachine, s, sKey);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string UnprotectLocalWithEntropy(object s, object sKey) {
            return UnprotectWithScope(DataProtectionScope.LocalMachine, s, sKey);
        }

        #endregion
    }
    #endregion
}
