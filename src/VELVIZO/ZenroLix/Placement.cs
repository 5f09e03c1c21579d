using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using UnityEngine;
using UnityEngine.AI;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne;
using Il2CppScheduleOne.Building;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppSteamworks;
using VELVIZO.FybCommon;

namespace VELVIZO.ZenroLix;

/// <summary>
/// Finds a surface in front of the player, shows a preview, and places a placeable item there.
/// </summary>
internal static class Placement
{
    private const float PlaceReach = 8f;
    /// <summary>How far away a placed item can be aimed at to use or pick it up.</summary>
    private const float UseReach = 3.5f;

    /// <summary>
    /// Bumped on every add, removal, load and reset, but not when a mirrored piece only moves or
    /// changes state.
    /// </summary>
    internal static int Version;

    /// <summary>
    /// Holds both pieces placed here and mirrored ones. Loops check Go because a destroyed object
    /// compares equal to null.
    /// </summary>
    internal static readonly List<Placed> Items = new();

    internal static List<Placed> All => Items;

    /// <summary>Grid step for snapped floor placement.</summary>
    private const float Tile = 0.25f;

    private static GameObject _ghost;
    private static string _ghostId;
    private static Bounds _ghostLocalBounds;      // the template, local, before any Fit is applied
    /// <summary>How far above the floor the fit box starts, from the item's spec.</summary>
    private static float _ghostLift;
    /// <summary>What this preview occupies for the fit test, when its mesh isn't shaped to that. Null measures the mesh.</summary>
    private static Bounds? _ghostFit;
    /// <summary>The first thing the last probe that failed found in the way.</summary>
    internal static string LastBlocker;
    /// <summary>
    /// Starts far back, so the first blocker is logged without waiting out the 2 s gap.
    /// </summary>
    private static float _blockedLogAt = -100f;
    private static bool _ghostShowingValid;
    private static int _rotIndex;

    /// <summary>Colliders belonging to property boundaries, which would otherwise block everything inside them.</summary>
    private static readonly HashSet<int> Ignored = new();
    /// <summary>
    /// Zero, so the first Aim fills the set.
    /// </summary>
    private static float _ignoredRefreshAt;

    private static float _nearCheckAt;
    private static bool _anyNear;

    /// <summary>
    /// Degrees, kept within 0 to 360 by Mathf.Repeat.
    /// </summary>
    private static float _turn;
    /// <summary>Turn per press with Left Alt held.</summary>
    private const float FineTurn = 15f;

    private static string _hint;
    public static string Hint => _hint;

    /// <summary>
    /// Counts only pieces whose object still exists, matching ids without regard to case.
    /// </summary>
    internal static int Count(string id)
    {
        int n = 0;
        foreach (var p in Items)
            if (p.Go != null && string.Equals(p.Spec.Id, id, StringComparison.OrdinalIgnoreCase)) n++;
        return n;
    }

    // --- shared, syncing items ----------------------------------------

    /// <summary>Host-side handlers for other co-op requests, by op name: session, uid and arguments.</summary>
    internal static readonly Dictionary<string, Action<string, string, string[]>> NetOps = new();

    /// <summary>
    /// Replaces how items are handed to the local player. Returns how many were given.
    /// </summary>
    internal static Func<string, int, int, int> NetGive;

    /// <summary>A friend's client places things, but the item lives on the host, where it saves and counts.</summary>
    internal static bool IsGuest => FortifyApi.IsGuest;
    /// <summary>
    /// Every shared key starts with this, so kits with a different prefix or save key don't read
    /// each other's data.
    /// </summary>
    private static string NetKey => "wk" + Kit.Prefix + Kit.SaveKey;

    /// <summary>Gives items to the local player's inventory one at a time, and returns how many fit.</summary>
    private static int GiveLocal(string id, int quantity, int count)
    {
        // Replaces the local path entirely and must return how many were actually given.
        if (NetGive != null) return NetGive(id, quantity, count);

        var inv = PlayerSingleton<PlayerInventory>.Instance;
        var def = Registry.GetItem<ItemDefinition>(id);
        // Returning the full count tells a caller everything was given, so an owed entry with no
        // inventory or definition is dropped rather than kept.
        if (inv == null || def == null) return count;

        int given = 0;
        // Stops at the first one that doesn't fit and reports how many got in before it.
        for (; given < count; given++)
        {
            var inst = def.GetDefaultInstance(1);
            if (!inv.CanItemFitInInventory(inst, 1)) { _hint = "Your inventory is full"; break; }
            inv.AddItemToInventory(inst);
        }
        return given;
    }

    // The host shares the layout as state, split into pieces; guests send requests and read the answers.
    private const int NetChunk = 6000;       // keep each value well under the buffer
    private static float _netNext;
    private static string _netPublished;      // what this end is offering
    private static int _netVer, _netParts;    // version of the offer, and how many pieces it is in
    private static string _netApplied;        // version last taken up

    /// <summary>Your Steam id, so two players can't ask as the same client even if their session ints match.</summary>
    private static string _netSession;

    /// <summary>
    /// Made once per load as "steamid-random". If the Steam call fails the id part is 0, but the
    /// random suffix from 100000 to 999998 still keeps clients apart.
    /// </summary>
    private static string Session
    {
        get
        {
            if (_netSession != null) return _netSession;
            ulong id = 0;
            try { id = SteamUser.GetSteamID().m_SteamID; } catch { }
            return _netSession = id + "-" + new System.Random().Next(100000, 999999);
        }
    }
    /// <summary>Last sequence the host applied from this client (echoed back).</summary>
    private static readonly Dictionary<string, int> NetProcessed = new();

    /// <summary>
    /// Starts at 0, so the first request is sequence 1, which the host's default of 0 accepts.
    /// </summary>
    private static int _netOpSeq;                 // guest-side
    private static readonly List<(int Seq, string Payload)> NetOutbox = new();
    private static float _netResendAt;            // guest-side

    // Host → guest transfers: a grant per client, each with a sequence the guest applies once, so a guest that
    // confirms and is offline at the same time can't hand over the same thing twice.
    private static readonly Dictionary<string, List<string>> NetGrants = new();
    /// <summary>
    /// Never lowered while a session lasts, so the guest's highest applied grant stays below every
    /// new one.
    /// </summary>
    private static readonly Dictionary<string, int> NetGrantSeq = new(); // ever made, per client
    /// <summary>
    /// Highest grant sequence taken. Grants at or below it are skipped.
    /// </summary>
    private static int _netGrantApplied;
    private static readonly List<(string Id, int Quantity, int Count)> NetOwed = new();

    /// <summary>Additions placed here whose echo hasn't come back yet. Dropped once acknowledged, refunded if it goes stale.</summary>
    private static readonly List<(int Seq, string Id, float At)> NetPendingAdds = new();

    /// <summary>Picked up here, waiting to see whether the host still has them. Arrives unhidden if the grant never comes.</summary>
    private static readonly Dictionary<string, float> NetPicking = new();
    private static bool _netGuestCleared;

    /// <summary>Forgets all co-op state, for a fresh load.</summary>
    internal static void NetReset()
    {
        // Clearing the session also makes a new id on next use. The host then sees a new client,
        // whose sequences count from 1 again.
        _netPublished = null;
        _netApplied = null;
        _netSession = null;
        _netOpSeq = 0;
        NetOutbox.Clear();
        NetPendingAdds.Clear();
        NetProcessed.Clear();
        NetGrants.Clear();
        NetGrantSeq.Clear();
        _netGrantApplied = 0;
        NetOwed.Clear();
        NetPicking.Clear();
        _netGuestCleared = false;
    }

