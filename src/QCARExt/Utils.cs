using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using EvlaVik;

namespace QCARExt
{
	public static class Utils
	{
		/// <summary>
		/// Returns null when the key is absent or its value was not written by
		/// SetEncryptedPlayerPrefString.
		/// </summary>
		public static string GetEncryptedPlayerPrefString(string key)
		{
			if (!PlayerPrefs.HasKey(key))
				return null;
			try {
				byte[] data = Convert.FromBase64String(PlayerPrefs.GetString(key));
				return Encoding.UTF8.GetString(DataCryptography.NaiveBitDecryptData(data, BundleCryptoConfig.Naive_Bit_Crypto_Key_Ver2_0_0));
			}
			catch (FormatException) {
				if (Config.EnableDebugError())
					Debug.LogError("Encrypted pref is corrupt: " + key);
				return null;
			}
		}

		/// <summary>
		/// Stores the value naive-bit encrypted and Base64 encoded, so the pref file holds no plain text.
		/// </summary>
		public static void SetEncryptedPlayerPrefString(string key, string value)
		{
			byte[] data = DataCryptography.NaiveBitEncryptData(Encoding.UTF8.GetBytes(value ?? string.Empty), BundleCryptoConfig.Naive_Bit_Crypto_Key_Ver2_0_0);
			PlayerPrefs.SetString(key, Convert.ToBase64String(data));
		}

		/// <summary>
		/// The web service answers its queries with naive-bit encrypted UTF-8 text.
		/// </summary>
		public static string DecryptNaiveBitEncryptedResponse(byte[] response)
		{
			if (response == null)
				return null;
			return Encoding.UTF8.GetString(DataCryptography.NaiveBitDecryptData(response, BundleCryptoConfig.Naive_Bit_Crypto_Key_Ver2_0_0));
		}

		/// <summary>
		/// Takes a list of three numbers or numeric strings; anything else throws.
		/// </summary>
		public static Vector3 ListToVector3(IList list)
		{
			if (list == null || list.Count != 3)
				throw new ArgumentException("A vector needs a list of 3 numbers");
			return new Vector3(ToFloat(list[0]), ToFloat(list[1]), ToFloat(list[2]));
		}

		/// <summary>
		/// Writes the components as strings, the form the configs use for every value.
		/// </summary>
		public static List<object> Vector3ToList(Vector3 v)
		{
			return new List<object> { v.x.ToString(CultureInfo.InvariantCulture), v.y.ToString(CultureInfo.InvariantCulture), v.z.ToString(CultureInfo.InvariantCulture) };
		}

		/// <summary>
		/// An id becomes a folder name and part of a pref key, so it must be one plain path segment, as
		/// RemoteImageInfo checks its own.
		/// </summary>
		public static bool IsPlainName(string name)
		{
			return name.Length > 0 && name != "." && name != ".."
				&& name == Path.GetFileName(name)
				&& name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
		}

		private static float ToFloat(object value)
		{
			if (value is string)
				return float.Parse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture);
			if (value is long || value is double || value is int || value is float)
				return Convert.ToSingle(value, CultureInfo.InvariantCulture);
			throw new FormatException("Not a number: " + value);
		}
	}
}
