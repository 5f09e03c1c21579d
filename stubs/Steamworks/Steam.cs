// Stand-in for Steam (Steamworks.NET, as the game's Il2Cpp build names it), which can't be had here.
// The user is a random Steam id per run; a lobby is a folder, so that two games started on the same
// folder share one lobby: lobby data, each member's data, the members and the owner, a file each.
using System;
using System.Collections.Generic;
using System.IO;

namespace Il2CppSteamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object o) => o is CSteamID c && Equals(c);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
        public override string ToString() => m_SteamID.ToString();
    }

    public static class SteamUser
    {
        private static readonly CSteamID Me = new(76561190000000000UL + (ulong)new Random().Next(1, int.MaxValue));
        public static CSteamID GetSteamID() => Me;
    }

    public static class SteamMatchmaking
    {
        private static readonly Dictionary<ulong, string> Folders = new();

        /// <summary>The host's part: opens (owner) or joins the lobby kept in this folder, and returns its id.</summary>
        public static CSteamID UseFolder(string folder, bool owner)
        {
            folder = Path.GetFullPath(folder);
            if (owner && Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(Path.Combine(folder, "lobby"));
            Directory.CreateDirectory(Path.Combine(folder, "member", SteamUser.GetSteamID().ToString()));
            if (owner) Write(Path.Combine(folder, "owner"), SteamUser.GetSteamID().ToString());
            var id = new CSteamID(109775240000000000UL + (ulong)(uint)folder.GetHashCode());
            Folders[id.m_SteamID] = folder;
            return id;
        }

        public static CSteamID GetLobbyOwner(CSteamID lobby) =>
            ulong.TryParse(Read(Path.Combine(Folder(lobby), "owner")), out var id) ? new CSteamID(id) : default;

        public static int GetNumLobbyMembers(CSteamID lobby) => Members(lobby).Length;

        public static CSteamID GetLobbyMemberByIndex(CSteamID lobby, int index)
        {
            var m = Members(lobby);
            return index >= 0 && index < m.Length && ulong.TryParse(Path.GetFileName(m[index]), out var id) ? new CSteamID(id) : default;
        }

        public static string GetLobbyData(CSteamID lobby, string key) => Read(Path.Combine(Folder(lobby), "lobby", key));

        /// <summary>Only the owner may set lobby data.</summary>
        public static bool SetLobbyData(CSteamID lobby, string key, string value)
        {
            if (GetLobbyOwner(lobby) != SteamUser.GetSteamID()) return false;
            Write(Path.Combine(Folder(lobby), "lobby", key), value);
            return true;
        }

        public static string GetLobbyMemberData(CSteamID lobby, CSteamID member, string key) =>
            Read(Path.Combine(Folder(lobby), "member", member.ToString(), key));

        public static void SetLobbyMemberData(CSteamID lobby, string key, string value) =>
            Write(Path.Combine(Folder(lobby), "member", SteamUser.GetSteamID().ToString(), key), value);

        private static string Folder(CSteamID lobby) =>
            Folders.TryGetValue(lobby.m_SteamID, out var f) ? f : throw new InvalidOperationException("Not in that lobby.");

        private static string[] Members(CSteamID lobby)
        {
            var m = Directory.GetDirectories(Path.Combine(Folder(lobby), "member"));
            Array.Sort(m, StringComparer.Ordinal);
            return m;
        }

        private static string Read(string path)
        {
            try { return File.Exists(path) ? File.ReadAllText(path) : ""; }
            catch (IOException) { return ""; }
        }

        // Written whole and then moved in, so the other game never reads half a value.
        private static void Write(string path, string value)
        {
            var tmp = path + "." + SteamUser.GetSteamID() + ".tmp";
            File.WriteAllText(tmp, value ?? "");
            File.Move(tmp, path, true);
        }
    }
}
