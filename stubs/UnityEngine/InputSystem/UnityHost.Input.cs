// Host-side input (plays the player's hands, not part of Unity): pointer, keyboard, mouse wheel and input actions, read through Pointer.current, Keyboard.current and the legacy Input class.
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static partial class UnityHost
    {
        // True: the pointer is a finger, which the legacy Input reports as touch 0 while it is down.
        public static bool PointerIsTouch
        {
            get => Pointer.IsTouch;
            set => Pointer.IsTouch = value;
        }

        // Moves the pointer in screen pixels; the moves of one frame add up to its delta.
        public static void PointerMove(Vector2 position)
        {
            var pointer = Pointer.current;
            pointer.delta.Set(pointer.delta.ReadValue() + position - pointer.position.ReadValue());
            pointer.position.Set(position);
        }

        public static void PointerDown() => Pointer.current.press.Set(true);

        public static void PointerUp() => Pointer.current.press.Set(false);

        public static void KeyDown(Key key) => Keyboard.current.Control(key).Set(true);

        public static void KeyUp(Key key) => Keyboard.current.Control(key).Set(false);

        // Mouse wheel for the legacy Input.mouseScrollDelta (notches; positive y scrolls up).
        public static void MouseScroll(Vector2 delta) => Input.AddScroll(delta);

        public static void PerformInputAction(InputAction action, Vector2 value) => action.Perform(value);
    }
}
