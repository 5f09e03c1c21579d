/*
 * Runs a mini golf round over pieces placed in the world. Scan rebuilds the holes (a tee and a cup
 * position per number 1–9), the spinning and sliding obstacles and the water zones from placed
 * pieces whose spec id starts with "mg_". UseCourse and UseCustom build the look-at prompt and
 * start a round on the Use key. Update runs every frame and moves one shared ball through sinking,
 * out-of-bounds reset, rolling until still, and charging a putt. Per-hole strokes live in a
 * nine-slot array that feeds Board, the scorecard and DrawGui.
 */
using System;
using System.Collections.Generic;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using VELVIZO.FybCommon;
using VELVIZO.ZenroLix;
using UnityEngine;

namespace MiniGolf;

/// <summary>
/// Mini golf: snap the course or the custom pieces down, look at a tee to read the prompt,
/// press your Use key, putt.
///   Aim with the camera. Hold the LEFT mouse button to charge the putt, release to hit.
///   The ball is a physical object: it rolls down slopes and bounces off walls.
///   X — quit, C — scorecard.
/// Custom holes: a Tee piece with a number (set it with F) plus a Cup with the same number =
/// a hole. Up to 9 holes.
/// </summary>
internal static class Golf
{
    /// <summary>
    /// Tee and Cup stay at Vector3.zero until a matching marker is found, and Scan drops any hole
    /// still holding zero in either field.
    /// </summary>
    internal sealed class HoleDef { public int N; public Vector3 Tee; public Vector3 Cup; }
    /// <summary>
    /// Keyed by hole number and cleared and refilled by every rebuild in Scan.
    /// </summary>
    private static readonly Dictionary<int, HoleDef> Holes = new();
    private static readonly List<Transform> Spinners = new();
    private static readonly List<Transform> Sliders = new();
    /// <summary>
    /// Each Bounds is centred on a water marker and sized from its lossy scale, stretched four
    /// times vertically so a ball sitting above the surface still counts as in the water.
    /// </summary>
    private static readonly List<Bounds> Water = new();
    /// <summary>
    /// Placement.Version seen at the last rebuild; it is set to -1 so it differs from the current
    /// version and the next Scan rebuilds at once.
    /// </summary>
    private static int _scanVer = -1;
    /// <summary>
    /// Strokes per hole at index hole-1; a 0 means the hole was not played, and EndRound skips such
    /// slots.
    /// </summary>
    private static int[] _strokes = new int[9];

    public static bool Busy => Playing;

    // ---------------------------------------------------------------- scan

    /// <summary>Build the hole list from the pieces in the world (cached; re-reads on change).</summary>
    public static void Scan()
    {
        // Skips the rebuild only while both hold: under 2 seconds since the last one and no
        // placement change since then.
        if (Time.unscaledTime < _scanAt && _scanVer == Placement.Version) return;
        _scanAt = Time.unscaledTime + 2f;
        _scanVer = Placement.Version;
        Holes.Clear(); Spinners.Clear(); Sliders.Clear(); Water.Clear();
        var teeCenters = new Dictionary<int, Vector3>();
        var cupCenters = new Dictionary<int, Vector3>();
        foreach (var p in Placement.Items)
        {
            if (p == null || p.Go == null) continue;
            if (p.Spec == null || !p.Spec.Id.StartsWith("mg_", StringComparison.Ordinal)) continue;
            // Passing false leaves inactive children out, so hidden markers define nothing.
            foreach (var t in p.Go.GetComponentsInChildren<Transform>(false))
            {
                var n = t.name;
                // Course markers carry their number in the name, e.g. "mg_tee_4" gives
                // Substring(7) = "4", hole 4; a later marker with the same number overwrites the
                // earlier position.
                if (n.StartsWith("mg_tee_", StringComparison.Ordinal) &&
                    int.TryParse(n.Substring(7), out int tn)) Get(tn).Tee = t.position;
                else if (n.StartsWith("mg_cup_", StringComparison.Ordinal) &&
                         int.TryParse(n.Substring(7), out int cn)) Get(cn).Cup = t.position;
                else if (n == "mg_tee") teeCenters[Mathf.Clamp(p.Channel, 1, 9)] = t.position;
                else if (n == "mg_cup") cupCenters[Mathf.Clamp(p.Channel, 1, 9)] = t.position;
                else if (n == "mg_spin") Spinners.Add(t);
                else if (n == "mg_slide") Sliders.Add(t);
                else if (n == "mg_water_zone")
                    Water.Add(new Bounds(t.position, Vector3.Scale(t.lossyScale, new Vector3(1f, 4f, 1f))));
            }
        }
        // Custom tees and cups pair by channel; a course hole with the same number keeps its slot,
        // and among custom pieces with one channel the last one scanned wins.
        foreach (var kv in teeCenters)
            if (cupCenters.TryGetValue(kv.Key, out var cup) && !Holes.ContainsKey(kv.Key))
                Holes[kv.Key] = new HoleDef { N = kv.Key, Tee = kv.Value, Cup = cup };
        // Keys are collected first because entries cannot be removed from a dictionary while it is
        // being enumerated.
        var remove = new List<int>();
        foreach (var kv in Holes)
            if (kv.Value.Tee == Vector3.zero || kv.Value.Cup == Vector3.zero) remove.Add(kv.Key);
        foreach (var k in remove) Holes.Remove(k);
    }
    /// <summary>
    /// Unscaled time before which Scan may skip its rebuild.
    /// </summary>
    private static float _scanAt;

