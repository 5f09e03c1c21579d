using System.Collections.Generic;
using System.IO;
using Il2CppScheduleOne.Networking;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.UI;
using Il2CppSteamworks;
using MelonLoader;
using UnityEngine;

namespace VELVIZO.FybCommon;

/// <summary>The game's keys, notifications, per-save data and co-op lobby, for a mod.</summary>
internal static class FortifyApi
{
    /// <summary>The game's interact key.</summary>
    public static KeyCode UseKey => KeyCode.E;
    public static bool KeyDown(KeyCode k) => Keys.Down(k);
    public static bool KeyHeld(KeyCode k) => Keys.Held(k);
    /// <summary>The loader's debug mode.</summary>
    public static bool DevKeys => MelonDebug.IsEnabled();

    private static string _iconName;
    private static Sprite _icon;

    public static void SetNotifyIcon(string name)
    {
        _iconName = name;
        _icon = null;
    }

    public static void Notify(string title, string text)
    {
        var nm = NotificationsManager.Instance;
        if (nm == null) return;
        if (_icon == null) _icon = Ui.Icon(Color.white, _iconName);
        nm.SendNotification(title, text, _icon);
    }

    // --- text kept with the loaded save, a file per key in its folder ---

    public static bool DataReady => LoadManager.Instance != null && LoadManager.Instance.IsGameLoaded;

    private static string DataPath(string key) => Path.Combine(LoadManager.Instance.LoadedGameFolderPath, key + ".txt");

    public static string GetData(string key)
    {
        var path = DataPath(key);
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    public static void SetData(string key, string text) => File.WriteAllText(DataPath(key), text);

    // --- co-op over the game's Steam lobby: the host shares state, guests send requests ---

    private static bool InLobby => Lobby.Instance != null && Lobby.Instance.IsInLobby;
    private static CSteamID LobbyId => Lobby.Instance.LobbySteamID;

    /// <summary>In a lobby someone else owns.</summary>
    public static bool IsGuest => InLobby && SteamMatchmaking.GetLobbyOwner(LobbyId) != SteamUser.GetSteamID();

    public static void ShareState(string key, string value)
    {
        if (InLobby && !IsGuest) SteamMatchmaking.SetLobbyData(LobbyId, key, value);
    }

    /// <summary>"" when absent.</summary>
    public static string SharedState(string key) => InLobby ? SteamMatchmaking.GetLobbyData(LobbyId, key) ?? "" : "";

    public static void SendRequest(string key, string value)
    {
        if (InLobby) SteamMatchmaking.SetLobbyMemberData(LobbyId, key, value);
    }

    /// <summary>What each member last took for a key, by key and member.</summary>
    private static readonly Dictionary<string, string> Taken = new();

    /// <summary>Each other member's value for key that changed since it was last taken.</summary>
    public static List<string> TakeRequests(string key)
    {
        var list = new List<string>();
        if (!InLobby) return list;
        var me = SteamUser.GetSteamID();
        for (int i = 0, n = SteamMatchmaking.GetNumLobbyMembers(LobbyId); i < n; i++)
        {
            var member = SteamMatchmaking.GetLobbyMemberByIndex(LobbyId, i);
            if (member == me) continue;
            var value = SteamMatchmaking.GetLobbyMemberData(LobbyId, member, key);
            var tag = key + "|" + member;
            if (string.IsNullOrEmpty(value) || (Taken.TryGetValue(tag, out var last) && last == value)) continue;
            Taken[tag] = value;
            list.Add(value);
        }
        return list;
    }
}
