// Stand-in for the game (Schedule I, Il2Cpp build), which can't be had here: item definitions and the
// registry, the shops with their listings, cash, and the build manager's ghosts and sounds.
using System;
using System.Collections.Generic;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace Il2CppScheduleOne.ItemFramework
{
    public class ItemDefinition : ScriptableObject
    {
        public string ID, Name, Description;
        public int StackLimit = 10;
        public Sprite Icon;
        public ItemInstance GetDefaultInstance(int quantity = 1) => new ItemInstance { Definition = this, Quantity = quantity };
    }

    public class StorableItemDefinition : ItemDefinition
    {
        public float BasePurchasePrice;
    }

    public class ItemInstance
    {
        public ItemDefinition Definition;
        public int Quantity;
        public string ID => Definition.ID;
        public string Name => Definition.Name;
    }
}

namespace Il2CppScheduleOne
{
    public class Registry : Singleton<Registry>
    {
        private readonly Dictionary<string, ItemDefinition> _items = new(StringComparer.OrdinalIgnoreCase);

        public static T GetItem<T>(string id) where T : ItemDefinition =>
            Instance != null && id != null && Instance._items.TryGetValue(id, out var d) ? d as T : null;

        public void AddToRegistry(ItemDefinition item) => _items[item.ID] = item;
    }
}

namespace Il2CppScheduleOne.Money
{
    public class MoneyManager : NetworkSingleton<MoneyManager>
    {
        public float cashBalance;

        public void ChangeCashBalance(float change, bool visualizeChange = true, bool playCashSound = false) =>
            cashBalance = Math.Max(0f, cashBalance + change);
    }
}

namespace Il2CppScheduleOne.UI.Shop
{
    public class ShopListing
    {
        public string name;
        public StorableItemDefinition Item;
        public float Price => Item.BasePurchasePrice;
    }

    public class ShopInterface : MonoBehaviour
    {
        public static List<ShopInterface> AllShops { get; } = new();
        public string ShopName;
        public List<ShopListing> Listings = new();

        public ShopInterface() { AllShops.Add(this); }

        /// <summary>The checkout: takes the cash and gives the items, or says why not.</summary>
        public string Buy(ShopListing listing, int quantity)
        {
            var money = NetworkSingleton<MoneyManager>.Instance;
            var inv = PlayerSingleton<PlayerInventory>.Instance;
            float cost = listing.Price * quantity;
            if (money.cashBalance < cost) return "Not enough cash";
            var item = listing.Item.GetDefaultInstance(quantity);
            if (!inv.CanItemFitInInventory(item, quantity)) return "Not enough inventory space";
            money.ChangeCashBalance(-cost);
            inv.AddItemToInventory(item);
            return null;
        }
    }
}

namespace Il2CppScheduleOne.Building
{
    public class BuildableItemDefinition : StorableItemDefinition
    {
        public enum EBuildSoundType { Cardboard, Wood, Metal }
    }

    public class BuildManager : NetworkSingleton<BuildManager>
    {
        public Material ghostMaterial_White, ghostMaterial_Red;
        /// <summary>No sound here.</summary>
        public void PlayBuildSound(BuildableItemDefinition.EBuildSoundType type, Vector3 point) { }
    }
}
