// Stand-in for the game (Schedule I, Il2Cpp build), which can't be had here: its input, loading and
// saving, notifications, the Steam lobby it is in, and the NPCs and properties (empty here). The
// host's frame loop fills these in.
using System.Collections.Generic;
using Il2CppScheduleOne.DevUtilities;
using Il2CppSteamworks;
using UnityEngine;
using UnityEngine.Events;

namespace Il2CppScheduleOne
{
    public static class GameInput
    {
        public enum ButtonCode { PrimaryClick }
        public static bool IsTyping;

        /// <summary>The primary click is the left mouse button.</summary>
        public static bool GetButtonDown(ButtonCode button) => Input.GetMouseButtonDown(0);
    }
}

namespace Il2CppScheduleOne.Persistence
{
    public class LoadManager : PersistentSingleton<LoadManager>
    {
        public bool IsGameLoaded;
        public string LoadedGameFolderPath;
    }

    public class SaveManager : PersistentSingleton<SaveManager>
    {
        public UnityEvent onSaveStart = new();
        public void Save() => onSaveStart.Invoke();
    }
}

namespace Il2CppScheduleOne.UI
{
    public class NotificationsManager : Singleton<NotificationsManager>
    {
        /// <summary>What was shown, "title: subtitle", for the host to print.</summary>
        public readonly List<string> Shown = new();

        public void SendNotification(string title, string subtitle, Sprite icon, float duration = 5f, bool playSound = true) =>
            Shown.Add(title + ": " + subtitle);
    }
}

namespace Il2CppScheduleOne.Networking
{
    public class Lobby : PersistentSingleton<Lobby>
    {
        public CSteamID LobbySteamID;
        public bool IsInLobby => LobbySteamID.m_SteamID != 0;
    }
}

namespace Il2CppScheduleOne.NPCs
{
    public class NPC : MonoBehaviour
    {
        public string ID;
        public NPCMovement Movement;
    }

    public class NPCMovement : MonoBehaviour
    {
        public UnityEngine.AI.NavMeshAgent _agent;
    }

    public static class NPCManager
    {
        public static Il2CppSystem.Collections.Generic.List<NPC> NPCRegistry { get; } = new();
    }
}

namespace Il2CppScheduleOne.Tiles
{
    public class Grid : MonoBehaviour { }
}

namespace Il2CppScheduleOne.Property
{
    public class Property : MonoBehaviour
    {
        public static Il2CppSystem.Collections.Generic.List<Property> Properties { get; } = new();
        public static Il2CppSystem.Collections.Generic.List<Property> OwnedProperties { get; } = new();
        public Il2CppSystem.Collections.Generic.List<Tiles.Grid> Grids = new();
        public Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<BoxCollider> propertyBoundsColliders;
    }
}

namespace Il2CppScheduleOne.GameTime
{
    public class TimeManager : NetworkSingleton<TimeManager> { }
}

namespace Il2CppFishNet.Managing
{
    public class NetworkManager : MonoBehaviour { }
}
