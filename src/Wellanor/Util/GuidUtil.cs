/*
 * Compares two GUIDs by value.
 */
using System;

namespace Wellanor.Util
{
	public class GuidUtil
	{
		public GuidUtil()
		{
		}
		
		public static bool IsSame(Guid guid1, Guid guid2)
		{
			return guid1.Equals(guid2);
		}
	}
}