    /// <summary>The piece with this uid here, if it is. The uid is what names a piece in a request.</summary>
    internal static Placed FindByUid(string uid)
    {
        if (string.IsNullOrEmpty(uid)) return null;
        for (int i = 0; i < Items.Count; i++)
            if (Items[i].Go != null && Items[i].Rec is { } r && r.Uid == uid) return Items[i];
        return null;
    }

    /// <summary>A piece's uid, made up and remembered the first time it's asked, so the other end can follow it.</summary>
    internal static string UidOf(Placed p)
    {
        if (p == null) return null;
        if (p.Rec == null || string.IsNullOrEmpty(p.Rec.Uid))
        {
            // UpdateRecord reads the transform, so a piece with no object and no record returns
            // null.
            if (p.Go != null) UpdateRecord(p);
        }
        return p.Rec?.Uid;
    }

    /// <summary>
    /// The first 12 hex digits of a new GUID.
    /// </summary>
    private static string NewUid() => Guid.NewGuid().ToString("N").Substring(0, 12);

    /// <summary>A guest's offer, answered by the next bundle: nothing moves until the host confirms it.</summary>
    internal static void NetSend(string op, params string[] args)
    {
        if (!IsGuest) return;
        _netOpSeq++;
        // The first argument lands in the slot the host reads as the uid; for an add that is the
        // item id, which HostAdd takes as its id. No argument may contain a tab or a newline,
        // since the host splits on both.
        NetOutbox.Add((_netOpSeq, op + "\t" + string.Join("\t", args)));
        if (op == "add" && args.Length > 0) NetPendingAdds.Add((_netOpSeq, args[0], UnityEngine.Time.unscaledTime));
        NetFlush();
    }

    /// <summary>Gives back an addition the host hasn't acknowledged after a while.</summary>
    private static void RefundStaleAdds(int acked)
    {
        for (int i = NetPendingAdds.Count - 1; i >= 0; i--)
        {
            var (seq, id, at) = NetPendingAdds[i];
            // Acknowledged means the host handled it, placing it or granting it back, so there is
            // nothing to refund.
            if (seq <= acked) { NetPendingAdds.RemoveAt(i); continue; }

            // Applied but not echoed is normal until the next bundle comes round.
            if (UnityEngine.Time.unscaledTime - at <= 15f) continue;

            NetPendingAdds.RemoveAt(i);
            // Withdrawn from the outbox too or it keeps landing after being refused, and is handed back again each time.
            NetOutbox.RemoveAll(e => e.Seq == seq);

            // Owed, so what doesn't fit now is handed out once there's room.
            NetOwed.Add((id, -1, 1));
            var name = Catalog.Get(id)?.Name ?? id;
            Kit.Log?.Warning("Co-op: the host's game never took the " + name + ". Gave it back. Both players need the same EldeLio mods and versions.");
            try { FortifyApi.Notify(Kit.Title, "Your friend's game didn't take the " + name + ", so you got it back. You both need the same mods and versions."); } catch { }
        }
    }

    private static void NetFlush()
    {
        // While the outbox isn't empty, GuestTick sends the whole outbox again every 1.5 s.
        _netResendAt = UnityEngine.Time.unscaledTime + 1.5f;
        // The bundle's first line is the session, then one "seq\top\targs" line per pending
        // request.
        var sb = new System.Text.StringBuilder(Session);
        foreach (var (seq, payload) in NetOutbox) sb.Append('\n').Append(seq).Append('\t').Append(payload);
        FortifyApi.SendRequest(NetKey + "_rq", sb.ToString());
    }

    /// <summary>Host side: hands items to a client, once each entry, and drops them if the grant is never confirmed.</summary>
    internal static void NetGrant(string session, string id, int q, int n)
    {
        if (string.IsNullOrEmpty(session) || string.IsNullOrEmpty(id) || n <= 0) return;
        // One number per client, so entries go out in the order made. Each carries its thing, how much, and how many
        // times, and lives for 40 more of its own. Picking up three boards takes three entries, not one overwriting itself.
        NetGrantSeq.TryGetValue(session, out int s);
        // Sequences per session start at 1.
        NetGrantSeq[session] = ++s;
        if (!NetGrants.TryGetValue(session, out var list)) list = NetGrants[session] = new();
        // Each entry is "seq:id,q,n", so an id must hold no ':', ',' or ';'; the guest also needs
        // exactly three comma fields. The list keeps only the newest 40 entries.
        list.Add(s + ":" + id + "," + q + "," + n);
        while (list.Count > 40) list.RemoveAt(0);
        // The whole list is republished each time; the guest takes only sequences above the last
        // one it applied.
        FortifyApi.ShareState(NetKey + "_gr_" + session, string.Join(";", list));
    }

    internal static void NetUpdate()
    {
        // At most twice a second, and only once shared data is ready.
        if (!FortifyApi.DataReady || UnityEngine.Time.unscaledTime < _netNext) return;
        _netNext = UnityEngine.Time.unscaledTime + 0.5f;
        try
        {
            if (IsGuest) GuestTick(); else HostTick();
        }
        catch (Exception e) { if (UnityEngine.Time.frameCount % 300 == 0) Kit.Log?.Warning("Co-op sync: " + e.Message); }
    }

    private static void HostTick()
    {
        // Requests are handled before the snapshot, so this tick's published layout already
        // includes their adds and picks.
        foreach (var bundle in FortifyApi.TakeRequests(NetKey + "_rq")) HostHandle(bundle);

        var sb = new StringBuilder();
        foreach (var p in Items)
        {
            if (p.Go == null) continue;
            // Gives every piece a uid before it is encoded, so guests can name it in a pick.
            UpdateRecord(p);
            if (sb.Length > 0) sb.Append(RecordSep);
            Encode(sb, p.Rec);
        }

        string text = sb.ToString();
        // An unchanged layout publishes nothing and keeps its version. The rounding in Encode
        // keeps tiny float drift from counting as a change.
        if (text == _netPublished) return;
        _netPublished = text;
        _netVer++;

        // Ceiling division with a floor of 1, so an empty layout still publishes one empty piece.
        // For example, 12,001 characters make 3 pieces.
        int parts = Math.Max(1, (text.Length + NetChunk - 1) / NetChunk);
        for (int i = 0; i < parts; i++)
        {
            int at = i * NetChunk;
            // Each piece is "version|text".
            FortifyApi.ShareState(NetKey + "_s" + i, _netVer + "|" + text.Substring(at, Math.Min(NetChunk, text.Length - at)));
        }
        // Leftover pieces cleared, so a shorter layout can't be stitched onto the end of a longer stale one.
        for (int i = parts; i < _netParts; i++) FortifyApi.ShareState(NetKey + "_s" + i, "");
        _netParts = parts;
        // The header goes out last, as "version|parts". A guest accepts the pieces only if every
        // one carries the same version, so a half-written set is never stitched together.
        FortifyApi.ShareState(NetKey + "_s", _netVer + "|" + parts);
    }

    /// <summary>
    /// Only Text is cleaned of these. Uid, Id and the number fields are assumed never to contain
    /// them.
    /// </summary>
    private const char FieldSep = '\x1F';
    private const char RecordSep = '\x1E';

    /// <summary>A record as one run of separated fields, for sharing the layout.</summary>
    internal static void Encode(StringBuilder sb, PlacedRecord r)
    {
        // Eight fields in this order; Decode reads them by index 0 to 7, so both must change
        // together.
        sb.Append(r.Uid).Append(FieldSep)
          .Append(r.Id).Append(FieldSep)
          .Append(Csv(Round(r.Pos))).Append(FieldSep)
          .Append(Csv(Round(r.Rot))).Append(FieldSep)
          .Append(r.Active ? '1' : '0').Append(FieldSep)
          .Append(r.Channel).Append(FieldSep)
          .Append(Clean(r.Text)).Append(FieldSep)
          .Append(Csv(r.Extra));
    }

