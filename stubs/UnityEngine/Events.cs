// Stand-in for the Unity engine (UnityEngine.Events), which can't be had here: a parameterless
// event that calls its listeners in the order they were added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveListener(UnityAction call) => _listeners.Remove(call);

        public void Invoke()
        {
            // A copy, so a listener may add or remove listeners while it runs.
            foreach (var listener in _listeners.ToArray()) listener();
        }
    }
}
