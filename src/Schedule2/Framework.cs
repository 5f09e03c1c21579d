/*
 * Shares per-frame snapshots of Unity and game state so repeated callers in a frame avoid repeated
 * native reads. FrameShare, PlayerSnap and CamSnap each stamp Time.frameCount and refill their
 * cache only on the first call of a new frame, while Npcs rescans the NPC registry at most once a
 * second and reuses one wrapper per native pointer. Perf offers optional Stopwatch timing gated by
 * a constant, and Res opens embedded resources, inflating gzip data on the fly. All of these are
 * static caches that catch native exceptions and fall back to empty or earlier values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;

namespace Schedule2
{
    // ---- diagnostics ---------------------------------------------------
    // Per-phase Stopwatch totals (ticks). Zero cost while off.
    internal static class Perf
    {
        /// <summary>
        /// While this is false, Start returns 0, so Stop records nothing.
        /// </summary>
        internal const bool On = false;
        internal static long Start() => On ? System.Diagnostics.Stopwatch.GetTimestamp() : 0;
        internal static void Stop(string k, long t0)
        {
            // A t0 of 0 marks a timing that never started and is ignored.
            if (On && t0 != 0) PerfTotals.RecPerf(k, System.Diagnostics.Stopwatch.GetTimestamp() - t0);
        }
        // Measures one method in isolation under its own key. Zero indirection off.
        internal static void Time(string k, System.Action a)
        {
            // With timing off the action just runs, and otherwise elapsed ticks are added under
            // key k.
            if (!On) { a(); return; }
            long t0 = System.Diagnostics.Stopwatch.GetTimestamp();
            a();
            PerfTotals.RecPerf(k, System.Diagnostics.Stopwatch.GetTimestamp() - t0);
        }
    }

    // ---- shared per-frame state + Unity access snapshots --------------
    // The snapshot for frame N is taken once and shared; only the FIRST
    // caller in a frame pays the native cost.
    // Mouse read ONCE per frame. Backend-aware: if the legacy Input
    // properties throw, they are marked broken and every later caller
    // goes straight to the Input System device.
    internal static class FrameShare
    {
        private static int _frame = -1;
        private static Vector2 _mouse;
        private static bool _down;
        private static bool _legacyBroken;
        public static void Mouse(out Vector2 guiMouse, out bool leftDown)
        {
            int f = Time.frameCount;
            if (f != _frame)
            {
                _frame = f;
                Vector2 pos = new Vector2(0, 0);
                bool have = false;
                bool down = false;
                // After the first throw, the legacy path is never tried again for the rest of the
                // session.
                if (!_legacyBroken)
                {
                    try { pos = Input.mousePosition; down = Input.GetMouseButtonDown(0); have = true; }
                    catch { _legacyBroken = true; }
                }
                // If neither backend gives a reading, the position falls back to (0,0) with no
                // press.
                if (!have)
                {
                    try
                    {
                        UnityEngine.InputSystem.Mouse dev = UnityEngine.InputSystem.Mouse.current;
                        if (dev != null)
                        {
                            pos = dev.position.ReadValue();
                            down = dev.leftButton.wasPressedThisFrame;
                        }
                    }
                    catch { }
                }
                // The y axis is flipped from the input's bottom-left origin to GUI's top-left, so
                // on a 1080-px screen an input y of 100 becomes 980.
                _mouse = new Vector2(pos.x, Screen.height - pos.y);
                _down = down;
            }
            guiMouse = _mouse;
            // Later calls in the same frame get these cached values, so a click reads as down for
            // every caller that frame.
            leftDown = _down;
        }
    }

    internal static class PlayerSnap
    {
        private static readonly List<Player> _l = new List<Player>();
        private static int _f = -1;
        public static List<Player> List()
        {
            // The same list instance is returned to every caller, rebuilt in place, so callers
            // must not keep or modify it across frames.
            if (_f == Time.frameCount) return _l;
            _f = Time.frameCount;
            _l.Clear();
            try
            {
                Il2CppSystem.Collections.Generic.List<Player> pl = Player.PlayerList;
                int n = pl != null ? pl.Count : 0;
                for (int i = 0; i < n; i++)
                {
                    Player p = pl[i];
                    // Null entries are skipped, and on an exception the list keeps whatever was
                    // added before it.
                    if (p != null) _l.Add(p);
                }
            }
            catch { }
            return _l;
        }
    }

    internal static class CamSnap
    {
        private static int _f = -1;
        private static bool _ok;
        private static Vector3 _p;
        // Player camera instance first, Camera.main only as a fallback.
        public static bool Pos(out Vector3 p)
        {
            if (_f != Time.frameCount)
            {
                _f = Time.frameCount;
                _ok = false;
                try
                {
                    PlayerCamera cam = PlayerSingleton<PlayerCamera>.Instance;
                    // The player camera's transform is used when present, otherwise Camera.main,
                    // otherwise no position.
                    Transform tr = cam != null && cam.Camera != null ? cam.Camera.transform
                        : Camera.main != null ? Camera.main.transform : null;
                    if (tr != null) { _p = tr.position; _ok = true; }
                }
                catch { }
            }
            // When the read fails, p still gets the last good position, but the result is false.
            p = _p;
            return _ok;
        }
    }

    // One reused wrapper per NPC: movement, agent and agent transform are
    // bound once per NPC, and npc.ID is cached on first read.
    // Population scan itself cached ~1s; callers only read.
    internal static class Npcs
    {
        internal sealed class Info
        {
            public nint Key;
            public NPC Npc;
            NPCMovement _move;
            NavMeshAgent _agent;
            Transform _agentTr;
            bool _haveMove;
            // NPC.ID allocates a fresh string every call, so it is cached per NPC.
            string _id;
            bool _haveId;
            public NPCMovement Move
            {
                get
                {
                    if (!_haveMove)
                    {
                        // The flag is set before the try, so a failed binding is never retried and
                        // Move stays null for that wrapper.
                        _haveMove = true;
                        try
                        {
                            _move = Npc.Movement;
                            _agent = _move != null ? _move._agent : null;
                            _agentTr = _agent != null ? _agent.transform : null;
                        }
                        catch { }
                    }
                    return _move;
                }
            }
            /// <summary>
            /// Reading Move forces the one-time binding before the cached agent is returned.
            /// </summary>
            public NavMeshAgent Agent { get { var _ = Move; return _agent; } }
            public Transform AgentTr { get { var _ = Move; return _agentTr; } }
            public string Id
            {
                get
                {
                    // A null ID or an exception is cached as "", so Id is never null.
                    if (!_haveId) { _haveId = true; try { _id = Npc.ID ?? ""; } catch { _id = ""; } }
                    return _id;
                }
            }
        }
        static readonly List<Info> _list = new List<Info>();
        static readonly Dictionary<nint, Info> _byKey = new Dictionary<nint, Info>();
        static readonly HashSet<nint> _seen = new HashSet<nint>();
        static float _at = -10f;
        static int _count = -1;
        public static List<Info> All
        {
            get
            {
                float t = Time.unscaledTime;
                // Rescans once per second of unscaled time, and if time runs backwards (t below
                // _at) it rescans immediately; _at starts at -10 so the first read scans.
                if (t - _at < 1f && t >= _at) return _list;
                _at = t;
                try
                {
                    Il2CppSystem.Collections.Generic.List<NPC> reg = NPCManager.NPCRegistry;
                    int n = reg != null ? reg.Count : 0;
                    _list.Clear();
                    _seen.Clear();
                    for (int i = 0; i < n; i++)
                    {
                        NPC npc = reg[i];
                        if (npc == null) continue;
                        // Wrappers are keyed by the native object pointer, so the same NPC keeps
                        // its cached bindings and ID between scans.
                        nint key = npc.Pointer;
                        Info info;
                        // A wrapper whose NPC now compares null is replaced by a fresh one with
                        // empty caches.
                        if (!_byKey.TryGetValue(key, out info) || info.Npc == null)
                        {
                            info = new Info { Key = key, Npc = npc };
                            _byKey[key] = info;
                        }
                        _list.Add(info);
                        _seen.Add(key);
                    }
                    // Stale wrappers are pruned only once more than 32 extra are cached; with 100
                    // listed NPCs, pruning starts at 133 keys.
                    if (_byKey.Count > _list.Count + 32)
                    {
                        List<nint> stale = new List<nint>();
                        foreach (var k in _byKey.Keys) if (!_seen.Contains(k)) stale.Add(k);
                        foreach (var k in stale) _byKey.Remove(k);
                    }
                    _count = n;
                }
                catch { }
                return _list;
            }
        }
        /// <summary>
        /// Setting _at back to -10 makes the next All read rescan at once and rebuild every
        /// wrapper.
        /// </summary>
        public static void Reset() { _list.Clear(); _byKey.Clear(); _at = -10f; }
    }

    // ---- embedded resources --------------------------------------------
    // Gzipped resources are unpacked on open; unwrapped streams pass
    // through untouched.
    internal static class Res
    {
        static readonly Assembly Asm = typeof(Res).Assembly;
        public static Stream Open(string name)
        {
            Stream s = Asm.GetManifestResourceStream(name);
            if (s == null) return null;
            // Two bytes are peeked and the stream is rewound, which requires a seekable stream,
            // and a stream shorter than two bytes reads -1 and passes through.
            int b0 = s.ReadByte(), b1 = s.ReadByte();
            s.Position = 0;
            // 0x1f 0x8b is the gzip magic header, and any other start returns the original stream.
            if (b0 != 0x1f || b1 != 0x8b) return s;
            MemoryStream m = new MemoryStream();
            // The whole resource is inflated into memory, and disposing the GZipStream also closes
            // the source stream.
            using (GZipStream gz = new GZipStream(s, CompressionMode.Decompress)) gz.CopyTo(m);
            m.Position = 0;
            return m;
        }
    }
}
