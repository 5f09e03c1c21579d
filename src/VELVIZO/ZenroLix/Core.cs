using MelonLoader;
using UnityEngine;

namespace VELVIZO.ZenroLix;

/// <summary>Shared constants and keys.</summary>
internal static class Core
{
    internal const string PickupLabel = "Hold Right Click";
    public static MelonLogger.Instance Log => Kit.Log;

    /// <summary>Look at a piece and press this to inspect it.</summary>
    public static KeyCode ViewKey => FybCommon.FortifyApi.UseKey;

    /// <summary>Hold and drag this to tilt or turn the piece you're placing.</summary>
    public static KeyCode RotateKey => Kit.RotateKey;
}
