/*
 * Hashes and encrypts strings and byte arrays. A hash appends a fixed byte array to the input and
 * hashes the result with one shared algorithm. If SHA-256 cannot be created, it falls back to
 * SHA-1 and then MD5. Encryption uses Windows DPAPI for the current user, with the same byte array
 * as extra entropy; strings are UTF-8 encoded and ciphertext is base64. DataProtectionExtensions
 * shortens the hex hash and, in debug mode, puts the raw input in front of it.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using CSharp.Toolkit.Logging;

namespace Crestron.Zalbera.Presentation.Core.Utilities {
	public class DataProtection {
		private const string Tag = "data.protection";
		/// <summary>
		/// One instance is shared by all callers, so the lock in Hash(byte[]) serializes
		/// ComputeHash on it.
		/// </summary>
		private static readonly HashAlgorithm HashAlgorithm;
		private static readonly byte[] Entropy;

		static DataProtection() {
			// Replace with the deployment's entropy bytes.
			Entropy = new byte[] {
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
			};

			HashAlgorithm = CreateHashingAlgorithm();
			HashAlgorithm.Initialize();
		}

		/// <summary>
		/// Each creation failure is logged. Only an MD5 failure is rethrown, which makes the static
		/// constructor fail.
		/// </summary>
		private static HashAlgorithm CreateHashingAlgorithm() {
			try {
				return SHA256.Create();
			} catch (Exception exc) {
				Log.Error(Tag, "hash.algorithm.create  EXCEPTION  {0}", exc);
			}

			try {
				return SHA1.Create();
			} catch (Exception exc) {
				Log.Error(Tag, "hash.algorithm.create  EXCEPTION  {0}", exc);
			}

			try {
				return MD5.Create();
			} catch (Exception exc) {
				Log.Error(Tag, "hash.algorithm.create  EXCEPTION  {0}", exc);
				throw;
			}
		}

		private static string ToHexString(byte[] bytes) {
			var c = new char[bytes.Length * 2];
			for (var i = 0; i < bytes.Length; i++) {
				var n = bytes[i] >> 4;
				// For n=11, (1>>31)&-7 is 0, so 55+11=66 gives 'B'. For n=3, (-7>>31) is -1 and
				// &-7 gives -7, so 55+3-7=51 gives '3'.
				c[i * 2] = (char) (55 + n + ((n - 10 >> 31) & -7));
				n = bytes[i] & 0xF;
				c[i * 2 + 1] = (char) (55 + n + ((n - 10 >> 31) & -7));
			}
			return new string(c).ToLower();
		}

		public static string Hash(string input) {
			// Null, empty or whitespace-only input returns an empty string instead of a hash.
			if (string.IsNullOrWhiteSpace(input)) {
				return string.Empty;
			}
			return ToHexString(Hash(Encoding.UTF8.GetBytes(input)));
		}

		public static byte[] Hash(byte[] input) {
			var joined = new byte[input.Length + Entropy.Length];
			Buffer.BlockCopy(input, 0, joined, 0, input.Length);
			Buffer.BlockCopy(Entropy, 0, joined, input.Length, Entropy.Length);
			lock (HashAlgorithm) {
				return HashAlgorithm.ComputeHash(joined);
			}
		}

		public static string Encrypt(string input) {
			if (string.IsNullOrWhiteSpace(input)) {
				return string.Empty;
			}
			return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(input)));
		}

		public static string Decrypt(string input) {
			if (string.IsNullOrWhiteSpace(input)) {
				return string.Empty;
			}
			// Invalid base64 throws here. Unprotect fails for data protected under a different
			// user.
			var raw = Decrypt(Convert.FromBase64String(input));
			return Encoding.UTF8.GetString(raw);
		}

		public static byte[] Encrypt(byte[] input) {
			return ProtectedData.Protect(input, Entropy, DataProtectionScope.CurrentUser);
		}

		public static byte[] Decrypt(byte[] input) {
			return ProtectedData.Unprotect(input, Entropy, DataProtectionScope.CurrentUser);
		}
	}

	public class DataProtectionExtensions {
		private const int HashTruncation = 12;

		public static readonly DataProtectionExtensions Instance = new DataProtectionExtensions();

		// Set by the application from its settings' debug mode.
		public bool IsDebugMode { get; set; }

		public string Hash(string input) {
			var hashed = DataProtection.Hash(input);
			// A SHA-256 hex hash of 64 characters is cut to its first 12. An empty result stays
			// empty.
			if (hashed.Length > HashTruncation) {
				hashed = hashed.Substring(0, HashTruncation);
			}
			if (!IsDebugMode) {
				return hashed;
			}
			// In debug mode the result is the original input followed by the truncated hash in
			// brackets.
			return input + " [" + hashed + "]";
		}
	}
}
