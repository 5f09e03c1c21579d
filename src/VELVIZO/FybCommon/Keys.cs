using UnityEngine;
using UnityEngine.InputSystem;

namespace VELVIZO.FybCommon;

/// <summary>The legacy Input, mouse buttons included; false where it throws.</summary>
internal static class Keys
{
    public static bool Down(KeyCode k)
    {
        try { return Input.GetKeyDown(k); }
        catch { return false; }
    }

    public static bool Held(KeyCode k)
    {
        try { return Input.GetKey(k); }
        catch { return false; }
    }
}

/// <summary>The Input System's mouse, for games where the legacy Input is off.</summary>
internal static class InputUtil
{
    /// <summary>0 left, 1 right.</summary>
    public static bool MouseHeld(int button)
    {
        try
        {
            var m = Mouse.current;
            if (m == null) return false;
            return (button == 0 ? m.leftButton : m.rightButton).isPressed;
        }
        catch { return false; }
    }
}
