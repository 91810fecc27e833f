/*
 * Exposes PacketUtil's SubArray and Unpack as extension methods on byte arrays, forwarding each
 * call unchanged.
 */
namespace Wellanor.Util
{
	public static class ByteArrayExtension
	{
		public static byte[] SubArray(this byte[] data, int index, int length)
		{
			return PacketUtil.SubArray(data, index, length);
		}

		public static T Unpack<T>(this byte[] data)
		{
			return PacketUtil.Unpack<T>(data);
		}
	}
}
