/*
 * Deep-copies an object by serializing it with BinaryFormatter into memory and reading it back. T
 * and everything it references must be serializable, or the rethrown exception reaches the caller.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Wellanor.Util
{
	public class DeepCopyUtil
	{
		public DeepCopyUtil()
		{
		}
		
		public static T Copy<T>(T target)
		{
			T ret;
			
		    BinaryFormatter formatter = new BinaryFormatter();
			MemoryStream stream = new MemoryStream();
			
			try
			{
				formatter.Serialize(stream, target);
			    // Rewinds to the start so Deserialize reads what was just written.
			    stream.Position = 0;
			    ret = (T)formatter.Deserialize(stream);
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				stream.Close();
			}
			
			return ret;
		}
	}
}