    /// <summary>Keeps the two separators out of anything that travels, which the text is free to contain.</summary>
    private static string Clean(string s)
    {
        if (string.IsNullOrEmpty(s)) return "";
        return s.Replace(FieldSep, ' ').Replace(RecordSep, ' ');
    }

    internal static List<PlacedRecord> Decode(string data)
    {
        var result = new List<PlacedRecord>();
        if (string.IsNullOrEmpty(data)) return result;
        foreach (var chunk in data.Split(RecordSep))
        {
            var f = chunk.Split(FieldSep);
            // Runs with fewer than eight fields, or with no uid, are dropped.
            if (f.Length < 8 || f[0].Length == 0) continue;
            // A channel that doesn't parse becomes 0.
            int.TryParse(f[5], out int ch);
            var extra = Floats(f[7]);
            result.Add(new PlacedRecord
            {
                Uid = f[0],
                Id = f[1],
                Pos = Floats(f[2]),
                Rot = Floats(f[3]),
                Active = f[4] == "1",
                Channel = ch,
                Text = f[6].Length > 0 ? f[6] : null,
                Extra = extra != null && extra.Length > 0 ? extra : null
            });
        }
        return result;
    }

    /// <summary>Rounded so tiny float differences don't count as a change to the shared layout.</summary>
    private static float[] Round(float[] a)
    {
        if (a == null) return null;
        var r = new float[a.Length];
        // Four decimals, so 1.23456 becomes 1.2346; Csv prints to the same precision.
        for (int i = 0; i < a.Length; i++) r[i] = (float)Math.Round(a[i], 4);
        return r;
    }

    private static void HostHandle(string bundle)
    {
        if (string.IsNullOrEmpty(bundle)) return;
        var lines = bundle.Split('\n');
        // The first line is the session; every later line is a request.
        string session = lines[0];
        if (string.IsNullOrEmpty(session)) return;

        NetProcessed.TryGetValue(session, out int done);
        int high = done, before = done;

        for (int i = 1; i < lines.Length; i++)
        {
            var f = lines[i].Split('\t');
            // Anything at or below the highest sequence seen is skipped, whether acknowledged
            // earlier or repeated within this bundle. Lines must come in ascending order. The high
            // mark moves before the op runs, so an op that throws still counts as done and isn't
            // retried.
            if (f.Length < 2 || !int.TryParse(f[0], out int seq) || seq <= high) continue;
            high = seq;

            string op = f[1];
            string uid = f.Length > 2 ? f[2] : "";
            var args = f.Length > 3 ? f[3..] : Array.Empty<string>();
            try
            {
                if (op == "add") HostAdd(session, uid, args);
                else if (op == "pick") HostPick(session, uid);
                else if (NetOps.TryGetValue(op, out var handle)) handle(session, uid, args);
            }
            catch (Exception e) { Kit.Log?.Warning("Co-op request '" + op + "': " + e.Message); }
        }

        // An acknowledgement is published only when something new was taken.
        if (high != before)
        {
            NetProcessed[session] = high;
            FortifyApi.ShareState(NetKey + "_ack_" + session, high.ToString());
        }
    }

    private static float[] Floats(string s)
    {
        if (string.IsNullOrEmpty(s)) return null;
        // A value that doesn't parse becomes 0.
        var f = s.Split(',');
        var r = new float[f.Length];
        for (int i = 0; i < f.Length; i++)
            float.TryParse(f[i], System.Globalization.NumberStyles.Float,
                           System.Globalization.CultureInfo.InvariantCulture, out r[i]);
        return r;
    }

    private static string Csv(float[] a)
    {
        if (a == null) return "";
        var parts = new string[a.Length];
        for (int i = 0; i < a.Length; i++)
            parts[i] = a[i].ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
        return string.Join(",", parts);
    }

    private static void HostAdd(string session, string id, string[] args)
    {
        var spec = Catalog.Get(id);
        // args[0] is the position, args[1] the rotation, and args[2] the optional extra floats.
        if (spec?.Template == null || args.Length < 2)
        {
            Kit.Log?.Warning("Co-op: a friend placed '" + id + "' but it couldn't be placed here. Gave it back to them.");
            NetGrant(session, id, -1, 1);          // an id this end doesn't know, or a bad request
            return;
        }
        var extraF = args.Length > 2 ? Floats(args[2]) : null;
        Vector3[] extra = null;
        // Read as xyz triples; one or two trailing floats are dropped, so 7 floats make 2 vectors.
        if (extraF is { Length: >= 3 })
        {
            extra = new Vector3[extraF.Length / 3];
            for (int e = 0; e < extra.Length; e++) extra[e] = new Vector3(extraF[e * 3], extraF[e * 3 + 1], extraF[e * 3 + 2]);
        }
        // A missing or short position becomes the origin, and a missing rotation becomes identity.
        var pos = V(Floats(args[0]));
        var p = Create(spec, pos, Q(Floats(args[1])), null, extra);
        // The uid is made here, and the next HostTick publishes it to the guests.
        UpdateRecord(p);
        Items.Add(p);
        Version++;

        // A failure to play the sound doesn't stop the add.
        try { NetworkSingleton<BuildManager>.Instance?.PlayBuildSound(BuildableItemDefinition.EBuildSoundType.Wood, pos); } catch { }
        Kit.RaiseCreated(p);
    }

    private static void HostPick(string session, string uid)
    {
        var p = FindByUid(uid);
        // Only if the kit lets it be picked up; the item then goes to the client who asked.
        if (p != null && (Kit.CanPickUp == null || Kit.CanPickUp(p)))
        {
            var id = p.Spec.Id;
            Remove(p);
            // Removed before the grant is made. If the pickup is refused nothing is granted, and
            // the guest shows its hidden copy again after 6 s.
            NetGrant(session, id, -1, 1);
        }
    }

    private static void GuestTick()
    {
        // Confirmed up to here, everything before it can be forgotten. If the host restarted, it stops saying this
        // session's id and what is in the outbox goes out again, counted from where the host has reset to.
        if (int.TryParse(FortifyApi.SharedState(NetKey + "_ack_" + Session), out int acked))
            NetOutbox.RemoveAll(e => e.Seq <= acked);
        RefundStaleAdds(int.TryParse(FortifyApi.SharedState(NetKey + "_ack_" + Session), out int a) ? a : -1);

        if (NetOutbox.Count > 0 && UnityEngine.Time.unscaledTime >= _netResendAt) NetFlush();

        // Every grant of this kind, taken once each.
        string gr = FortifyApi.SharedState(NetKey + "_gr_" + Session);
        if (!string.IsNullOrEmpty(gr))
            foreach (var g in gr.Split(';'))
            {
                int c = g.IndexOf(':');
                // Only entries above the last applied sequence are taken, which relies on the
                // host's list staying in ascending order. If more than 40 grants are made between
                // two reads, the oldest have already been dropped from the list.
                if (c <= 0 || !int.TryParse(g[..c], out int s) || s <= _netGrantApplied) continue;
                // Marked applied before parsing, so a malformed entry is passed over for good
                // rather than retried.
                _netGrantApplied = s;
                var f = g[(c + 1)..].Split(',');
                if (f.Length == 3 && int.TryParse(f[1], out int q) && int.TryParse(f[2], out int n)) NetOwed.Add((f[0], q, n));
            }

        // Handed out one unit at a time until they're gone, however many inventory takes.
        for (int i = NetOwed.Count - 1; i >= 0; i--)
        {
            var (id, q, n) = NetOwed[i];
            int did = GiveLocal(id, q, n);
            // Whatever didn't fit stays owed and is tried again on the next tick, half a second
            // later. A negative count from NetGive is treated as none given.
            if (did >= n) NetOwed.RemoveAt(i); else NetOwed[i] = (id, q, n - Math.Max(0, did));
        }

        string header = FortifyApi.SharedState(NetKey + "_s");
        if (string.IsNullOrEmpty(header)) return;
        int bar = header.IndexOf('|');
        if (bar <= 0 || !int.TryParse(header[(bar + 1)..], out int parts) || parts <= 0) return;
        // The stamp keeps its '|', so version 1 can't match a piece stamped "12|".
        string stamp = header[..bar] + "|";
        var sb = new StringBuilder();
        for (int i = 0; i < parts; i++)
        {
            string piece = FortifyApi.SharedState(NetKey + "_s" + i);
            if (piece == null || !piece.StartsWith(stamp, StringComparison.Ordinal)) return;   // mixed snapshot, wait
            sb.Append(piece, stamp.Length, piece.Length - stamp.Length);
        }
        string data = sb.ToString();

        // With unchanged data the mirror is skipped, but picks still time out.
        if (data == _netApplied) { UnhideStalePicks(); return; }
        var recs = Decode(data);
        _netApplied = data;
        Mirror(recs);
        UnhideStalePicks();
    }

