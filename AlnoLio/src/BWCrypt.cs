/*
 * Encrypts strings with AES under a key that is the SHA-256 hash of a pass phrase, and returns
 * base64 of a fresh random IV followed by the ciphertext.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace AlnoLio
{
	// AES with a key derived from a pass phrase; the output is base64 (IV first).
	public class BWCrypt
	{
		public static readonly BWCrypt Default = new BWCrypt("AlnoLio");
		private readonly byte[] _key;

		private BWCrypt(string passPhrase)
		{
			using (SHA256 sha = SHA256.Create())
				_key = sha.ComputeHash(Encoding.UTF8.GetBytes(passPhrase));
		}

		public string encrypt(string s)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = _key;
				aes.GenerateIV();
				byte[] data = Encoding.UTF8.GetBytes(s);
				byte[] enc = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
				// For example, 5 bytes of text pad to one 16-byte block, and with the 16-byte IV
				// that gives 32 bytes, or 44 base64 characters.
				byte[] res = new byte[aes.IV.Length + enc.Length];
				aes.IV.CopyTo(res, 0);
				enc.CopyTo(res, aes.IV.Length);
				return Convert.ToBase64String(res);
			}
		}
	}
}