    /// <summary>
    /// Returns the hole for n, creating an empty one on first use so tee and cup markers can fill
    /// it in any order.
    /// </summary>
    private static HoleDef Get(int n)
    {
        if (!Holes.TryGetValue(n, out var h)) Holes[n] = h = new HoleDef { N = n };
        return h;
    }

    /// <summary>
    /// Numbers outside 1–9 fall back to par 3.
    /// </summary>
    internal static int ParOf(int n) => (n >= 1 && n <= 9) ? Course.Par[n - 1] : 3;

    // ------------------------------------------------------------ entries

    public static bool UseCourse(Placement.Placed p, RaycastHit hit, out string hint)
    {
        Scan();
        hint = null;
        // Only a tee within 1.6 m of the hit point counts; with none, the method returns false and
        // hint stays null.
        int n = NearestTee(hit.point, 1.6f);
        if (n <= 0) return false;
        var key = FortifyApi.UseKey;
        // During a round the prompt only reports the hole in play, and no second round can start.
        hint = Playing ? $"Hole {_hole} in play    [X] Quit round"
                       : $"Hole {n} (par {ParOf(n)})    [{key}] Play from here";
        if (!Playing && FortifyApi.KeyDown(key)) StartRound(n);
        return true;
    }

    public static bool UseCustom(Placement.Placed p, RaycastHit hit, out string hint)
    {
        Scan();
        var key = FortifyApi.UseKey;
        bool tee = p.Spec.Id == "mg_tee";
        int num = Mathf.Clamp(p.Channel, 1, 9);
        // A channel below 1 is stored as 1, and only the host writes the record.
        if (p.Channel < 1) { p.Channel = 1; if (!Placement.IsGuest) Placement.UpdateRecord(p); }
        bool paired = Holes.ContainsKey(num);
        hint = (tee ? $"Tee for hole {num}" : $"Cup for hole {num}") +
               "    [F] Change hole number" +
               (tee && paired && !Playing ? $"    [{key}] Play" : tee && !paired ? "    (place a cup with the same number)" : "");
        if (FortifyApi.KeyDown(KeyCode.F))
        {
            // F cycles the number upward and wraps: 9 % 9 + 1 = 1.
            int next = (num % 9) + 1;
            // A guest asks the host to store the number and also sets it locally so the prompt
            // updates at once.
            if (Placement.IsGuest) Placement.NetSend("mg_num", Placement.UidOf(p), next.ToString());
            p.Channel = next;
            if (!Placement.IsGuest) Placement.UpdateRecord(p);
            // Forces a rebuild so the renumbered piece pairs on the next Scan.
            _scanVer = -1;
        }
        else if (tee && paired && !Playing && FortifyApi.KeyDown(key)) StartRound(num);
        return true;
    }