    /// <summary>Gives back anything still out after the grants have had time to land, so a lost one isn't gone for good.</summary>
    private static void UnhideStalePicks()
    {
        if (NetPicking.Count == 0) return;
        var gone = new List<string>();
        foreach (var kv in NetPicking)
            if (UnityEngine.Time.unscaledTime - kv.Value > 6f)
            {
                gone.Add(kv.Key);
                var picked = FindByUid(kv.Key);
                if (picked?.Go != null) picked.Go.SetActive(true);   // nothing owns it, so show it again rather than leave it missing
            }
        // Removed after the loop, since the dictionary can't change while it is being enumerated.
        foreach (var uid in gone) NetPicking.Remove(uid);
    }

    private static void Mirror(List<PlacedRecord> recs)
    {
        // Local items without a uid are dropped once: the host's layout replaces them.
        if (!_netGuestCleared)
        {
            _netGuestCleared = true;
            // Iterates a copy because Remove changes Items.
            foreach (var p in Items.ToArray())
                if (p.Rec == null || string.IsNullOrEmpty(p.Rec.Uid)) Remove(p);
        }

        var wanted = new HashSet<string>();
        foreach (var rec in recs)
        {
            // A uid repeated in the data keeps only its first record.
            if (rec == null || rec.Uid == null || !wanted.Add(rec.Uid)) continue;
            var spec = Catalog.Get(rec.Id);
            // The uid is already in the wanted set, so a local piece with this uid is kept as it
            // is rather than removed below.
            if (spec?.Template == null || rec.Pos == null || rec.Rot == null) continue;

            var existing = FindByUid(rec.Uid);
            if (existing != null && !string.Equals(existing.Spec.Id, rec.Id, StringComparison.OrdinalIgnoreCase))
            {
                Remove(existing);                  // the id changed, so the item is different now
                existing = null;
            }

            if (existing == null)
            {
                existing = Create(spec, V(rec.Pos), Q(rec.Rot), rec);
                Items.Add(existing);
                Version++;
                Kit.RaiseCreated(existing);
                continue;
            }

            // Only where it isn't already, or every mirrored item keeps re-setting its transform every half second,
            // which fights anything that asked for a different spot and is pure per-frame waste otherwise.
            var pos = V(rec.Pos);
            var rot = Q(rec.Rot);
            // Moves only past 1 cm (0.0001 is 0.01 squared) or 0.1 degrees.
            if ((existing.Go.transform.position - pos).sqrMagnitude > 0.0001f ||
                Quaternion.Angle(existing.Go.transform.rotation, rot) > 0.1f)
                existing.Go.transform.SetPositionAndRotation(pos, rot);

            // Text, state or channel changed: the kit re-reads it, or dresses it again from scratch.
            bool state = existing.Text != rec.Text || existing.Active != rec.Active || existing.Channel != rec.Channel;
            // The record is replaced on every pass, so the next UidOf or encode reads the host's
            // values.
            existing.Rec = rec;
            if (state)
            {
                existing.Text = rec.Text;
                existing.Active = rec.Active;
                existing.Channel = rec.Channel;
                if (Kit.Reparse != null) Kit.Reparse(existing);
                else
                {
                    Kit.RaiseRemoved(existing);
                    Kit.RaiseCreated(existing);
                }
            }
        }

        foreach (var p in Items.ToArray())
            if (p.Rec?.Uid == null || !wanted.Contains(p.Rec.Uid))
            {
                // Uses "" when there is no record; removing a key that isn't there does nothing.
                NetPicking.Remove(p.Rec?.Uid ?? "");   // the host removed it, so nothing is waited on
                Remove(p);
            }
    }

    private static bool GuestPlace(ItemSpec spec, Vector3 pos, Quaternion rot, Vector3[] extra)
    {
        float[] ex = null;
        if (extra != null)
        {
            ex = new float[extra.Length * 3];
            for (int e = 0; e < extra.Length; e++) { ex[e * 3] = extra[e].x; ex[e * 3 + 1] = extra[e].y; ex[e * 3 + 2] = extra[e].z; }
        }
        NetSend("add", spec.Id, Csv(F(pos)), Csv(F(rot)), Csv(ex));
        // Always true, since the result only arrives later through the mirror.
        return true;
    }

    /// <summary>Asks the host to pick it up. The item is hidden meanwhile, and shown again if the host never removes it.</summary>
    private static void GuestPickUp(Placed p)
    {
        var uid = UidOf(p);
        // Only one pick request per uid is in flight until it resolves or times out.
        if (uid == null || NetPicking.ContainsKey(uid)) return;
        NetPicking[uid] = UnityEngine.Time.unscaledTime;
        if (p.Go != null) p.Go.SetActive(false);
        NetSend("pick", uid);
    }

    private static float[] F(Vector3 v) => new[] { v.x, v.y, v.z };
    private static float[] F(Quaternion q) => new[] { q.x, q.y, q.z, q.w };
    private static Vector3 V(float[] a) => a is { Length: >= 3 } ? new Vector3(a[0], a[1], a[2]) : Vector3.zero;
    private static Quaternion Q(float[] a) => a is { Length: >= 4 } ? new Quaternion(a[0], a[1], a[2], a[3]) : Quaternion.identity;

    // --- per-frame ------------------------------------------------------

    public static void Load()
    {
        // Reset first also clears all co-op state.
        Reset();
        if (IsGuest) return;    // the host's layout comes through the mirror, not this save
        List<PlacedRecord> records = null;
        try
        {
            var json = FortifyApi.GetData(Kit.SaveKey);
            if (!string.IsNullOrEmpty(json)) records = JsonSerializer.Deserialize<List<PlacedRecord>>(json);
        }
        catch (Exception e) { Kit.Log?.Warning($"Couldn't read the saved items ({e.Message})."); }

        if (records == null) return;

        int count = 0;
        foreach (var rec in records)
        {
            var spec = Catalog.Get(rec?.Id);
            // Records with an unknown id, no template, or a missing position or rotation are
            // skipped.
            if (spec?.Template == null || rec.Pos == null || rec.Rot == null) continue; // unknown id, or no template
            var p = Create(spec, V(rec.Pos), Q(rec.Rot), rec);
            Items.Add(p);
            count++;
            Kit.RaiseCreated(p);
        }
        // Bumped even when nothing was loaded.
        Version++;
        if (count > 0) Kit.Log?.Msg($"Put back {count} placed item(s).");
    }

    public static void Save()
    {
        try
        {
            var records = new List<PlacedRecord>();
            foreach (var p in Items.ToArray())
            {
                if (p.Go == null) continue;
                UpdateRecord(p);
                records.Add(p.Rec);
            }
            FortifyApi.SetData(Kit.SaveKey, JsonSerializer.Serialize(records));
        }
        catch (Exception e) { Kit.Log?.Warning("Couldn't save the placed items: " + e.Message); }
    }

