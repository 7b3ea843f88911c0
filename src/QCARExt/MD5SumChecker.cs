using System;
using System.Security.Cryptography;

namespace QCARExt
{
	/// <summary>
	/// Compares data with an MD5 sum given as hex text in any case.
	/// </summary>
	public static class MD5SumChecker
	{
		public enum Md5SumResult
		{
			Same,
			NotSame,
			Invalid
		}
		
		public static Md5SumResult Check(byte[] data, string md5)
		{
			if (data == null || string.IsNullOrEmpty(md5))
				return Md5SumResult.Invalid;
			
			string actual;
			using (MD5 hasher = MD5.Create()) {
				actual = BitConverter.ToString(hasher.ComputeHash(data)).Replace("-", string.Empty);
			}
			return string.Equals(actual, md5.Trim(), StringComparison.OrdinalIgnoreCase) ? Md5SumResult.Same : Md5SumResult.NotSame;
		}
	}
}