    /// <summary>
    /// Host handler for the "mg_num" request; it ignores an unknown uid or a missing or unparsable
    /// number and clamps the rest to 1–9.
    /// </summary>
    public static void HostNum(string session, string uid, string[] args)
    {
        var p = Placement.FindByUid(uid);
        if (p == null || args.Length == 0 || !int.TryParse(args[0], out int v)) return;
        p.Channel = Mathf.Clamp(v, 1, 9);
        Placement.UpdateRecord(p);
        _scanVer = -1;
    }

    /// <summary>
    /// Compares squared distances against within² and keeps the strictly closest tee; returns -1
    /// when no tee is inside the radius.
    /// </summary>
    private static int NearestTee(Vector3 at, float within)
    {
        int best = -1; float bestD = within * within;
        foreach (var kv in Holes)
        {
            float d = (kv.Value.Tee - at).sqrMagnitude;
            if (d < bestD) { bestD = d; best = kv.Key; }
        }
        return best;
    }

    // ---------------------------------------------------------------- play

    private static int _hole, _holeStrokes;
    private static GameObject _ball;
    private static Rigidbody _rb;
    /// <summary>
    /// Where the ball last came to rest; a penalty puts it back here.
    /// </summary>
    private static Vector3 _lastRest;
    private static bool _rolling;
    /// <summary>
    /// Seconds the ball has stayed below the rest speed in a row.
    /// </summary>
    private static float _stillFor;
    private static bool _charging;
    /// <summary>
    /// Charge level from 0 to 1; _powerDir is +1 or -1 and makes it swing back and forth.
    /// </summary>
    private static float _power, _powerDir = 1f;
    private static float _msgUntil;
    private static string _msg = "";
    private static bool _sinking;
    private static float _sinkT;
    private static bool _showCard;
    private static float _cardUntil;
    /// <summary>
    /// Bouncy physics material, created once and shared by the ball.
    /// </summary>
    private static PhysicMaterial _bounce;
    internal static bool Playing;

    private static void StartRound(int first)
    {
        Playing = true;
        // A fresh array, so a new round starts with an empty scorecard.
        _strokes = new int[9];
        Say("Mini golf! Aim with the camera, hold the mouse to charge, let go to putt.", 4f);
        Board.ResetMine();
        StartHole(first);
    }

    private static void StartHole(int n)
    {
        Scan();
        // If the hole no longer exists, for example because a piece was picked up, the round ends
        // instead.
        if (!Holes.TryGetValue(n, out var h)) { EndRound(); return; }
        _hole = n; _holeStrokes = 0; _sinking = false;
        // The ball starts 5 cm above the tee marker.
        MakeBall(h.Tee + Vector3.up * 0.05f);
        _lastRest = _ball.transform.position;
        StandBehind();
        Board.Publish(_hole, _strokes, _ball.transform.position);
    }

    private static void EndRound()
    {
        Playing = false; _charging = false;
        if (_ball != null) UnityEngine.Object.Destroy(_ball);
        _ball = null;
        int total = 0, par = 0;
        // Par is summed only over holes with strokes, e.g. playing holes 1 and 2 compares their
        // total against those two pars alone.
        for (int i = 0; i < 9; i++) if (_strokes[i] > 0) { total += _strokes[i]; par += Course.Par[i]; }
        if (total > 0)
        {
            int diff = total - par;
            // A negative diff already prints its minus sign through ToString.
            Say($"Round over: {total} strokes ({(diff == 0 ? "even par" : (diff > 0 ? "+" + diff : diff.ToString()))})", 6f);
            _showCard = true; _cardUntil = Time.unscaledTime + 8f;
            MiniGolfCore.SaveBest(total, par);
        }
        // Hole 0 with a zero position tells Board the round is over.
        Board.Publish(0, _strokes, Vector3.zero);
    }

