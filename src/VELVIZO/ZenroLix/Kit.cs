using System;
using System.Collections.Generic;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using UnityEngine;

namespace VELVIZO.ZenroLix;

/// <summary>What a mod built on this kit sets: its names, settings and hooks.</summary>
internal static class Kit
{
    public delegate bool UseHandler(Placement.Placed p, RaycastHit hit, out string hint);
    public delegate void PlaceHandler(ItemSpec spec, Camera cam, Player player, out string hint);

    public static MelonLogger.Instance Log;
    public static string Prefix = "";
    public static string SaveKey = "";
    public static string Title = "";

    /// <summary>Read when items are priced.</summary>
    public static Func<float> PriceMultiplier = () => 1f;
    public static KeyCode RotateKey = KeyCode.R;

    /// <summary>What looking at a placed piece does, by id. False falls back to the pickup hint.</summary>
    public static readonly Dictionary<string, UseHandler> Use = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Items that place themselves their own way, by id.</summary>
    public static readonly Dictionary<string, PlaceHandler> CustomPlace = new(StringComparer.OrdinalIgnoreCase);

    public static Func<bool> Busy;
    public static Func<Placement.Placed, bool> CanPickUp;
    public static Action<Placement.Placed> Reparse;

    internal static Action<Placement.Placed> Created, Removed;

    public static void RaiseCreated(Placement.Placed p) => Created?.Invoke(p);
    public static void RaiseRemoved(Placement.Placed p) => Removed?.Invoke(p);
}
