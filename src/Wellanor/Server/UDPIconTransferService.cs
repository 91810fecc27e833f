/*
 * Serves this app's icon to clients in chunks. Start loads the icon texture from Resources,
 * converts it to bytes, hashes it and builds the IconInfo. Reply answers an icon request with that
 * IconInfo, or with NOP_ICON when there is nothing to send, and stores the requester's beacon
 * under its temporary guid. TransferIconChunk sends a requested slice of the buffer to that stored
 * address. The icon data and the beacon table are static, so every instance shares them.
 */
using Wellanor.Util;
using MsgPack;
using UnityEngine;
using System;
using System.Net.Sockets;
using System.Net;
using System.Collections.Generic;

namespace Wellanor.Server
{
	public class UDPIconTransferService : ServiceBase
	{
		[SerializeField]
		private string iconFilePath  = "Wellanor/Icon";
		
		[SerializeField]
		private int iconVersion = 1;
		
		[SerializeField]
		private int chunkSize = 4096;
		
		private static IconInfo mIconInfo;
		private static Texture2D mIconTexture;
		private static byte[] mIconBuffer;
		
		private string mIconHash;
		private int mChunkCount;
		/// <summary>
		/// True only when the icon gave a non-empty buffer and a non-empty hash.
		/// </summary>
		private static bool mTransferEnable;
		
		void Start()
		{
			mFoundBeacons = new Dictionary<Guid, BeaconInfo>();

			Texture2D tex = (Texture2D)Resources.Load(iconFilePath, typeof(Texture2D));
			
			mIconTexture = tex;
			mIconBuffer = IconInfo.Texture2Bin(mIconTexture);
			mIconHash = HashUtil.MD5.GetHash(mIconBuffer);

			mIconInfo = new IconInfo(ServerProperty.appInfo, iconFilePath, iconVersion, new Vector2(mIconTexture.width, mIconTexture.height), mIconTexture.format, mIconBuffer, chunkSize);
			mIconInfo.Dump();
			// Rounded up so a partial tail gets its own chunk: a 10000-byte buffer with 4096-byte
			// chunks gives 3 chunks.
			mChunkCount = Mathf.CeilToInt((float)mIconBuffer.Length / (float)chunkSize);

			mTransferEnable = !string.IsNullOrEmpty(mIconHash) && mIconBuffer != null && mIconBuffer.Length > 0;
		}
		
		public override void StartService()
		{
			isServiceEnabled = true;
		}
		
		public override void StopService()
		{
			isServiceEnabled =false;
		}

		private static Dictionary<Guid, BeaconInfo> mFoundBeacons = null;
		public void Reply(BeaconInfo bi)
		{
			ServerLog.Info(ServerLog.TAG.Service, "UDPIconTransferService REP_ICON> " + bi.Dump());
			if (!isServiceEnabled) return;
			byte[] message = CreateReplyMessage();
			Send(message, bi);

			// A repeat request from the same guid replaces the stored beacon, so chunks go to its
			// latest address.
			if (!mFoundBeacons.ContainsKey(bi.temporaryGuid))
			{
				mFoundBeacons.Add(bi.temporaryGuid, bi);
			}
			else
			{
				mFoundBeacons[bi.temporaryGuid] = bi;
			}
		}
		
		private byte[] CreateReplyMessage()
		{
			ObjectPacker packer = new ObjectPacker();
			byte[] iconInfoRaw = packer.Pack(mIconInfo);
			byte[] message = mTransferEnable ? PacketUtil.Combine((int)AppPacketType.REP_ICON, new [] { iconInfoRaw }) : PacketUtil.Combine((int)AppPacketType.NOP_ICON);
			return message;
		}
		
		public void TransferIconChunk(Guid fromGuid, int chunkNo)
		{
			if (!mFoundBeacons.ContainsKey(fromGuid)) return;
			// Requests from unknown guids, or for chunk numbers outside 0 to mChunkCount-1, are
			// ignored.
			if (chunkNo >= (mChunkCount) || chunkNo < 0) return;

			BeaconInfo bi = mFoundBeacons[fromGuid];
			
			bool isLastIndex = (chunkNo == mChunkCount - 1);
			int offset, length;
			offset = chunkNo * chunkSize;
			// The last chunk takes the remainder: for 10000 bytes, chunk 2 starts at 8192 and is
			// 1808 bytes long.
			length = isLastIndex ? (mIconBuffer.Length - offset) : chunkSize;

			byte[] chunk = PacketUtil.SubArray(mIconBuffer, offset, length);
			
			if (chunk == null) return;
			
			int chunkLength = chunk.Length;
			// A chunk message holds the ICONCHUNK type, this app's temporary guid, the chunk
			// number, the chunk length and then the chunk bytes.
			byte[] message = PacketUtil.Combine((int)AppPacketType.ICONCHUNK,
			                                    new [] { 
													ServerProperty.appInfo.temporaryGuid.ToByteArray(),
													BitConverter.GetBytes(chunkNo),
													BitConverter.GetBytes(chunkLength),
			                                        chunk
												});
			
			Send(message, bi);
		}
		
		private void Send(byte[] message, BeaconInfo bi)
		{
			UdpClient udp = new UdpClient();
			// The socket is closed even when the address fails to parse or the send throws.
			try
			{
				IPEndPoint end = new IPEndPoint(IPAddress.Parse(bi.ip), bi.port);
				udp.Send(message, message.Length, end);
			}
			finally
			{
				udp.Close();
			}
		}
	}
}
