/*
 * Compresses and decompresses whole byte arrays in zlib format through Ionic's ZlibStream. The ref
 * parameters are only read, never reassigned.
 */
using UnityEngine;
using System.IO.Compression;
using Ionic.Zlib;

namespace Wellanor.Util
{
	public static class DeflateUtil
	{
		public static byte[] Compress(ref byte[] rawInput)
		{
			byte[] deflatedBuffer = ZlibStream.CompressBuffer(rawInput);
			return deflatedBuffer;
		}
		
		public static byte[] Decompress(ref byte[] deflatedInput)
		{
			byte[] rawBuffer = ZlibStream.UncompressBuffer(deflatedInput);
			return rawBuffer;
		}
	}
}
