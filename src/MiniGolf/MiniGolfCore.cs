/*
 * MelonLoader entry point for the mini golf kit. On start it registers the mod with Host, creates
 * the preference entries and adds seven catalog items with their model builders. It then wires the
 * Use handlers of the course, tee and cup to Golf and registers the "mg_num" network operation.
 * Each frame Golf.Update runs only when Host.Update returns true, and OnGUI draws the hint and the
 * golf HUD. SaveBest and HoleInOne keep records in preferences.
 */
using Il2CppFishNet.Managing;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using S1API.Money;
using VELVIZO.FybCommon;
using UnityEngine;
using VELVIZO.ZenroLix;

namespace MiniGolf;

/// <summary>
/// Backyard Mini Golf — a 9 x 23 m course on one snap, plus tees, cups, ramps, bumper walls
/// and a windmill for custom holes. Walk up to a tee and press your Use key.
/// </summary>
public sealed class MiniGolfCore : MelonMod
{
    private static MelonPreferences_Entry<float> _price;
    private static MelonPreferences_Entry<bool> _walk;
    private static MelonPreferences_Entry<int> _best, _aces;
    /// <summary>
    /// Defaults to true until the preference entry exists.
    /// </summary>
    internal static bool AutoWalk => _walk?.Value ?? true;

    public override void OnInitializeMelon()
    {
        try
        {
            Host.Init(this, "MiniGolf", "Backyard Mini Golf", "mg_", null, null, Golf.Reset);
            // Reuses the category if it already exists.
            var cat = MelonPreferences.GetCategory("MiniGolf") ?? MelonPreferences.CreateCategory("MiniGolf", "Backyard Mini Golf");
            _walk = cat.CreateEntry("WalkToBall", true, "Walk to your ball automatically",
                "After each putt you're moved behind your ball, lined up with the cup.");
            _price = cat.CreateEntry("PriceMultiplier", 1f, "Price multiplier",
                "Multiplies the shop prices (1 = normal, 0 = free). Applies after a game restart.");
            // The trailing true hides these record entries from the preference menu.
            _best = cat.CreateEntry("BestRound", 0, "Best 9-hole round", "", true);
            _aces = cat.CreateEntry("HolesInOne", 0, "Holes in one", "", true);
            // Clamped so a negative setting never gives a negative price.
            Kit.PriceMultiplier = () => Mathf.Max(0f, _price?.Value ?? 1f);
            FortifyApi.SetNotifyIcon("trophy");
            // Arguments after the name are price, stack limit and rotation step in degrees.
            Add("mg_course", "Mini Golf Course (9 Holes)", 6500f, 1, 90f,
                "A full 9-hole backyard mini golf course on a 9 x 23 m footprint: a hump, a windmill, " +
                "zig-zags, bumper posts, a raised green, a sliding gate, a tunnel and a jump over the water. " +
                "Walk up to a tee and press E to play. Friends play along in co-op on one scorecard.",
                Course.NineHole);
            Add("mg_tee", "Golf Tee (Custom Hole)", 120f, 9, 15f,
                "Start of a custom hole. Look at it and press F to set its hole number (1-9), then place a " +
                "Golf Cup with the same number anywhere. Build your own course in your yard, your house or " +
                "across the roofs.", Course.Tee);
            Add("mg_cup", "Golf Cup and Flag", 160f, 9, 15f,
                "End of a custom hole. Press F to match its number to a Golf Tee.", Course.Cup);
            Add("mg_fairway", "Fairway Strip", 90f, 20, 15f,
                "A 3 m strip of green with rails on both sides, to build custom holes.", Course.Fairway);
            Add("mg_ramp", "Golf Ramp", 110f, 10, 15f,
                "A 1.5 m railed hump for custom holes. Both ends sit flush with fairways, tees and cups.", Course.Ramp);
            Add("mg_bumper", "Golf Bumper", 40f, 20, 15f,
                "A low wooden bumper wall the ball bounces off.", Course.Bumper);
            Add("mg_windmill", "Golf Windmill", 650f, 3, 90f,
                "The classic: a windmill with spinning blades over the gap.", Course.Windmill);
            // The tee and the cup share UseCustom, which tells them apart by spec id.
            Kit.Use["mg_course"] = Golf.UseCourse;
            Kit.Use["mg_tee"] = Golf.UseCustom;
            Kit.Use["mg_cup"] = Golf.UseCustom;
            Kit.Busy = () => Golf.Busy;
            Placement.NetOps["mg_num"] = Golf.HostNum;
            // Set last, so it is reached only when every step above succeeded.
            Host.Ok = true;
            LoggerInstance.Msg("Backyard Mini Golf loaded. The course and the custom pieces are at Dan's Hardware and Handy Hank's Hardware.");
        }
        catch (System.Exception e)
        {
            LoggerInstance.Error("Backyard Mini Golf couldn't start: " + e.Message + ". It needs MelonLoader 0.7 and S1API (Bars fork) 3.2.3 or newer.");
        }
    }

    /// <summary>
    /// Every item is a ground piece with the same green icon colour.
    /// </summary>
    private static void Add(string id, string name, float price, int stack, float rot, string desc,
                            System.Func<GameObject> build) =>
        Catalog.Add(new ItemSpec { Id = id, Name = name, Price = price, Kind = PlaceKind.Ground,
            StackLimit = stack, RotateStep = rot, IconColor = new Color(0.13f, 0.55f, 0.22f),
            Description = desc, BuildModel = build });

    internal static void SaveBest(int total, int par)
    {
        try
        {
            if (_best == null) return;
            // A stored 0 means no record yet; otherwise only a strictly lower total replaces it.
            if (_best.Value == 0 || total < _best.Value)
            {
                _best.Value = total;
                MelonPreferences.Save();
                FortifyApi.Notify("Mini Golf", $"New best round: {total} (par {par}).");
            }
        }
        catch { }
    }

    internal static void HoleInOne()
    {
        try
        {
            _aces.Value++;
            MelonPreferences.Save();
            // Pays $100 cash for each hole in one.
            Money.ChangeCashBalance(100f, true, true);
            FortifyApi.Notify("Mini Golf", $"Hole in one! +$100 (that's {_aces.Value}).");
        }
        catch { }
    }

    public override void OnUpdate()
    {
        if (!Host.Update()) return;
        try { Golf.Update(); }
        catch (System.Exception e) { if (Time.frameCount % 600 == 0) LoggerInstance.Warning("Mini Golf: " + e.Message); }
    }

    public override void OnGUI()
    {
        Host.DrawHint();
        try { Golf.DrawGui(); } catch { }
    }
}
