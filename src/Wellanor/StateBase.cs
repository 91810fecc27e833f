/*
 * A state that owns services. Entering starts each service and then enables the state; exiting
 * disables the state and then stops each service.
 */
using System.Collections.Generic;

namespace Wellanor
{
    public class StateBase : Wellanor.FSM.State
    {
        protected List<ServiceBase> mServiceList;

        public StateBase()
        {
            mServiceList = new List<ServiceBase>();
        }

        /// <summary>
        /// Returns the first service in list order that is a T or derives from it, or null if none
        /// is found.
        /// </summary>
        public T GetService<T>() where T : ServiceBase
        {
            foreach (var e in mServiceList)
            {
                if (e is T)
                {
                    return (T)e;
                }
            }
            return null;
        }

        public override void OnEnter()
        {
            if (mServiceList.Count > 0)
            {
                foreach (ISenderService e in mServiceList)
                {
                    e.StartService();
                }
            }
            this.Enabled = true;
        }

        public override void OnExit()
        {
            this.Enabled = false;
            if (mServiceList.Count > 0)
            {
                foreach (ISenderService e in mServiceList)
                {
                    e.StopService();
                }
            }
        }
    }

}
