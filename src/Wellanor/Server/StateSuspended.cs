/*
 * Idle server state: Init registers no services and no packet handler, so while it is active the
 * state only logs its entry and exit around the base calls.
 */
using UnityEngine;
using Wellanor.Util;

namespace Wellanor.Server
{
    public class StateSuspended : StateBase
    {
        
        public StateSuspended() : base()
        {
        }
        
        public override void Init ()
        {
            
        }
        public override void OnEnter ()
        {
            ServerLog.Info(ServerLog.TAG.State, "StateSuspended> Enter");
            base.OnEnter();
        }
        public override void OnExit ()
        {
            base.OnExit();
            ServerLog.Info(ServerLog.TAG.State, "StateSuspended> Exit");
        }
    }
}