    /// <summary>A real ball: rolling down a slope — or getting pushed — keeps it moving.</summary>
    private static void MakeBall(Vector3 at)
    {
        // The ball is created once and reused; later calls only reset its motion and position.
        if (_ball == null)
        {
            _ball = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            _ball.name = "mg_ball";
            _ball.transform.localScale = Vector3.one * 0.09f;
            // The ball survives scene loads; EndRound and Reset destroy it.
            UnityEngine.Object.DontDestroyOnLoad(_ball);
            _ball.GetComponent<MeshRenderer>().sharedMaterial = Course.White;
            _rb = _ball.AddComponent<Rigidbody>();
            _rb.mass = 0.05f;
            _rb.drag = 0.55f;
            _rb.angularDrag = 1.6f;
            _rb.interpolation = RigidbodyInterpolation.Interpolate;
            // Continuous dynamic detection keeps the small, fast ball from passing through thin
            // walls between physics steps.
            _rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            if (_bounce == null)
                _bounce = new PhysicMaterial { bounciness = 0.55f, dynamicFriction = 0.35f,
                                               staticFriction = 0.4f, bounceCombine = PhysicMaterialCombine.Maximum };
            _ball.GetComponent<SphereCollider>().sharedMaterial = _bounce;
        }
        _rb.velocity = Vector3.zero; _rb.angularVelocity = Vector3.zero;
        // Both the transform and the rigidbody are moved so the jump takes effect at once.
        _ball.transform.position = at; _rb.position = at;
        // Not rolling puts Update back into the aiming state.
        _rolling = false; _stillFor = 0f;
    }

    /// <summary>Stand just behind the ball, facing the cup.</summary>
    private static void StandBehind()
    {
        try
        {
            if (!Holes.TryGetValue(_hole, out var h) || _ball == null) return;
            Vector3 dir = h.Cup - _ball.transform.position; dir.y = 0f;
            // Aim is horizontal only; with the ball within 0.1 m of the cup, world forward is used
            // instead.
            if (dir.sqrMagnitude < 0.01f) dir = Vector3.forward; else dir.Normalize();
            Vector3 stand = _ball.transform.position - dir * 1.1f;
            var player = Player.Local;
            if (player == null) return;
            var pm = PlayerSingleton<PlayerMovement>.Instance;
            // Moves through PlayerMovement when available; otherwise the player transform is set
            // directly, 10 cm up.
            if (pm != null) pm.Teleport(stand, Quaternion.LookRotation(dir, Vector3.up), true);
            else player.transform.position = stand + Vector3.up * 0.1f;
            player.transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
            var pc = PlayerSingleton<PlayerCamera>.Instance;
            // Points the camera at the ball, tilted 0.6 toward the cup direction.
            if (pc != null)
                pc.transform.rotation = Quaternion.LookRotation(
                    (_ball.transform.position - pc.transform.position).normalized + dir * 0.6f, Vector3.up);
        }
        catch { }
    }

