using System;
using Il2CppScheduleOne;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI.Shop;
using MelonLoader;
using UnityEngine;
using UnityEngine.Events;
using VELVIZO.ZenroLix;

namespace VELVIZO.FybCommon;

/// <summary>Joins a mod to the game: its items in the shops, its pieces loaded and saved with the game.</summary>
internal static class Host
{
    /// <summary>Set by the mod once everything registered; Update does nothing before it.</summary>
    public static bool Ok;

    private static readonly string[] Shops = { "Dan's Hardware", "Handy Hank's Hardware" };
    private static readonly UnityAction SaveAction = Placement.Save;
    private static Action _reset;
    private static bool _inSave;

    public static void Init(MelonMod mod, string saveKey, string title, string prefix,
                            Action<Placement.Placed> created, Action<Placement.Placed> removed, Action reset)
    {
        Kit.Log = mod.LoggerInstance;
        Kit.SaveKey = saveKey;
        Kit.Title = title;
        Kit.Prefix = prefix;
        Kit.Created = created;
        Kit.Removed = removed;
        _reset = reset;
    }

    /// <summary>True on each frame a save is loaded with a local player, after the pieces were updated.</summary>
    public static bool Update()
    {
        if (!Ok) return false;
        if (!FortifyApi.DataReady || Player.Local == null)
        {
            if (_inSave) Leave();
            return false;
        }
        if (!_inSave) Enter();
        Placement.Update();
        return true;
    }

    private static void Enter()
    {
        _inSave = true;
        Catalog.BuildTemplates();
        AddItems();
        Placement.Load();
        SaveManager.Instance.onSaveStart.AddListener(SaveAction);
    }

    private static void Leave()
    {
        _inSave = false;
        if (SaveManager.Instance != null) SaveManager.Instance.onSaveStart.RemoveListener(SaveAction);
        Placement.Reset();
        _reset?.Invoke();
    }

    /// <summary>Each item becomes a game item once a run, priced then, and is listed at the hardware stores.</summary>
    private static void AddItems()
    {
        foreach (var spec in Catalog.Items)
        {
            var def = Registry.GetItem<StorableItemDefinition>(spec.Id);
            if (def == null)
            {
                def = ScriptableObject.CreateInstance<StorableItemDefinition>();
                def.ID = spec.Id;
                def.Name = spec.Name;
                def.Description = spec.Description;
                def.StackLimit = spec.StackLimit;
                def.Icon = Ui.Icon(spec.IconColor, spec.Id);
                def.BasePurchasePrice = spec.Price * Kit.PriceMultiplier();
                Registry.Instance.AddToRegistry(def);
            }
            foreach (var shop in ShopInterface.AllShops)
                if (shop != null && Array.IndexOf(Shops, shop.ShopName) >= 0 && !shop.Listings.Exists(l => l.Item == def))
                    shop.Listings.Add(new ShopListing { name = def.Name, Item = def });
        }
    }

    /// <summary>What the player looks at or holds, at the lower middle of the screen.</summary>
    public static void DrawHint()
    {
        var hint = Placement.Hint;
        if (string.IsNullOrEmpty(hint)) return;
        var r = new Rect(Screen.width * 0.5f - 380f, Screen.height * 0.72f, 760f, 36f);
        Ui.Fill(r, new Color(0f, 0f, 0f, 0.5f));
        Ui.Text(r, hint, 18, Color.white, TextAnchor.MiddleCenter, false, true);
    }
}
