// Stand-in for the legacy UnityEngine.Input class, Touch and TouchPhase (Unity engine): mouse position, wheel and touches, read from the same host-fed pointer as Pointer.current.
using System;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        internal Touch(Vector2 position, TouchPhase phase)
        {
            this.position = position;
            this.phase = phase;
        }

        public Vector2 position { get; }
        public TouchPhase phase { get; }
    }

    public static class Input
    {
        private static Vector2 s_scroll;

        static Input()
        {
            UnityHost.FrameEnded += () => s_scroll = Vector2.zero;
            UnityHost.Resetting += () => s_scroll = Vector2.zero;
        }

        public static Vector3 mousePosition => Pointer.current.position.ReadValue();
        public static Vector2 mouseScrollDelta => s_scroll;

        // The pointer is touch 0 while a finger (Pointer.IsTouch) is down, and in the frame it lifts.
        public static int touchCount
        {
            get
            {
                var press = Pointer.current.press;
                return Pointer.IsTouch && (press.isPressed || press.wasReleasedThisFrame) ? 1 : 0;
            }
        }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchCount)
            {
                throw new ArgumentException("Index out of bounds.", nameof(index));
            }

            var pointer = Pointer.current;
            var phase = pointer.press.wasPressedThisFrame ? TouchPhase.Began
                : pointer.press.wasReleasedThisFrame ? TouchPhase.Ended
                : pointer.delta.ReadValue() != Vector2.zero ? TouchPhase.Moved
                : TouchPhase.Stationary;
            return new Touch(pointer.position.ReadValue(), phase);
        }

        internal static void AddScroll(Vector2 delta) => s_scroll += delta;
    }
}
