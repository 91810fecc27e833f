/*
 * Base for UI controllers, whose default Open and Close report success at once by calling the
 * given callback, if any, with true.
 */
using UnityEngine;
using System;

namespace Wellanor.Client.UI
{
    public class UIControllerBase : MonoBehaviour
    {
        public virtual void Open(Action<bool> onComplete)
        {
            if (onComplete != null) onComplete(true);
        }

        public virtual void Close(Action<bool> onComplete)
        {
            if (onComplete != null) onComplete(true);
        }
    }
}
