/*
 * Sends the pairing reply over UDP: StartService loads a persistent server Guid, publishes it in
 * ServerProperty and enables the service, after which Reply builds a WAIT_FOR_AUTH packet carrying
 * the client and server Guids and sends it to the configured client address. Reply does nothing
 * before StartService or after StopService.
 */
using UnityEngine;
using System;
using Wellanor.Util;

namespace Wellanor.Server
{
    public class UDPPairingReplyService : ServiceBase
    {
        Guid mAuthGuid;
        public UDPPairingReplyService()
        {
        }
        void Start()
        {
        }

        private static Guid GetServerGuid ()
        {
            // The Guid lives in PlayerPrefs so the server keeps one identity across launches, and
            // the first run creates and saves it. A stored value that is not Guid text makes the
            // constructor throw FormatException.
            string guidString = PlayerPrefs.GetString("SERVER_GUID", string.Empty);
            if (string.IsNullOrEmpty(guidString)) {
                Guid newGuid = Guid.NewGuid();
                PlayerPrefs.SetString("SERVER_GUID", newGuid.ToString());
                PlayerPrefs.Save();

                return newGuid;
            }

            Guid resultGuid = new Guid(guidString);
            return resultGuid;
        }
        public override void StartService ()
        {
            mAuthGuid = GetServerGuid();
            ServerProperty.serverGuid = mAuthGuid;
            isServiceEnabled = true;
        }
        public override void StopService ()
        {
            isServiceEnabled = false;
        }
        public void Reply ()
        {
            if (!isServiceEnabled) {
                return;
            }

            ServerLog.Info(ServerLog.TAG.Service, "UDPPairingReplyService PAIRING REPLY> ");
            byte [] reply = CreateReplyMessage();
            Send(reply);
        }
        private byte [] CreateReplyMessage ()
        {
            byte [] clientGuidBytes = ServerProperty.clientGuid.ToByteArray();
            byte [] serverGuidBytes = ServerProperty.serverGuid.ToByteArray();
            // Client Guid first, then server Guid, 16 bytes each.
            byte [] result = Wellanor.Util.PacketUtil.Combine((int)Wellanor.Client.ServerPacketType.WAIT_FOR_AUTH,
                                                             new byte [] [] { clientGuidBytes, serverGuidBytes });
            return result;
        }
        private void Send (byte [] message)
        {
            // A fresh socket is opened for each send and closed right after.
            System.Net.Sockets.UdpClient client = new System.Net.Sockets.UdpClient();
            System.Net.IPEndPoint ep = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(ServerProperty.clientConf.ip), ServerProperty.clientConf.port);
            client.Send(message, message.Length, ep);
            client.Close();
        }
    }
}
