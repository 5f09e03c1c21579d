using UnityEngine;
using VELVIZO.FybCommon;

namespace VELVIZO.ZenroLix;

/// <summary>The held right click that picks up a placed piece.</summary>
internal static class PickupHold
{
    private const float HoldFor = 0.5f;
    private static GameObject _on;
    private static float _since;
    private static int _frame = -1;

    /// <summary>
    /// True once the right button has been held on the same piece for HoldFor seconds, and for as long
    /// as it stays held there. Starts again when the aim leaves it (a frame it isn't asked about) or the
    /// button is let go.
    /// </summary>
    public static bool Held(GameObject go)
    {
        bool down = Keys.Held(KeyCode.Mouse1) || InputUtil.MouseHeld(1);
        bool same = _on == go && _frame >= Time.frameCount - 1;
        _frame = Time.frameCount;
        if (!down || !same)
        {
            _on = down ? go : null;
            _since = Time.unscaledTime;
            return false;
        }
        return Time.unscaledTime - _since >= HoldFor;
    }
}
