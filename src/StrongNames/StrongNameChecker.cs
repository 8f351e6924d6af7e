/*
 * Chooses a sandbox trust level for an assembly file. If the native strong-name check reports a
 * verified signature, the file's bytes are loaded reflection-only to read its public key token,
 * which is compared byte by byte against a fixed token list. A match returns TrustLevel.Trusted;
 * anything else returns the caller's default. MarshalByRefObject lets callers use it across
 * application domains.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace StrongNames {
	internal class StrongNameChecker : MarshalByRefObject {
        private static readonly byte[][] TrustedPublicKeyTokens;

		[MethodImpl(MethodImplOptions.NoInlining)]
		static StrongNameChecker() {
			AppStartup.Bootstrap.Initialize();
			TrustedPublicKeyTokens = new byte[][] {
				new byte[] { 0x28, 0x44, 0x02, 0xEF, 0x8D, 0x11, 0x07, 0x42 },
				new byte[] { 0x53, 0x29, 0x3A, 0x37, 0x5C, 0x09, 0x6F, 0xF0 }
			};
		}

		[DllImport("mscoree.dll", EntryPoint = "StrongNameSignatureVerificationEx", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool StrongNameSignatureVerificationEx(string filePath, [MarshalAs(UnmanagedType.I1)]bool forceVerification, [MarshalAs(UnmanagedType.I1)]ref bool wasVerified);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Sandbox.AppDomainSandbox.TrustLevel CheckTrustLevel(string filepath, Sandbox.AppDomainSandbox.TrustLevel defaultLevel) {
			try {
				bool wasVerified = false;
				// Forcing verification makes the native check run regardless of skip settings; a
				// true return counts only if wasVerified is also set.
				if (StrongNameSignatureVerificationEx(filepath, true, ref wasVerified)) {
					if (wasVerified) {
						byte[] publicKeyToken; {
							Assembly assembly; {
								using (FileStream stream = File.OpenRead(filepath)) {
									using (BinaryReader reader = new BinaryReader(stream)) {
										assembly = Assembly.ReflectionOnlyLoad(reader.ReadBytes((int)reader.BaseStream.Length));
									}
								}
							}
							publicKeyToken = assembly.GetName().GetPublicKeyToken();
						}

						foreach (byte[] trustedToken in TrustedPublicKeyTokens) {
							// A token of a different length cannot match, so it is skipped without
							// comparing bytes.
							if (publicKeyToken.Length == trustedToken.Length) {
								bool matches = true;
								for (int i = 0; i < publicKeyToken.Length; i++) {
									if (publicKeyToken[i] != trustedToken[i]) {
										matches = false;
										break;
									}
								}

								if (matches) {
									return Sandbox.AppDomainSandbox.TrustLevel.Trusted;
								}
							}
						}
					}
				}
			} catch { }
			// Reached on no match and after any exception from the native call, the file read or
			// the load.
			return defaultLevel;
		}

		internal static bool IsEnabled() {
			return true;
		}

		internal static bool IsDisabled() {
			return false;
		}
	}
}
