// Stand-in for the part of UnityEngine.EventSystems the game calls: sending an event up the
// hierarchy to the first object that handles it.
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public class BaseEventData { }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        /// <summary>
        /// Runs the function on the handlers of the nearest object, from root up through its
        /// parents, that has any; returns that object.
        /// </summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
            {
                T[] handlers = t.gameObject.GetComponents<Component>().OfType<T>().ToArray();
                if (handlers.Length == 0)
                    continue;
                foreach (T h in handlers)
                    callbackFunction(h, eventData);
                return t.gameObject;
            }
            return null;
        }
    }
}