    /// <summary>
    /// Obstacles animate even outside a round: spinners turn 70° per second around local Z, and
    /// sliders sweep ±0.38 m on local X.
    /// </summary>
    public static void Update()
    {
        Scan();
        float dt = Time.deltaTime;
        float t = Time.time;
        foreach (var s in Spinners) if (s != null) s.localRotation = Quaternion.Euler(0f, 0f, t * 70f);
        foreach (var s in Sliders) if (s != null)
        {
            var lp = s.localPosition;
            s.localPosition = new Vector3(Mathf.Sin(t * 1.4f) * 0.38f, lp.y, lp.z);
        }
        Board.Update();
        if (!Playing) return;
        if (Keys.Down(KeyCode.X)) { EndRound(); return; }
        if (_ball == null || !Holes.TryGetValue(_hole, out var h)) { EndRound(); return; }

        Vector3 pos = _ball.transform.position;
        if (_sinking)
        {
            _sinkT += dt;
            // The ball is kinematic here, so this lerp toward 6 cm below the cup moves it; after
            // 0.6 s the hole is scored.
            _ball.transform.position = Vector3.Lerp(pos, h.Cup - Vector3.up * 0.06f, dt * 8f);
            if (_sinkT > 0.6f) FinishHole();
            return;
        }
        // down the cup?
        Vector3 d = pos - h.Cup;
        float speed = _rb.velocity.magnitude;
        // Holed when within 7.5 cm of the cup horizontally, less than 12 cm above it, and slower
        // than 2.6 m/s.
        if (new Vector2(d.x, d.z).magnitude < 0.075f && d.y < 0.12f && speed < 2.6f)
        {
            _sinking = true; _sinkT = 0f; _rb.isKinematic = true;
            return;
        }
        bool inWater = false;
        foreach (var w in Water) if (w.Contains(pos)) inWater = true;
        // Out of bounds means in water, more than 1.5 m below the tee, or farther from the cup
        // than the tee is plus 6 m, e.g. beyond 16 m on a 10 m hole.
        if (inWater || pos.y < h.Tee.y - 1.5f ||
            Vector3.Distance(pos, h.Cup) > Vector3.Distance(h.Tee, h.Cup) + 6f)
        {
            _holeStrokes++;
            Say(inWater ? "Splash! +1 stroke" : "Out of bounds! +1 stroke", 2f);
            MakeBall(_lastRest + Vector3.up * 0.05f);
            StandBehind();
            return;
        }
        if (_rolling)
        {
            // The ball counts as stopped after staying under 0.06 m/s for more than 0.45 s; any
            // faster frame resets the timer.
            if (speed < 0.06f)
            {
                _stillFor += dt;
                if (_stillFor > 0.45f)
                {
                    _rolling = false;
                    _rb.velocity = Vector3.zero; _rb.angularVelocity = Vector3.zero;
                    _lastRest = pos;
                    // The eight-stroke cap is checked only once the ball stops; the hole is
                    // recorded as 8 and play moves on.
                    if (_holeStrokes >= 8) { Say("That's the limit for this hole (8).", 2.5f); _strokes[_hole - 1] = 8; NextHole(); return; }
                    if (MiniGolfCore.AutoWalk) StandBehind();
                }
            }
            else _stillFor = 0f;
            Board.Publish(_hole, _strokes, pos);
            return;
        }
        // set up a shot — aim with the camera, hold the LEFT mouse button to charge.
        bool held = Keys.Held(KeyCode.Mouse0) || InputUtil.MouseHeld(0);
        // Power rises 0.9 per second and bounces between 0 and 1, so a full charge takes about 1.1
        // s and then drains.
        if (held)
        {
            if (!_charging) { _charging = true; _power = 0f; _powerDir = 1f; }
            _power += _powerDir * dt * 0.9f;
            if (_power > 1f) { _power = 1f; _powerDir = -1f; }
            if (_power < 0f) { _power = 0f; _powerDir = 1f; }
        }
        else if (_charging)
        {
            _charging = false;
            // Even a tap gives at least 0.04 power.
            Putt(Mathf.Max(0.04f, _power));
        }
    }

    /// <summary>
    /// Horizontal camera forward; a camera looking straight down falls back to world forward.
    /// </summary>
    private static Vector3 AimDir()
    {
        var cam = Camera.main;
        Vector3 f = cam != null ? cam.transform.forward : Vector3.forward;
        f.y = 0f;
        return f.sqrMagnitude < 0.001f ? Vector3.forward : f.normalized;
    }

    private static void Putt(float p)
    {
        _holeStrokes++;
        _rb.isKinematic = false;
        // Squaring the power eases it in, e.g. p = 0.5 gives 0.6 + 8.9 × 0.25 ≈ 2.8 m/s, and p = 1
        // gives 9.5 m/s.
        _rb.velocity = AimDir() * Mathf.Lerp(0.6f, 9.5f, p * p);
        _rolling = true; _stillFor = 0f;
    }

