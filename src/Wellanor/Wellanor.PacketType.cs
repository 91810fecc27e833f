namespace Wellanor.Server
{
	/// <summary>
	/// Packets that the phone sends to the game.
	/// </summary>
	public enum ClientPacketType
	{
		/// <summary>
		/// Phone-to-game codes share the top byte 0x10; game-to-phone codes use 0x11, so the two
		/// sets never collide.
		/// </summary>
		BEACON         = 0x10000000,
		WAIT_FOR_AUTH  = 0x10000003,
		DATA           = 0x10000004,
		KEEP_ALIVE     = 0x10000005,
		DISCONNECT     = 0x10000006,
		REQ_ICON       = 0x10000007,
		REQ_ICON_CHUNK = 0x10000008
	}
	
	/// <summary>
	/// Packets that the game sends to the phone, under the game's names.
	/// </summary>
	public enum AppPacketType
	{
		/// <summary>
		/// Low bytes follow the phone's codes where the names pair up: DISCONNECT and DISCONNECTED
		/// 06, REQ_ICON and REP_ICON 07.
		/// </summary>
		APPINFO      = 0x11000000,
		COMMAND      = 0x11000001,
		INACTIVE     = 0x11000002,
		ALIVE        = 0x11000005,
		DISCONNECTED = 0x11000006,
		REP_ICON     = 0x11000007,
		ICONCHUNK    = 0x11000008,
		NOP_ICON     = 0x11000009
	}
}

namespace Wellanor.Client
{
	/// <summary>
	/// Packets that the game sends to the phone, under the phone's names.
	/// </summary>
	public enum ServerPacketType
	{
		/// <summary>
		/// Cast from AppPacketType so both names keep one value; WAIT_FOR_AUTH has no AppPacketType
		/// name.
		/// </summary>
		APP_INFO       = (int)Wellanor.Server.AppPacketType.APPINFO,
		WAIT_FOR_AUTH  = 0x11000003,
		ACK            = (int)Wellanor.Server.AppPacketType.ALIVE,
		NCK            = (int)Wellanor.Server.AppPacketType.INACTIVE,
		COMMAND        = (int)Wellanor.Server.AppPacketType.COMMAND,
		DISCONNECT     = (int)Wellanor.Server.AppPacketType.DISCONNECTED,
		RES_HAS_ICON   = (int)Wellanor.Server.AppPacketType.REP_ICON,
		RES_NO_ICON    = (int)Wellanor.Server.AppPacketType.NOP_ICON,
		RES_ICON_CHUNK = (int)Wellanor.Server.AppPacketType.ICONCHUNK
	}
}
