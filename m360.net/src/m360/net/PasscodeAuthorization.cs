/*
 * Builds a passcode authorization from two random values. Authorize makes a fresh 16-byte sender
 * nonce and takes the receiver nonce from Required. It joins the receiver nonce, the passcode and
 * the sender nonce, takes the SHA-256 of the UTF-8 bytes and returns the lowercase hex digest
 * together with both nonces. The other side can recompute the hash only if it joins the three
 * strings in that same order.
 */
using System.Security.Cryptography;
using System.Text;

using m360.net.messaging.data;
using m360.net.messaging.error;

namespace m360.net
{
	public class PasscodeAuthorization
	{
		/// <summary>
		/// One shared cryptographic generator supplies the sender nonce for every instance.
		/// </summary>
		private static readonly RNGCryptoServiceProvider RandomGenerator = new RNGCryptoServiceProvider();

		public AuthorizationRequired Required { get; set; }

		private static string ToString(byte[] input)
		{
			if (input == null || input.Length == 0)
				return string.Empty;

			var hex = new StringBuilder();
			foreach (byte b in input)
			{
				hex.AppendFormat("{0:x2}", b);
			}

			return hex.ToString();
		}

		private static byte[] ToBytes(string input)
		{
			if (string.IsNullOrEmpty(input))
				return new byte[0];

			return Encoding.UTF8.GetBytes(input);
		}

		/// <summary>
		/// The order is receiver, code, sender, and a blank part is dropped rather than kept as a
		/// gap. With no receiver nonce, "1234" and sender "ab" give "1234ab".
		/// </summary>
		private static string Combine(string code, string sender, string receiver)
		{
			var text = new StringBuilder();
			if (!string.IsNullOrWhiteSpace(receiver))
				text.Append(receiver);
			if (!string.IsNullOrWhiteSpace(code))
				text.Append(code);
			if (!string.IsNullOrWhiteSpace(sender))
				text.Append(sender);

			return text.ToString();
		}

		private static string Hash(string code, string sender, string receiver)
		{
			// A SHA-256 digest is 32 bytes, so ToString returns 64 lowercase hex characters.
			var bytes = SHA256.Create().ComputeHash(ToBytes(Combine(code, sender, receiver)));

			return ToString(bytes);
		}

		private static string CreateNonce()
		{
			// Sixteen random bytes, each written as two hex digits, give a 32-character nonce.
			var nonce = new byte[16];
			RandomGenerator.GetBytes(nonce);

			var text = new StringBuilder();
			foreach (byte b in nonce)
			{
				text.AppendFormat("{0:x2}", b);
			}

			return text.ToString();
		}
		
		public Authorization Authorize(string passcode)
		{
			// A null, empty or whitespace passcode yields no Authorization at all.
			if (string.IsNullOrWhiteSpace(passcode))
				return null;

			var sender = CreateNonce();
			// Without a Required challenge the receiver nonce is empty, and Combine then leaves it
			// out of the hashed text.
			var receiver = Required != null ? Required.Nonce : string.Empty;
			var result = Hash(passcode, sender, receiver);

			return new Authorization
			{
				Code = result,
				SenderNonce = sender,
				ReceiverNonce = receiver
			};
		}
	}
}
