/*
 * Turns text into Base64 AES-CBC ciphertext and back, deriving the key from a passphrase and salt
 * with PasswordDeriveBytes. Encrypt and Decrypt take the same seven settings, and a string
 * decrypts only if all of them match the ones used to encrypt it: passphrase, salt, hash name,
 * iteration count, IV string and key size.
 */
#region Using

using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

#endregion

internal class RijndaelSimple
{
	#region Static members

	public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
	{
		byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
		byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);
		byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

		// ReSharper disable once ObsoleteTypeUsageInspection
		PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);
		// keySize is in bits, so 128 yields a 16-byte key and 256 a 32-byte key; the IV string
		// must encode to 16 ASCII bytes, the AES block size.
		byte[] keyBytes = password.GetBytes(keySize / 8);
		Aes symmetricKey = Aes.Create();
		symmetricKey.Mode = CipherMode.CBC;
		ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

		byte[] cipherTextBytes;
		using (MemoryStream memoryStream = new MemoryStream())
		{
			using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
			{
				cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
				// Writes the final padded block; without it the last partial block would be
				// missing from memoryStream.ToArray() below.
				cryptoStream.FlushFinalBlock();
				cipherTextBytes = memoryStream.ToArray();
				memoryStream.Close();
				cryptoStream.Close();
			}
		}

		return Convert.ToBase64String(cipherTextBytes);
	}

	public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
	{
		byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
		byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);
		byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

		// ReSharper disable once ObsoleteTypeUsageInspection
		PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);
		byte[] keyBytes = password.GetBytes(keySize / 8);
		Aes symmetricKey = Aes.Create();
		symmetricKey.Mode = CipherMode.CBC;
		ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);
		int decryptedByteCount = 0;
		int byteCount;
		// CBC padding makes the ciphertext at least as long as the plaintext, so a buffer of the
		// ciphertext's length always holds the result.
		byte[] plainTextBytes = new byte[cipherTextBytes.Length];

		using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes))
		{
			using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
			{
				// Reads until the stream reports 0 bytes; decryptedByteCount ends at the unpadded
				// length, which bounds the UTF-8 decode below.
				while ((byteCount = cryptoStream.Read(plainTextBytes, decryptedByteCount, plainTextBytes.Length - decryptedByteCount)) > 0)
					decryptedByteCount += byteCount;
				memoryStream.Close();
				cryptoStream.Close();
			}
		}

		return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
	}
	#endregion
}
