// Stand-in for the game (Schedule I, Il2Cpp build), which can't be had here: the player, its camera,
// movement and inventory (eight hotbar slots that stack up to each item's limit).
using System;
using System.Collections.Generic;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using UnityEngine;

namespace Il2CppScheduleOne.PlayerScripts
{
    public class Player : MonoBehaviour
    {
        public static Player Local { get; private set; }
        public static Il2CppSystem.Collections.Generic.List<Player> PlayerList { get; } = new();
        public string PlayerName = "Player";
        public bool IsInVehicle, IsSleeping, IsArrested;
        public Player() { Local = this; PlayerList.Add(this); }
    }

    public class PlayerCamera : PlayerSingleton<PlayerCamera>
    {
        public Camera Camera;
        public int ActiveUIElementCount;
    }

    public class PlayerMovement : PlayerSingleton<PlayerMovement>
    {
        public void Teleport(Vector3 position, Quaternion rotation, bool forceUpdate)
        {
            Player.Local.transform.SetPositionAndRotation(position, rotation);
        }
    }

    public class PlayerInventory : PlayerSingleton<PlayerInventory>
    {
        public List<HotbarSlot> hotbarSlots = new() { new(), new(), new(), new(), new(), new(), new(), new() };
        public HotbarSlot equippedSlot;

        public void Equip(HotbarSlot slot) => equippedSlot = slot;

        public bool CanItemFitInInventory(ItemInstance item, int quantity = 1)
        {
            int room = 0;
            foreach (var s in hotbarSlots) room += s.Room(item);
            return room >= quantity;
        }

        /// <summary>Fills matching stacks first, then empty slots; what doesn't fit is lost.</summary>
        public void AddItemToInventory(ItemInstance item)
        {
            int left = item.Quantity;
            for (int pass = 0; pass < 2 && left > 0; pass++)
                foreach (var s in hotbarSlots)
                {
                    if ((pass == 0) == (s.ItemInstance == null)) continue;
                    int n = Math.Min(left, s.Room(item));
                    if (n <= 0) continue;
                    if (s.ItemInstance == null) s.ItemInstance = item.Definition.GetDefaultInstance(n);
                    else s.ItemInstance.Quantity += n;
                    left -= n;
                    if (left == 0) break;
                }
        }
    }
}

namespace Il2CppScheduleOne.ItemFramework
{
    public class ItemSlot
    {
        public ItemInstance ItemInstance;
        public int Quantity => ItemInstance?.Quantity ?? 0;

        public void ChangeQuantity(int change, bool _internal = false)
        {
            if (ItemInstance == null) return;
            ItemInstance.Quantity += change;
            if (ItemInstance.Quantity <= 0) ItemInstance = null;
        }

        /// <summary>How many more of this item the slot takes.</summary>
        internal int Room(ItemInstance item)
        {
            if (ItemInstance == null) return item.Definition.StackLimit;
            return string.Equals(ItemInstance.ID, item.ID, StringComparison.OrdinalIgnoreCase)
                ? Math.Max(0, item.Definition.StackLimit - ItemInstance.Quantity) : 0;
        }
    }

    public class HotbarSlot : ItemSlot { }
}
