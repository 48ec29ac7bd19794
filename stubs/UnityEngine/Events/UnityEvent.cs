// Stand-ins for UnityEngine.Events.UnityEvent and UnityAction (Unity engine): runtime listeners, called in the order added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        // Runtime listeners are not serialized in Unity, so a copy does not carry them.
        [NonSerialized]
        private List<UnityAction> _listeners;

        private List<UnityAction> Listeners => _listeners ??= new List<UnityAction>();

        public void AddListener(UnityAction call) => Listeners.Add(call);

        public void RemoveListener(UnityAction call) => Listeners.RemoveAll(listener => listener == call);

        public void RemoveAllListeners() => Listeners.Clear();

        // Listeners added or removed while invoking take effect from the next Invoke.
        public void Invoke()
        {
            foreach (var listener in Listeners.ToArray())
            {
                listener();
            }
        }
    }
}