    public static void Reset()
    {
        NetReset();
        // Every piece is reported removed before its object is destroyed.
        foreach (var p in Items)
        {
            Kit.RaiseRemoved(p);
            if (p.Go != null) UnityEngine.Object.Destroy(p.Go);
        }
        Items.Clear();
        Version++;
        DestroyGhost();
        _hint = null;
        _nearCheckAt = 0f;
    }

    /// <summary>Copies where a piece is and what it holds into its record, making the record and uid if needed.</summary>
    internal static void UpdateRecord(Placed p)
    {
        // Go must be set; this reads its transform.
        var tr = p.Go.transform;
        if (p.Rec == null) p.Rec = new PlacedRecord { Id = p.Spec.Id };
        if (string.IsNullOrEmpty(p.Rec.Uid)) p.Rec.Uid = NewUid();
        p.Rec.Pos = F(tr.position);
        p.Rec.Rot = F(tr.rotation);
        p.Rec.Active = p.Active;
        p.Rec.Channel = p.Channel;
        p.Rec.Text = p.Text;
        // With no extra points, the record keeps whatever Extra it already had.
        if (p.Extra != null)
        {
            var ex = new float[p.Extra.Length * 3];
            for (int e = 0; e < p.Extra.Length; e++) { ex[e * 3] = p.Extra[e].x; ex[e * 3 + 1] = p.Extra[e].y; ex[e * 3 + 2] = p.Extra[e].z; }
            p.Rec.Extra = ex;
        }
    }

    public static void Update()
    {
        NetUpdate();        // applied here so everything below already sees a guest's items and a host's requests
        _hint = null;

        var player = Player.Local;
        var cam = GetCamera();
        var holding = EquippedId();
        if (player == null || cam == null || UiBusy(player))
        {
            HideGhost();
            return;
        }

        var spec = Catalog.Get(holding);
        if (spec != null)
        {
            // An item with its own way of working never reaches the free placement path, which is for displays that do nothing.
            if (Kit.CustomPlace.TryGetValue(spec.Id, out var placer))
            {
                HideGhost();
                placer(spec, cam, player, out _hint);
            }
            else UpdatePlacing(spec, cam, player);
        }
        else
        {
            HideGhost();
            UpdateLooking(cam, player);
        }
    }

    private static void UpdatePlacing(ItemSpec spec, Camera cam, Player player)
    {
        // A new preview only when the held id changes; the turn and wall step reset with it.
        if (_ghostId != spec.Id)
        {
            DestroyGhost();
            _rotIndex = 0;
            _turn = 0f;
            CreateGhost(spec);
        }

        bool stepped = spec.RotateStep > 0f;
        bool free = FortifyApi.KeyHeld(KeyCode.LeftAlt);
        if (FortifyApi.KeyDown(Kit.RotateKey))
        {
            // A wall item turns only when it has a step. A floor item turns 15 degrees with Alt,
            // otherwise by its step, or 90 degrees without one.
            if (spec.Kind == PlaceKind.Wall) { if (stepped) _rotIndex++; }
            else _turn = Mathf.Repeat(_turn + (free ? FineTurn : stepped ? spec.RotateStep : 90f), 360f);
        }
        string rotateHint = spec.Kind == PlaceKind.Wall
            ? (stepped ? $"    [{Kit.RotateKey}] Rotate" : "")
            : free ? $"    [{Kit.RotateKey}] Turn {FineTurn:0}°" : $"    [{Kit.RotateKey}] Rotate";

        if (!Aim(cam, PlaceReach, player, out var hit))
        {
            HideGhost();
            _hint = spec.Kind == PlaceKind.Wall ? "Aim at a wall" : "Aim at the ground or a floor";
            return;
        }

        string blocked = null;
        Vector3 pos;
        Quaternion rot;
        if (spec.Kind == PlaceKind.Wall)
        {
            var n = hit.normal;
            // A vertical surface has a normal with y near 0. Above 0.35, the surface is more than
            // about 20 degrees off vertical.
            if (Mathf.Abs(n.y) > 0.35f)
            {
                HideGhost();
                _hint = "Aim at a wall, not the floor or ceiling";
                return;
            }
            var facing = new Vector3(n.x, 0f, n.z).normalized;
            // Set 4 mm out along the flattened normal, so it sits just in front of the surface.
            pos = hit.point + facing * 0.004f;
            rot = Quaternion.LookRotation(facing, Vector3.up);
            if (stepped)
                rot *= Quaternion.Euler(0f, 0f, spec.RotateStep * (_rotIndex % Mathf.Max(1, Mathf.RoundToInt(360f / spec.RotateStep))));
            if (!FitsWall(pos, rot, hit.collider, player, free))
                blocked = free ? "Doesn't fit here" : "Doesn't fit here (hold Left Alt to fit it in closer)";
        }
        else
        {
            // A normal y below 0.75 is a slope steeper than about 41 degrees.
            if (hit.normal.y < 0.75f)
            {
                HideGhost();
                _hint = "Aim at flat ground or a floor";
                return;
            }
            GridFrame(hit.point, out var origin, out var yaw);
            var frame = Quaternion.Euler(0f, yaw, 0f);
            pos = hit.point;
            if (!free)
            {
                // Snapped to the lot's grid, in the grid's own frame.
                var local = Quaternion.Inverse(frame) * (pos - origin);
                // Rounded in the lot's frame. With a 0.25 m tile, 1.13 becomes 1.25 (4.52 tiles
                // rounds to 5).
                local.x = Mathf.Round(local.x / Tile) * Tile;
                local.z = Mathf.Round(local.z / Tile) * Tile;
                pos = origin + frame * local;
                // The snapped point can leave the surface aimed at, so the floor height is read
                // again beneath it.
                pos.y = GroundY(pos, hit.point.y, player);
            }
            // Squared to the grid on the camera's quarter, plus any turn.
            int quarter = Mathf.RoundToInt(Mathf.DeltaAngle(yaw, cam.transform.eulerAngles.y) / 90f);
            rot = Quaternion.Euler(0f, yaw + 90f * quarter + _turn, 0f);
            if (!Fits(pos, rot, hit.collider, player, free))
                blocked = FortifyApi.DevKeys ? "Doesn't fit here (" + LastBlocker + ")"
                        : free ? "Doesn't fit here" : "Doesn't fit here (hold Left Alt to fit it in closer)";
        }

        ShowGhost(pos, rot, blocked == null);
        if (blocked != null)
        {
            _hint = blocked;
            return;
        }

        string freeHint = free ? "    Free placement" : spec.Kind == PlaceKind.Floor ? "    [Hold Left Alt] Place freely" : "";
        _hint = "[Click] Place " + spec.Name + rotateHint + freeHint;
        if (GameInput.GetButtonDown(GameInput.ButtonCode.PrimaryClick)) PlaceNow(spec, pos, rot);
    }

    /// <summary>The ground below a point that may be floating or buried, otherwise the surface you aimed at.</summary>
    private static float GroundY(Vector3 snapped, float fallback, Player player)
    {
        // Cast from 1.2 m above over 3 m, so it covers 1.2 m above the point down to 1.8 m below;
        // layer 2, the ghost's, is left out.
        var hits = Physics.RaycastAll(new Ray(snapped + Vector3.up * 1.2f, Vector3.down), 3f, ~(1 << 2), QueryTriggerInteraction.Ignore);
        float nearest = float.MaxValue;
        float y = fallback;
        for (int i = 0; i < hits.Length; i++)
        {
            var h = hits[i];
            if (h.collider == null || Ignored.Contains(h.collider.GetInstanceID())) continue;
            if (h.collider.transform.IsChildOf(player.transform)) continue;
            if (_ghost != null && h.collider.transform.IsChildOf(_ghost.transform)) continue;
            if (h.normal.y < 0.75f) continue;      // a wall under here says nothing about the floor
            if (h.distance >= nearest) continue;
            nearest = h.distance;
            y = h.point.y;
        }
        return y;
    }

