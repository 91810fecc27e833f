/*
 * Service whose start and stop only set isServiceEnabled; the class holds no socket or packet
 * handling of its own.
 */
using UnityEngine;

namespace Wellanor.Server
{
    public class UDPSensorReceiveService : ServiceBase
    {
        public UDPSensorReceiveService()
        {
        }
        void Start()
        {
        }
        public override void StartService ()
        {
            isServiceEnabled = true;
        }
        public override void StopService ()
        {
            isServiceEnabled = false;
        }
    }
}
