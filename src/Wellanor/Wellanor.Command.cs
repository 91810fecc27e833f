namespace Wellanor
{
	/// <summary>
	/// Commands that the game asks the phone to run.
	/// </summary>
	public enum ServerCommandType
	{
		VIBRATE,
		PLAY_SOUND
	}
	
	/// <summary>
	/// Sounds of the phone app that the game can play. Each name is a key of the app's sound list.
	/// </summary>
	public enum SoundID
	{
		SPLASH,
		TAP,
		CONFIRM,
		CANCEL,
		ERROR,
		CONNECT
	}
	
	public enum PacketPriority
	{
		HIGH,
		NORMAL
	}
	
	/// <summary>
	/// A command waiting for the next update to be sent or run.
	/// </summary>
	public class CommandQueue
	{
		public ServerCommandType type;
		public object[] args;
		
		public CommandQueue(ServerCommandType type, object[] args)
		{
			this.type = type;
			this.args = args;
		}
	}
	
	public interface ISenderService
	{
		void StartService();
		void StopService();
	}
}

namespace Wellanor.Manager
{
	public interface ISensorReceiver
	{
		void OnReceived(SensorInfo received);
	}
}

namespace Wellanor.Capability
{
	public enum Orientation
	{
		Configurable
	}
	
	public enum Vibration
	{
		Configurable
	}
}