    // --- placing --------------------------------------------------------

    /// <summary>Places the held item here, taking one from the equipped slot.</summary>
    internal static Placed PlaceNow(ItemSpec spec, Vector3 pos, Quaternion rot, Vector3[] extra = null)
    {
        var inv = PlayerSingleton<PlayerInventory>.Instance;
        var slot = inv != null ? inv.equippedSlot : null;
        // Only places while the item in hand is still this spec's id.
        if (slot == null || slot.ItemInstance == null || !string.Equals(slot.ItemInstance.ID, spec.Id, StringComparison.OrdinalIgnoreCase))
            return null;

        if (IsGuest)
        {
            // The item still comes out of the inventory here; the host adds it to the shared layout.
            slot.ChangeQuantity(-1, false);
            try { NetworkSingleton<BuildManager>.Instance?.PlayBuildSound(BuildableItemDefinition.EBuildSoundType.Wood, pos); } catch { }
            GuestPlace(spec, pos, rot, extra);
            return null;           // it appears on the next mirror, under its own id
        }

        var p = Create(spec, pos, rot, null, extra);
        UpdateRecord(p);
        Items.Add(p);
        Version++;
        _nearCheckAt = 0f;       // so the next near check sees it at once
        // One is taken from the slot only after the piece exists.
        slot.ChangeQuantity(-1, false);
        try { NetworkSingleton<BuildManager>.Instance?.PlayBuildSound(BuildableItemDefinition.EBuildSoundType.Wood, pos); } catch { }

        Kit.RaiseCreated(p);
        return p;
    }

    /// <summary>
    /// Places an item by code rather than from the hand, so no held item or inventory count is involved.
    /// Needs Load to have run, like Version.
    /// </summary>
    internal static Placed PlaceFree(ItemSpec spec, Vector3 pos, Quaternion rot)
    {
        if (IsGuest) return null;       // the host places it, and nothing mirrors records the other way
        if (spec?.Template == null) return null;
        var p = Create(spec, pos, rot, null);
        UpdateRecord(p);
        Items.Add(p);
        Version++;
        Kit.RaiseCreated(p);
        return p;
    }

    private static Placed Create(ItemSpec spec, Vector3 pos, Quaternion rot, PlacedRecord rec, Vector3[] extra = null)
    {
        var go = UnityEngine.Object.Instantiate(spec.Template);
        // FindPlaced finds a placed item's root by this name prefix, so both must stay in step.
        go.name = Kit.Prefix + "Placed_" + spec.Id;
        go.transform.SetParent(null, false);
        go.transform.SetPositionAndRotation(pos, rot);
        go.SetActive(true);

        var p = new Placed { Go = go, Spec = spec, Rec = rec, Extra = extra };
        if (rec != null)
        {
            p.Active = rec.Active;
            p.Channel = rec.Channel;
            p.Text = rec.Text;
            if (rec.Extra is { Length: >= 3 })
            {
                p.Extra = new Vector3[rec.Extra.Length / 3];
                for (int e = 0; e < p.Extra.Length; e++)
                    p.Extra[e] = new Vector3(rec.Extra[e * 3], rec.Extra[e * 3 + 1], rec.Extra[e * 3 + 2]);
            }
        }
        return p;
    }

    /// <summary>Dev: puts a stack of every catalog item in the inventory, where it fits.</summary>
    internal static void DevGive()
    {
        var inv = PlayerSingleton<PlayerInventory>.Instance;
        if (inv == null) return;
        foreach (var spec in Catalog.Items)
        {
            try
            {
                var def = Registry.GetItem<ItemDefinition>(spec.Id);
                var inst = def?.GetDefaultInstance(2);
                if (inst != null && inv.CanItemFitInInventory(inst, 1)) inv.AddItemToInventory(inst);
            }
            catch { }
        }
        Kit.Log?.Msg("Dev: items given.");
    }

    // --- looking at placed items ---------------------------------------

    private static void UpdateLooking(Camera cam, Player player)
    {
        // Only aims when something placed is within 9 m, checked a few times a second.
        if (Time.unscaledTime >= _nearCheckAt)
        {
            // Reuses the tile size as the interval, 0.25 s, so the check runs four times a second.
            _nearCheckAt = Time.unscaledTime + Tile;
            _anyNear = false;
            var eye = cam.transform.position;
            foreach (var p in Items)
                if (p.Go != null && (p.Go.transform.position - eye).sqrMagnitude < 9f * 9f)
                {
                    _anyNear = true;
                    break;
                }
        }
        if (!_anyNear) return;

        if (!Aim(cam, UseReach, player, out var hit)) return;

        var placed = FindPlaced(hit.collider);
        if (placed != null)
        {
            // A kit's own use handler may say what aiming at it does; otherwise it's the pickup hint.
            string text;
            if (!Kit.Use.TryGetValue(placed.Spec.Id, out var use) || !use(placed, hit, out text))
                text = "[" + Core.PickupLabel + "] Pick up " + placed.Spec.Name;
            _hint = text;

            // Picked up on a held right click, if the kit lets it go.
            if ((Kit.CanPickUp == null || Kit.CanPickUp(placed)) && PickupHold.Held(placed.Go)) PickUp(placed);
        }
    }

    internal static void PickUp(Placed p)
    {
        // A guest can't take from the shared save: the host confirms, which stops two clients racing for the same item.
        if (IsGuest) { GuestPickUp(p); return; }

        var inv = PlayerSingleton<PlayerInventory>.Instance;
        var def = Registry.GetItem<ItemDefinition>(p.Spec.Id);
        if (inv == null || def == null) return;

        var inst = def.GetDefaultInstance(1);
        if (!inv.CanItemFitInInventory(inst, 1))
        {
            _hint = "Your inventory is full";
            return;
        }
        inv.AddItemToInventory(inst);
        Remove(p);
    }

    internal static void Remove(Placed p)
    {
        // Raised first, so the kit can let go of it before it's destroyed.
        Kit.RaiseRemoved(p);
        if (p.Go != null) UnityEngine.Object.Destroy(p.Go);
        Items.Remove(p);
        Version++;
    }

    internal static Placed FindPlaced(Collider col)
    {
        if (col == null) return null;
        // The hit may be any child of a placed item, whose root is found by its name prefix.
        string prefix = Kit.Prefix + "Placed_";
        // Walks up to the first ancestor with the prefix. If that one isn't a listed item, the
        // search stops there rather than going further up.
        for (var t = col.transform; t != null; t = t.parent)
        {
            if (!t.name.StartsWith(prefix, StringComparison.Ordinal)) continue;
            foreach (var p in Items)
                if (p.Go != null && p.Go.transform == t) return p;
            break;
        }
        return null;
    }

    // --- ghost ----------------------------------------------------------

    private static void CreateGhost(ItemSpec spec)
    {
        if (spec.Template == null) return;

        _ghost = UnityEngine.Object.Instantiate(spec.Template);
        _ghost.name = Kit.Prefix + "Ghost";
        _ghost.transform.SetParent(null, false);

        _ghostLocalBounds = LocalBounds(_ghost);
        _ghostLift = spec.FitLift;
        _ghostFit = spec.FitBounds;

        // Only the look, nothing that blocks or places or does anything.
        foreach (var col in _ghost.GetComponentsInChildren<Collider>(true)) UnityEngine.Object.DestroyImmediate(col);
        foreach (var obs in _ghost.GetComponentsInChildren<NavMeshObstacle>(true)) UnityEngine.Object.DestroyImmediate(obs);
        foreach (var l in _ghost.GetComponentsInChildren<Light>(true)) l.enabled = false;
        foreach (var a in _ghost.GetComponentsInChildren<AudioSource>(true)) a.enabled = false;
        foreach (var c in _ghost.GetComponentsInChildren<Camera>(true)) c.enabled = false;

        // The Ignore Raycast layer, which the aiming and fit casts leave out.
        SetLayer(_ghost.transform, 2);
        _ghostId = spec.Id;
        // Set false so the call below always applies the valid material.
        _ghostShowingValid = false;
        ApplyGhostMaterial(true);    // the game's own white-tinted ghost, which is what reads as "will fit"
        _ghost.SetActive(false);
    }

