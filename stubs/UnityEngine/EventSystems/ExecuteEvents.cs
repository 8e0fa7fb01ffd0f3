// Stand-in for the engine's ExecuteEvents (UnityEngine.EventSystems): sends a call to every component of a GameObject that
// implements the handler type. A Behaviour takes part only while active and enabled; other components always do.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        // Calls functor on each handler in component order; a handler that throws is logged and the rest still run.
        // Answers whether any handler was called.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor)
        {
            List<T> handlers = Handlers<T>(target);
            foreach (T handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        public static bool CanHandleEvent<T>(GameObject go) => Handlers<T>(go).Count > 0;

        private static List<T> Handlers<T>(GameObject target)
        {
            var handlers = new List<T>();
            if (target == null || !target.activeInHierarchy)
            {
                return handlers;
            }
            foreach (Component component in target.GetComponents<Component>())
            {
                if (component is T handler && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled))
                {
                    handlers.Add(handler);
                }
            }
            return handlers;
        }
    }
}
