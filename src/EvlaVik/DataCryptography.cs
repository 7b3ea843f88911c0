/*
 * Provides two reversible byte transforms used when packing bundles. The first is TripleDES in ECB
 * mode with its own length-marking padding; the second is a bytewise complement-and-XOR with an
 * eight-byte repeating key. Each encrypt method has a matching decrypt that must be given the same
 * key (and IV for TripleDES). The library padding is switched off, so the TripleDES pair relies on
 * each other's padding rule.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

namespace EvlaVik
{
    /// <summary>
    /// Class for TripleDES and naive bit encryption with padding.
    /// </summary>
	public class DataCryptography
	{
		/// <summary>
		/// Encrypts plaintext stream to a cipherText byte arrayusing TripleDES.
		/// </summary>
		/// <returns>The encrypt data.</returns>
		/// <param name="data">Data.</param>
		/// <param name="Key">Key.</param>
		/// <param name="IV">IV.</param>
		public static byte[] TripleDESEncryptData(byte[] data, byte[] Key, byte[] IV)
		{
			// Empty input throws, so a zero-length payload cannot be packed.
			if (data == null || data.Length <= 0)
				throw new ArgumentNullException("plainText");
			if (Key == null || Key.Length <= 0)
				throw new ArgumentNullException("Key");
			if (IV == null || IV.Length <= 0)
				throw new ArgumentNullException("Key");
			
			byte[] encrypted;
			
			// Create a new TripleDESCryptoServiceProvider object with the specified key and IV. 
			using (TripleDESCryptoServiceProvider tdesAlg = new TripleDESCryptoServiceProvider()) 
			{
				tdesAlg.Key = Key;
				tdesAlg.IV = IV;
				tdesAlg.Mode = CipherMode.ECB;
				tdesAlg.Padding = PaddingMode.None;

				// Always adds one to eight bytes, each holding the pad length: 13 bytes pad to 16
				// with three 3s, and 16 bytes pad to 24 with eight 8s. The final byte therefore
				// always tells the decryptor how much to strip.
				int bytesCount = (data.Length / 8 + 1) * 8;
				byte[] padBytes = new byte[bytesCount];
				data.CopyTo(padBytes, 0);
				for(int i = data.Length; i < bytesCount; i++) 
				{
					padBytes[i] = (byte)(bytesCount - data.Length);
				}
				
				ICryptoTransform encryptor = tdesAlg.CreateEncryptor(tdesAlg.Key, tdesAlg.IV);
				
				// Create the streams used for encryption. 
				using (MemoryStream msEncrypt = new MemoryStream()) 
				{
					using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
					{
						Debug.Log("Data length: " + data.Length);
						//Write all data to the stream.
						csEncrypt.Write(padBytes, 0, padBytes.Length);
						// With PaddingMode.None the output length equals the padded input length,
						// a multiple of 8.
						csEncrypt.FlushFinalBlock();
						encrypted = msEncrypt.ToArray();
						Debug.Log("Encrypted length: " + encrypted.Length);
					}
				}
			}
			
			// Return the encrypted bytes from the memory stream. 
			return encrypted;
		}
		
		/// <summary>
		/// Decrypts specified cipherText to a byte array and strips its padding.
		/// </summary>
		/// <returns>The decrypted buffer.</returns>
		/// <param name="cipherText">Cipher text.</param>
		/// <param name="Key">Key.</param>
		/// <param name="IV">IV.</param>
		public static byte[] TripleDESDecryptData(byte[] cipherText, byte[] Key, byte[] IV)
		{
			if (cipherText == null || cipherText.Length <= 0)
				throw new ArgumentNullException("cipherText");
			if (Key == null || Key.Length <= 0)
				throw new ArgumentNullException("Key");
			if (IV == null || IV.Length <= 0)
				throw new ArgumentNullException("Key");
			
			byte[] plainText = null;
			
			// Create an TripleDESCryptoServiceProvider object with the specified key and IV. 
			using (TripleDESCryptoServiceProvider tdesAlg = new TripleDESCryptoServiceProvider())
			{
				tdesAlg.Key = Key;
				tdesAlg.IV = IV;
				tdesAlg.Mode = CipherMode.ECB;
				tdesAlg.Padding = PaddingMode.None;
				
				ICryptoTransform decryptor = tdesAlg.CreateDecryptor(tdesAlg.Key, tdesAlg.IV);
				
				// Create the streams used for decryption. 
				using (MemoryStream msDecrypt = new MemoryStream(cipherText))
				{
					using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
					{
						Debug.Log("CipherText length: " + cipherText.Length);

						//Read data from the stream.
						plainText = new byte[msDecrypt.Length];
						// The buffer is sized to the ciphertext because, with no library padding,
						// the decrypted block data is exactly as long as the ciphertext.
						csDecrypt.Read(plainText, 0, (int)msDecrypt.Length);
						// The last byte is the pad count written by TripleDESEncryptData; e.g. 24
						// decrypted bytes ending in 8 leave 16 bytes of data.
						int paddedBytes = plainText[plainText.Length-1];
						int bytesCount = plainText.Length-paddedBytes;
						byte[] finalBytes = new byte[bytesCount];
						Buffer.BlockCopy(plainText, 0, finalBytes, 0, bytesCount);
						plainText = finalBytes;
						Debug.Log("PlainText length: " + plainText.Length);
					}
				}
			}
			return plainText;
		}
		
		/// <summary>
		/// Each byte becomes ~src ^ key[i % 8], so key needs at least eight bytes; output length
		/// equals input length and no padding is added.
		/// </summary>
		public static byte[] NaiveBitEncryptData(byte[] src, byte[] key)
		{
			byte[] dst = new byte[src.Length];
			int i;
			// The block loop stops at src.Length-8, leaving the last one to eight bytes (or all
			// bytes when there are eight or fewer) to the tail loop, which gives the same result
			// through key[i % 8]; e.g. 17 bytes run blocks at 0 and 8, then one tail byte.
			for (i=0;i<src.Length-8;i+=8)
			{
				dst[i]   = (byte)(~src[i]   ^ key[0]);
				dst[i+1] = (byte)(~src[i+1] ^ key[1]);
				dst[i+2] = (byte)(~src[i+2] ^ key[2]);
				dst[i+3] = (byte)(~src[i+3] ^ key[3]);
				dst[i+4] = (byte)(~src[i+4] ^ key[4]);
				dst[i+5] = (byte)(~src[i+5] ^ key[5]);
				dst[i+6] = (byte)(~src[i+6] ^ key[6]);
				dst[i+7] = (byte)(~src[i+7] ^ key[7]);
			}
			for (;i<src.Length;++i)
			{
				dst[i] = (byte)(~src[i] ^ key[i%8]);
			}

			return dst;
		}
		
		/// <summary>
		/// Inverts NaiveBitEncryptData because ~a ^ k equals ~(a ^ k): with key byte 0x0F, 0x00
		/// encrypts to 0xF0, and 0xF0 decrypts to ~(0xFF) = 0x00.
		/// </summary>
		public static byte[] NaiveBitDecryptData(byte[] src, byte[] key)
		{
			byte[] dst = new byte[src.Length];
			int i;
			for (i=0;i<src.Length-8;i+=8)
			{
				dst[i]   = (byte)~(src[i]   ^ key[0]);
				dst[i+1] = (byte)~(src[i+1] ^ key[1]);
				dst[i+2] = (byte)~(src[i+2] ^ key[2]);
				dst[i+3] = (byte)~(src[i+3] ^ key[3]);
				dst[i+4] = (byte)~(src[i+4] ^ key[4]);
				dst[i+5] = (byte)~(src[i+5] ^ key[5]);
				dst[i+6] = (byte)~(src[i+6] ^ key[6]);
				dst[i+7] = (byte)~(src[i+7] ^ key[7]);
			}
			for (;i<src.Length;++i)
			{
				dst[i] = (byte)~(src[i] ^ key[i%8]);
			}

			return dst;
		}
	}
}
