// Stand-in for the engine's UnityEvent and UnityAction (UnityEngine.Events): a list of listeners that Invoke calls in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        // Listeners added from code; a copy made by Instantiate starts without them, as in the engine.
        [NonSerialized] private List<UnityAction> listeners;

        public void AddListener(UnityAction call)
        {
            (listeners ??= new List<UnityAction>()).Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners?.Remove(call);
        }

        public void RemoveAllListeners()
        {
            listeners?.Clear();
        }

        // Listeners added or removed by a listener take effect from the next Invoke.
        public void Invoke()
        {
            if (listeners == null)
            {
                return;
            }
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }
}
