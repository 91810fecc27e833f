/*
 * Base component for a state's services. Start and stop do nothing by default, and setting the
 * enabled flag is left to subclasses.
 */
using UnityEngine;

namespace Wellanor
{
	public abstract class ServiceBase : MonoBehaviour, ISenderService {
        protected bool isServiceEnabled;

        public virtual bool IsServiceEnabled()
        {
            return isServiceEnabled;
        }
        public virtual void StartService() { }
        public virtual void StopService() { }
	}
}
