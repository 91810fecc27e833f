/*
 * Computes MD5 digests as 32-character lowercase hex strings. The string overload hashes the
 * string's UTF-8 bytes, and IconInfo uses the byte overload for icon data.
 */
using System.Text;
using System.Security.Cryptography;

namespace Wellanor.Util
{
	public class HashUtil
	{
		public HashUtil()
		{
		}
		
		public static class MD5 // MD5CryptoServiceProvider
		{
			public static string GetHash(string data)
			{
				byte[] bts = Encoding.UTF8.GetBytes(data);
				return Compute(bts);
			}
			
			public static string GetHash(byte[] data)
			{
				return Compute(data);
			}

			private static string Compute(byte[] fromData)
			{
				System.Security.Cryptography.MD5 md =
						new MD5CryptoServiceProvider();
				
				byte[] hashBytes = md.ComputeHash(fromData);

				StringBuilder sb = new StringBuilder();

				for (int i = 0; i < hashBytes.Length; i++)
				{
					// "x2" writes each byte as two lowercase hex digits, keeping a leading zero,
					// e.g. 10 becomes "0a".
					sb.Append(hashBytes[i].ToString("x2"));
				}

				return sb.ToString();
			}
		}
	}
}
