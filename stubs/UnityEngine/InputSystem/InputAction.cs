// Stand-ins for the Input System's InputAction and InputActionReference (Unity Input System package): plain; nothing binds or performs the action.
using System;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public struct CallbackContext
        {
            private readonly object _value;

            public TValue ReadValue<TValue>() where TValue : struct => (TValue)_value;
        }

        public event Action<CallbackContext> performed;

        public bool enabled { get; private set; }

        public void Enable() => enabled = true;

        public void Disable() => enabled = false;
    }

    public class InputActionReference : ScriptableObject
    {
        private InputAction _action;

        public InputAction action => _action ??= new InputAction();
    }
}
