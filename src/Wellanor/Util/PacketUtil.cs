/*
 * Byte helpers for packets: Combine concatenates arrays, optionally behind a 4-byte type prefix,
 * SubArray copies a slice, and Unpack turns MessagePack bytes into an object.
 */
using UnityEngine;
using System;
using MsgPack;

namespace Wellanor.Util
{
	public class PacketUtil
	{
		public PacketUtil()
		{
		}
		
		/// <summary>
		/// Combine the specified byte[] sets with type number in front of it.
		/// </summary>
		/// <param name='type'>
		/// Type.
		/// </param>
		/// <param name='args'>
		/// Arguments.
		/// </param>
		public static  byte[] Combine(int type, params byte[][] args)
	    {
			// BitConverter uses the machine's byte order, so the prefix is little-endian on
			// little-endian hosts. With no arrays, only these 4 bytes are returned.
			byte[] type_bytes = BitConverter.GetBytes(type);
			if(args.Length == 0) return type_bytes;
			int length = 0;
			
			foreach (byte[] array in args)
			{
				length += array.Length;
			}
			
			// Example: type 7 with arrays of 2 and 3 bytes gives 4 + 5 = 9 bytes, with the arrays
			// following in argument order.
			byte[] all = new byte[type_bytes.Length + length];
			Buffer.BlockCopy(type_bytes, 0, all, 0, type_bytes.Length);
			int seek = type_bytes.Length;
			
			foreach (byte[] array in args)
			{
				Buffer.BlockCopy(array, 0, all, seek, array.Length);
				seek = seek + array.Length;
			}

			return all;
	    }
		
		public static  byte[] Combine(params byte[][] args)
	    {
			// Unlike the typed overload, passing no arrays gives null.
			if(args.Length == 0) return null;
			
			int length = 0;
			foreach (byte[] array in args)
			{
				length += array.Length;
			}

			byte[] all = new byte[length];
			
			int seek = 0;
			
			foreach (byte[] array in args)
			{
				Buffer.BlockCopy(array, 0, all, seek, array.Length);
				seek = seek + array.Length;
			}

			return all;
	    }
		
		public static T[] SubArray<T>(T[] data, int index, int length)
		{
			T[] result = new T[length];
			// Buffer.BlockCopy counts index and length in bytes, not elements, and accepts only
			// arrays of primitive types.
			Buffer.BlockCopy(data, index, result, 0, length);
			return result;
		}

		public static T Unpack<T>(byte[] data)
		{ 
			try 
			{
				ObjectPacker packer = new ObjectPacker(); 
				T obj = packer.Unpack<T>(data);
				return obj;
			} 
			catch (Exception e)
			{
				// Failures are logged and give default(T), so callers must check for null or zero.
				Debug.Log(e.Message);
				return default(T); 
			}
		}
	}
}
