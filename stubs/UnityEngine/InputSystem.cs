// Stand-in for the Unity engine's Input System package (UnityEngine.InputSystem), which can't be
// had here: the mouse, reading the same state as the legacy Input class, which the host feeds.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Mouse
    {
        /// <summary>Never null here: there is always this one mouse.</summary>
        public static Mouse current { get; } = new Mouse();

        public Vector2Control position { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl(0);
        public ButtonControl rightButton { get; } = new ButtonControl(1);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        private readonly int _button;

        internal ButtonControl(int button) { _button = button; }

        public bool isPressed => Input.GetMouseButton(_button);
        public bool wasPressedThisFrame => Input.GetMouseButtonDown(_button);
    }

    public class Vector2Control
    {
        internal Vector2Control() { }

        /// <summary>The pointer position in screen pixels.</summary>
        public Vector2 ReadValue() => Input.mousePosition;
    }
}
