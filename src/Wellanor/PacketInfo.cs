/*
 * Data records about apps: AppInfo describes an app endpoint, BeaconInfo an announced device, and
 * IconInfo the metadata for sending an app icon in chunks. Each has a Dump method for log text.
 * Constructors that create an identity call Guid.NewGuid, so two records built from the same
 * values still differ in temporaryGuid. IconInfo also converts textures to PNG bytes and back.
 */
using UnityEngine;
using System;
using System.IO.Compression;



using Wellanor.Capability;
using Wellanor.Util;

namespace Wellanor
{	
	/// <summary>
	/// App info.
	/// </summary>
	public struct AppInfo
	{
		public string appName;
		public string ip;
		public string hostName;
		public int port;
		/// <summary>
		/// Private, so outside code sees orientation and vibration only through Dump.
		/// </summary>
		private Orientation orientation;
		private Vibration vibration;
		
		public Guid temporaryGuid;
		
		public AppInfo(string appName, string ip, string hostName, int port, Orientation ori, Vibration vibe)
		{
			this.appName  = appName;
			this.ip       = ip;
			this.port     = port;
			this.hostName = hostName;
			this.orientation = ori;
			this.vibration = vibe;
			
			this.temporaryGuid = Guid.NewGuid();
		}
		
		public string Dump()
		{
			string str = appName + "/" + ip + "/" + port + "/" + hostName + "/" + orientation.ToString() + "/" + vibration.ToString() + "/" + temporaryGuid.ToString();
			return str;
		}
	}
	
	/// <summary>
	/// Beacon info.
	/// </summary>
	public struct BeaconInfo
	{
		public string appName;
		public string ip;
		public int port;
		public string deviceName;
		public Guid temporaryGuid;
		
		public BeaconInfo(string appName, string ip, int port, string deviceName)
		{
			this.appName = appName;
			this.ip = ip;
			this.port = port;
			this.deviceName = deviceName;
			
			this.temporaryGuid = Guid.NewGuid();
		}
		
		/// <summary>
		/// Keeps a caller-supplied GUID, letting a beacon be rebuilt with the identity of an
		/// earlier one.
		/// </summary>
		public BeaconInfo(string appName, string ip, int port, string deviceName, Guid guid)
		{
			this.appName = appName;
			this.ip = ip;
			this.port = port;
			this.deviceName = deviceName;
			
			this.temporaryGuid = guid;
		}
		
		public string Dump()
		{
			string str = appName + "/" + ip + "/" + port + "/" + deviceName + "/tg=" + temporaryGuid;
			return str;
		}
	}
	
	/// <summary>
	/// Icon info.
	/// </summary>
	[Serializable]
	public struct IconInfo
	{
		public AppInfo appInfo;
		
		public string fileName;
		
		public int fileVersion;
		public string hash; // MD5 Hash
		
		public Vector2 textureSize;
		public TextureFormat format;
		public int chunkCount;
		public int chunkSize;
		public int iconBufferSize;
		
		public IconInfo(AppInfo appInfo, string fileName, int fileVersion, Vector2 textureSize, TextureFormat format, byte[] buffer, int chunkSize)
		{
			this.appInfo = appInfo;
			this.fileName = fileName;
			this.fileVersion = fileVersion;
			
			// Components are truncated toward zero, e.g. (64.9, 32.5) becomes (64, 32).
			this.textureSize = new Vector2((int)textureSize.x, (int)textureSize.y);
			this.format = format;
			
			// The hash is the lowercase hex MD5 of the whole buffer, and iconBufferSize is its
			// byte length, so buffer must not be null.
			this.hash = Wellanor.Util.HashUtil.MD5.GetHash(buffer);
			this.iconBufferSize = buffer.Length;
			
			this.chunkSize = chunkSize;
			// Rounds up so a partial last chunk still counts: 2500 bytes with chunkSize 1024 gives
			// 2.44, so 3 chunks.
			this.chunkCount = Mathf.CeilToInt((float)iconBufferSize / (float)chunkSize);
		}
		
		public string Dump()
		{
			string str = appInfo.Dump() + " " + fileName + " " + fileVersion + " " + hash + " " + 
				textureSize + " " + format + " " + chunkSize + " " + iconBufferSize;
				
			return str;
		}
		
		/// <summary>
		/// Convert iconTexture to Buffer(byte[])
		/// </summary>
		/// <param name='iconTexture'>
		/// Texture.
		/// </param>
		public static byte[] Texture2Bin(Texture2D iconTexture)
		{
			if(iconTexture == null) return null;
			
			// Encodes to PNG bytes; GetTexture reverses this with LoadImage.
			byte[] data = iconTexture.EncodeToPNG();
			return data;
		}
		
		public static Texture2D GetTexture(byte[] iconBuffer, Vector2 size, TextureFormat format)
		{
			if(iconBuffer == null || iconBuffer.Length == 0) return null;
			
			Texture2D tex = new Texture2D((int)size.x, (int)size.y, format, false);
			// LoadImage decodes the PNG or JPG data and resizes the texture to the image's own
			// dimensions.
			bool doesImageLoaded = tex.LoadImage(iconBuffer);
			
			if(doesImageLoaded == true)
			{
				return tex;
			}
			else
			{
				// Destroys the unused texture before returning null, so a failed decode leaves no
				// texture object behind.
				UnityEngine.Object.Destroy(tex);
				return null;
			}
		}
	}
}