    /// <summary>Re-created only when the item changes: moving it every frame is just a transform set.</summary>
    private static void ShowGhost(Vector3 pos, Quaternion rot, bool valid)
    {
        if (_ghost == null) return;
        _ghost.transform.SetPositionAndRotation(pos, rot);
        if (!_ghost.activeSelf) _ghost.SetActive(true);
        // Materials are swapped only when validity flips, not every frame.
        if (valid != _ghostShowingValid) ApplyGhostMaterial(valid);
    }

    /// <summary>Build mode's own ghosts, so an invalid spot reads as the game's red, not just a different shade of it.</summary>
    private static void ApplyGhostMaterial(bool valid)
    {
        _ghostShowingValid = valid;
        Material mat = null;
        try
        {
            var bm = NetworkSingleton<BuildManager>.Instance;
            if (bm != null) mat = valid ? bm.ghostMaterial_White : bm.ghostMaterial_Red;
        }
        catch { }
        if (mat == null)
            mat = valid ? Models.Mat("ghost_ok", new Color(0.8f, 0.9f, 1f), 0f, 0.3f)
                        : Models.Mat("ghost_bad", new Color(1f, 0.3f, 0.3f), 0f, 0.3f);

        foreach (var r in _ghost.GetComponentsInChildren<Renderer>(true))
        {
            // At least one slot, so a renderer with no materials still shows the ghost.
            var arr = new Il2CppReferenceArray<Material>(Mathf.Max(1, r.sharedMaterials.Length));
            for (int i = 0; i < arr.Length; i++) arr[i] = mat;
            r.sharedMaterials = arr;
        }
    }

    internal static void HideGhost()
    {
        if (_ghost != null && _ghost.activeSelf) _ghost.SetActive(false);
    }

    private static void DestroyGhost()
    {
        if (_ghost != null) UnityEngine.Object.Destroy(_ghost);
        _ghost = null;
        _ghostId = null;
    }

    /// <summary>The nearest solid thing the crosshair covers within reach, skipping the player, the ghost and property boundaries.</summary>
    internal static bool Aim(Camera cam, float reach, Player player, out RaycastHit best)
    {
        best = default;
        var hits = Physics.RaycastAll(cam.transform.position, cam.transform.forward, reach, ~(1 << 2), QueryTriggerInteraction.Ignore);
        float nearest = float.MaxValue;
        bool found = false;

        // Refreshed before filtering, so the set checked below is at most 5 s old.
        RefreshIgnored();
        for (int i = 0; i < hits.Length; i++)
        {
            var h = hits[i];
            // Triggers are already left out by the query; the flag is checked again here.
            if (h.collider == null || h.collider.isTrigger) continue;
            if (Ignored.Contains(h.collider.GetInstanceID())) continue;
            var tr = h.collider.transform;
            if (tr.IsChildOf(player.transform)) continue;
            if (_ghost != null && tr.IsChildOf(_ghost.transform)) continue;

            if (h.distance < nearest)
            {
                nearest = h.distance;
                best = h;
                found = true;
            }
        }
        return found;
    }

    // --- properties -----------------------------------------------------

    /// <summary>Whether this collider is one of the property boundaries that aiming and fit tests skip.</summary>
    internal static bool IsPropertyBounds(Collider c) => c != null && Ignored.Contains(c.GetInstanceID());

    /// <summary>The lot this point is on, so anything standing on a property can list it without redoing the work.</summary>
    internal static Il2CppScheduleOne.Property.Property PropertyAt(Vector3 point, float within = 12f)
    {
        // The nearest lot the player owns.
        try
        {
            var owned = Il2CppScheduleOne.Property.Property.OwnedProperties;
            Il2CppScheduleOne.Property.Property best = null;
            // The limit is the starting best, so only a lot strictly nearer than it counts.
            float nearest = within;
            for (int i = 0; owned != null && i < owned.Count; i++)
            {
                var prop = owned[i];
                if (prop == null) continue;
                float d = DistanceToProperty(prop, point);
                if (d >= nearest) continue;
                nearest = d;
                best = prop;
            }
            return best;
        }
        catch { return null; }
    }

    /// <summary>The game's own grid to build on, since it can turn either way and isn't the map or the camera's facing.</summary>
    internal static void GridFrame(Vector3 point, out Vector3 origin, out float yaw)
    {
        origin = Vector3.zero;
        yaw = 0f;
        try
        {
            // Owned lots within 25 m come first, then any lot within 6 m. Otherwise the world grid
            // at the origin with no turn is used.
            if (Nearest(Il2CppScheduleOne.Property.Property.OwnedProperties, point, 25f, ref origin, ref yaw)) return;
            Nearest(Il2CppScheduleOne.Property.Property.Properties, point, 6f, ref origin, ref yaw);
        }
        catch { }
    }

    private static bool Nearest(Il2CppSystem.Collections.Generic.List<Il2CppScheduleOne.Property.Property> list,
                                Vector3 point, float within, ref Vector3 origin, ref float yaw)
    {
        if (list == null) return false;
        float best = within;
        bool found = false;
        for (int i = 0; i < list.Count; i++)
        {
            var prop = list[i];
            if (prop == null) continue;
            float d = DistanceToProperty(prop, point);
            if (d >= best) continue;
            best = d;

            var tr = prop.transform;
            try
            {
                var grids = prop.Grids;
                // The lot's first building grid gives the frame, if it has one; otherwise the
                // lot's own transform does.
                if (grids != null && grids.Count > 0 && grids[0] != null) tr = grids[0].transform;
            }
            catch { }
            origin = tr.position;
            yaw = tr.eulerAngles.y;
            found = true;
        }
        return found;
    }

    /// <summary>The lot's invisible boundary, which is what the game checks before letting anything be built there.</summary>
    private static float DistanceToProperty(Il2CppScheduleOne.Property.Property prop, Vector3 p)
    {
        float best = float.MaxValue;
        try
        {
            var boxes = prop.propertyBoundsColliders;
            if (boxes != null)
                for (int i = 0; i < boxes.Length; i++)
                    if (boxes[i] != null) best = Mathf.Min(best, DistanceToBox(boxes[i], p));
        }
        catch { }
        // With no boundary boxes, the distance is to the lot's transform less 15 m, floored at 0;
        // a lot 20 m away reads as 5.
        return best == float.MaxValue ? Mathf.Max(0f, Vector3.Distance(prop.transform.position, p) - 15f) : best;
    }

    /// <summary>Distance from a point to the nearest point of a box collider.</summary>
    private static float DistanceToBox(UnityEngine.BoxCollider box, Vector3 p)
    {
        // In the box's own space, over the same centre as its size, or a lot that isn't at its origin read as further away
        // the further it was from zero and pushed its own boundary by that much.
        var tr = box.transform;
        var local = tr.InverseTransformPoint(p) - box.center;
        var half = box.size * 0.5f;
        var clamped = new UnityEngine.Vector3(
            Mathf.Clamp(local.x, -half.x, half.x),
            Mathf.Clamp(local.y, -half.y, half.y),
            Mathf.Clamp(local.z, -half.z, half.z));
        // Zero for a point inside the box, since clamping leaves it where it is.
        return Vector3.Distance(p, tr.TransformPoint(clamped + box.center));
    }

    // --- fit ------------------------------------------------------------

