// Stand-ins for the Input System's Pointer and Keyboard devices and their controls (Unity Input System package): state fed by the host (UnityHost); this-frame flags and delta clear when the frame ends, everything on UnityHost.Reset.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Only Space and T exist here, so T takes the value 2, while Unity's Key enum has many keys
    /// between Space and T; any numeric Key value past Space differs from Unity.
    /// </summary>
    public enum Key
    {
        Space = 1,
        T
    }

    public class Pointer
    {
        static Pointer()
        {
            UnityHost.FrameEnded += () =>
            {
                current.press.EndFrame();
                current.delta.Set(Vector2.zero);
            };
            UnityHost.Resetting += () =>
            {
                current.press.Set(false);
                current.press.EndFrame();
                current.position.Set(Vector2.zero);
                current.delta.Set(Vector2.zero);
                IsTouch = false;
            };
        }

        // The pointer is a finger: set by the host (UnityHost.SetTouch).
        internal static bool IsTouch;

        /// <summary>
        /// This is one fixed instance that is never null, unlike Unity, where Pointer.current is
        /// null while no pointer device is present.
        /// </summary>
        public static Pointer current { get; } = new Pointer();

        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control delta { get; } = new Vector2Control();
        public ButtonControl press { get; } = new ButtonControl();
    }

    public class Keyboard
    {
        static Keyboard()
        {
            UnityHost.FrameEnded += () =>
            {
                current.spaceKey.EndFrame();
                current.tKey.EndFrame();
            };
            UnityHost.Resetting += () =>
            {
                current.spaceKey.Set(false);
                current.tKey.Set(false);
                current.spaceKey.EndFrame();
                current.tKey.EndFrame();
            };
        }

        public static Keyboard current { get; } = new Keyboard();

        public KeyControl spaceKey { get; } = new KeyControl();
        public KeyControl tKey { get; } = new KeyControl();

        internal KeyControl Control(Key key) => key switch
        {
            Key.Space => spaceKey,
            Key.T => tKey,
            _ => throw new ArgumentOutOfRangeException(nameof(key), key, "No such key on the stand-in keyboard.")
        };
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }

        internal void Set(bool pressed)
        {
            if (pressed == isPressed)
            {
                return;
            }

            isPressed = pressed;
            if (pressed)
            {
                wasPressedThisFrame = true;
            }
            else
            {
                wasReleasedThisFrame = true;
            }
        }

        internal void EndFrame()
        {
            wasPressedThisFrame = false;
            wasReleasedThisFrame = false;
        }
    }

    public class KeyControl : ButtonControl
    {
    }

    public class Vector2Control
    {
        private Vector2 _value;

        public Vector2 ReadValue() => _value;

        internal void Set(Vector2 value) => _value = value;
    }
}
