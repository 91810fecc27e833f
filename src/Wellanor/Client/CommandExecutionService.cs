/*
 * Runs commands sent by the server using device features: vibration, or playing a sound effect.
 * Each command is gated by its own ClientProperty flag. StartService and StopService only toggle
 * isServiceEnabled, and Execute does not check it.
 */
using UnityEngine;

namespace Wellanor.Client
{
    /// <summary>
    /// デバイスの機能を使用して処理を実行するサービス
    /// </summary>
    public class CommandExecutionService : ServiceBase
    {
        void Start()
        {
        }

        public override void StartService()
        {
            isServiceEnabled = true;
        }

        public override void StopService()
        {
            isServiceEnabled = false;
        }

        /// <summary>
        /// コマンドを実行する
        /// </summary>
        /// <param name="command">コマンド種別</param>
        /// <param name="args">引数</param>
        public void Execute(ServerCommandType command, params object[] args)
        {
            switch (command)
            {
                case ServerCommandType.VIBRATE:
                    if (ClientProperty.useViberate)
                    {
                        Handheld.Vibrate();
                        Debug.Log("VIBRATED");
                    }
                    break;

                case ServerCommandType.PLAY_SOUND:
                    if (ClientProperty.useSound)
                    {
                        // args[0] must be a packed byte array holding a SoundID; its enum name is
                        // what PlaySE receives. Command types other than these two fall through
                        // and do nothing.
                        SoundID id = Util.PacketUtil.Unpack<SoundID>((byte[])args[0]);
                        SoundManager.Instance.PlaySE(id.ToString());
                    }
                    break;
            }
        }
    }

}