    private static bool Fits(Vector3 pos, Quaternion rot, Collider ground, Player player, bool close = false)
    {
        var b = _ghostFit ?? _ghostLocalBounds;
        float lift = _ghostLift;
        if (lift > 0f)
        {
            // Stood on whatever's under the corners rather than the point it's set down at: the middle often missed a
            // slope's low side and left the front half under the terrain.
            float under = pos.y;
            // Nine samples in a 3x3 pattern: corners, edge midpoints and centre, each inset 0.15 m
            // from the box's edge.
            for (int i = 0; i < 9; i++)
            {
                float dx = (i % 3 - 1) * Mathf.Max(0f, b.extents.x - 0.15f);
                float dz = (i / 3 - 1) * Mathf.Max(0f, b.extents.z - 0.15f);
                var w = pos + rot * new Vector3(b.center.x + dx, 0f, b.center.z + dz);
                // GroundY raises the start by another 1.2 m, so each sample casts from 2 m above
                // the set-down height down to 1 m below it.
                under = Mathf.Max(under, GroundY(w + Vector3.up * 0.8f, pos.y, player));
            }
            // Refused if the ground under it rises more than 1.2 m; otherwise the box starts above the highest point.
            if (under - pos.y > 1.2f) return false;
            // Ground 0.5 m above the set-down point gives a lift of at least 0.8 m.
            lift = Mathf.Max(lift, under - pos.y + 0.3f);
        }

        // The lift can't take away more of the box than its height less 0.3 m.
        lift = Mathf.Clamp(lift, 0f, Mathf.Max(0f, b.size.y - 0.3f));

        // With Left Alt, the footprint is checked at 60% of its width and depth.
        float narrow = close ? 0.6f : 1f;
        var half = new Vector3(
            Mathf.Max(0.02f, b.extents.x * narrow - 0.06f),
            Mathf.Max(0.02f, b.extents.y - 0.06f - lift * 0.5f),
            Mathf.Max(0.02f, b.extents.z * narrow - 0.06f));
        var centre = pos + rot * (b.center + Vector3.up * (0.06f + lift * 0.5f));
        return Clear(centre, half, rot, ground, player);
    }

    /// <summary>A flush thin box reads inside whatever it's lying against, so a wall's own plane is taken off instead.</summary>
    private static bool FitsWall(Vector3 pos, Quaternion rot, Collider wall, Player player, bool close = false)
    {
        // Wall fits always measure the mesh, never the spec's fit box.
        var b = _ghostLocalBounds;
        float narrow = close ? 0.6f : 1f;
        var half = new Vector3(
            Mathf.Max(0.02f, b.extents.x * narrow - 0.04f),
            Mathf.Max(0.02f, b.extents.y * narrow - 0.04f),
            Mathf.Max(0.02f, b.extents.z - 0.04f));
        // The test box is pushed 3 cm forward, off the wall's plane.
        var centre = pos + rot * (b.center + Vector3.forward * 0.03f);
        return Clear(centre, half, rot, wall, player);
    }

    private static bool Clear(Vector3 centre, Vector3 half, Quaternion rot, Collider surface, Player player)
    {
        var hits = Physics.OverlapBox(centre, half, rot, ~(1 << 2), QueryTriggerInteraction.Ignore);
        for (int i = 0; i < hits.Length; i++)
        {
            var c = hits[i];
            if (c == null || c == surface || c.isTrigger) continue;
            if (Ignored.Contains(c.GetInstanceID())) continue;
            if (c.transform.IsChildOf(player.transform)) continue;
            // Matched by type name, since a terrain collider is left out by its type rather than
            // by its shape.
            if (c.GetIl2CppType().Name == "TerrainCollider") continue;   // its AABB spans its tile and every other one
            // Characters have a large box but are never actually there.
            try { if (c.GetComponentInParent<Player>() != null || c.GetComponentInParent<NPC>() != null) continue; } catch { }
            // Only the first blocker found is kept.
            LastBlocker = c.name;
            if (FortifyApi.DevKeys && UnityEngine.Time.unscaledTime - _blockedLogAt > 2f)
            {
                _blockedLogAt = UnityEngine.Time.unscaledTime;
                Kit.Log?.Msg("Dev: no room, " + c.name + " is in the way.");
            }
            return false;
        }
        return true;
    }

    /// <summary>Refreshed every 5 s: the set barely changes in play.</summary>
    private static void RefreshIgnored()
    {
        if (UnityEngine.Time.unscaledTime < _ignoredRefreshAt) return;
        _ignoredRefreshAt = UnityEngine.Time.unscaledTime + 5f;
        // Rebuilt from scratch, so lots added or removed show up within 5 s.
        Ignored.Clear();
        try
        {
            var list = Il2CppScheduleOne.Property.Property.Properties;
            for (int i = 0; list != null && i < list.Count; i++)
            {
                var boxes = list[i] != null ? list[i].propertyBoundsColliders : null;
                for (int j = 0; boxes != null && j < boxes.Length; j++)
                    if (boxes[j] != null) Ignored.Add(boxes[j].GetInstanceID());
            }
        }
        catch { }
    }

    // --- helpers --------------------------------------------------------

    internal static bool UiBusy(Player player)
    {
        try
        {
            if (Kit.Busy != null && Kit.Busy()) return true;
            if (GameInput.IsTyping) return true;
            if (player.IsInVehicle || player.IsSleeping || player.IsArrested) return true;

            var pc = PlayerSingleton<PlayerCamera>.Instance;
            if (pc != null && pc.ActiveUIElementCount > 0) return true;
        }
        catch { }
        return false;
    }

    internal static Camera GetCamera()
    {
        try
        {
            var pc = PlayerSingleton<PlayerCamera>.Instance;
            if (pc != null && pc.Camera != null) return pc.Camera;
        }
        catch { }
        return Camera.main;
    }

    internal static string EquippedId()
    {
        try { return PlayerSingleton<PlayerInventory>.Instance?.equippedSlot?.ItemInstance?.ID; }
        catch { return null; }
    }

    private static Bounds LocalBounds(GameObject go)
    {
        var worldToLocal = go.transform.worldToLocalMatrix;
        // With no meshes, the result stays a zero-size box at the origin.
        bool first = false;
        var result = new Bounds(Vector3.zero, Vector3.zero);
        var mrs = go.GetComponentsInChildren<MeshRenderer>(true);
        foreach (var mr in mrs)
        {
            var mf = mr.GetComponent<MeshFilter>();
            if (mf == null || mf.sharedMesh == null) continue;
            var b = mf.sharedMesh.bounds;
            // Maps mesh space into the root's space, so the root's own position and rotation are
            // left out of the bounds.
            var m = worldToLocal * mr.transform.localToWorldMatrix;
            for (int i = 0; i < 8; i++)
            {
                var local = b.center + Vector3.Scale(b.extents,
                    new Vector3((i & 1) != 0 ? 1f : -1f, (i & 2) != 0 ? 1f : -1f, (i & 4) != 0 ? 1f : -1f));
                var p = m.MultiplyPoint3x4(local);
                if (!first) { result = new Bounds(p, Vector3.zero); first = true; }
                else result.Encapsulate(p);
            }
        }
        return result;
    }

    internal static void SetLayer(Transform t, int layer)
    {
        t.gameObject.layer = layer;
        for (int i = 0; i < t.childCount; i++) SetLayer(t.GetChild(i), layer);
    }

    /// <summary>
    /// One placed piece: its object, spec and the record that is saved and shared.
    /// </summary>
    internal sealed class Placed
    {
        public GameObject Go;
        public ItemSpec Spec;
        public PlacedRecord Rec;
        public int Channel;
        public string Text;
        public string Label;
        public Camera Feed;
        public bool OnShip;
        public Vector3[] Extra;
        public object State;
        public bool Active = true;
    }
}