    private static void FinishHole()
    {
        _strokes[_hole - 1] = _holeStrokes;
        int par = ParOf(_hole);
        int diff = _holeStrokes - par;
        // A hole in one beats every other label; 3 or more over par shows "+diff", and 2 or more
        // under shows EAGLE.
        string name = _holeStrokes == 1 ? "HOLE IN ONE!" :
            diff <= -2 ? "EAGLE!" : diff == 2 ? "Double bogey" : diff == 1 ? "Bogey" : diff == 0 ? "Par" : diff == -1 ? "Birdie!" : "+" + diff;
        Say($"Hole {_hole}: {_holeStrokes} stroke{(_holeStrokes == 1 ? "" : "s")}  {name}", 3f);
        if (_holeStrokes == 1) MiniGolfCore.HoleInOne();
        // Undoes the kinematic state set when sinking began, so the reused ball can be putted
        // again.
        _rb.isKinematic = false;
        NextHole();
    }

    private static void NextHole()
    {
        int next = -1;
        // Goes to the next higher defined number, skipping gaps; there is no wrap, so starting at
        // hole 5 plays 5 to 9.
        for (int i = _hole + 1; i <= 9; i++) if (Holes.ContainsKey(i)) { next = i; break; }
        Board.Publish(_hole, _strokes, Vector3.zero);
        if (next < 0) EndRound();
        else StartHole(next);
    }

    /// <summary>
    /// The message shows until the given number of unscaled seconds has passed.
    /// </summary>
    private static void Say(string s, float secs) { _msg = s; _msgUntil = Time.unscaledTime + secs; }

    // ---------------------------------------------------------------- GUI

    public static void DrawGui()
    {
        float w = Screen.width, h = Screen.height;
        float now = Time.unscaledTime;
        if (Playing)
        {
            var info = new Rect(w * 0.5f - 230f, 60f, 460f, 34f);
            Ui.Fill(info, new Color(0f, 0f, 0f, 0.55f));
            Ui.Text(info, $"HOLE {_hole}   PAR {ParOf(_hole)}   STROKES {_holeStrokes}", 20,
                    Color.white, TextAnchor.MiddleCenter, true, true);
            // The power bar shows only while aiming.
            if (!_rolling && !_sinking)
            {
                var bar = new Rect(w * 0.5f - 160f, h * 0.78f, 320f, 18f);
                Ui.Fill(bar, new Color(0f, 0f, 0f, 0.6f));
                Ui.Fill(new Rect(bar.x, bar.y, bar.width * _power, bar.height),
                        Color.Lerp(new Color(0.3f, 0.9f, 0.3f), new Color(1f, 0.25f, 0.2f), _power));
                Ui.Text(new Rect(bar.x, bar.yMax + 4f, bar.width, 24f),
                        _charging ? "let go to putt"
                                  : "aim with the camera, hold the mouse to charge    [X] quit",
                        15, new Color(1f, 1f, 1f, 0.85f), TextAnchor.MiddleCenter, true, true);
            }
        }
        if (now < _msgUntil)
        {
            var rr = new Rect(0f, h * 0.3f, w, 50f);
            // The same text drawn 2 px down and right in dark colour acts as a shadow.
            Ui.Text(new Rect(rr.x + 2, rr.y + 2, rr.width, rr.height), _msg, 30, new Color(0f, 0f, 0f, 0.8f),
                    TextAnchor.MiddleCenter, true, false);
            Ui.Text(rr, _msg, 30, new Color(1f, 0.9f, 0.3f), TextAnchor.MiddleCenter, true, false);
        }
        // scorecard — hold C
        if ((Playing && Keys.Held(KeyCode.C)) || (_showCard && now < _cardUntil))
            Board.DrawCard(_strokes);
        // The key hint is hidden while C is held.
        if (Playing && !Keys.Held(KeyCode.C))
            Ui.Text(new Rect(w - 230f, h - 40f, 220f, 30f), "[C] scorecard", 14, new Color(1f, 1f, 1f, 0.7f),
                    TextAnchor.MiddleRight, false, false);
    }

    /// <summary>
    /// Passed to Host.Init as the reset callback; it clears the ball and holes and forces a
    /// rebuild.
    /// </summary>
    public static void Reset()
    {
        Playing = false;
        if (_ball != null) UnityEngine.Object.Destroy(_ball);
        _ball = null;
        Holes.Clear(); _scanVer = -1;
        Board.Reset();
    }
}
