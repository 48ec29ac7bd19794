// Stand-ins for the Input System's InputAction and InputActionReference (Unity Input System package): plain; nothing binds the action, the host may perform it (UnityHost.PerformInputAction).
using System;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public struct CallbackContext
        {
            private readonly object _value;

            internal CallbackContext(object value)
            {
                _value = value;
            }

            public TValue ReadValue<TValue>() where TValue : struct => (TValue)_value;
        }

        public event Action<CallbackContext> performed;

        public bool enabled { get; private set; }

        public void Enable() => enabled = true;

        public void Disable() => enabled = false;

        // A disabled action does not fire.
        internal void Perform(object value)
        {
            if (enabled)
            {
                performed?.Invoke(new CallbackContext(value));
            }
        }
    }

    public class InputActionReference : ScriptableObject
    {
        private InputAction _action;

        public InputAction action => _action ??= new InputAction();
    }
}
