// The host's part, in place of MelonLoader and the game: loads MiniGolf.dll as the loader does, keeps a
// small world (flat ground, the player with a camera at eye height, the two hardware stores, $10,000
// cash) and runs frames at 60 per second of game time, taking typed commands. All mini golf and
// placing behaviour stays in the mod.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using Il2CppScheduleOne;
using Il2CppScheduleOne.Building;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.Networking;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Shop;
using Il2CppSteamworks;
using MelonLoader;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Owns the simulated frame loop: every command that moves time ends in Frame, the only place the
/// mod's OnUpdate and OnGUI are called, so the mod sees time, input and physics only as Frame sets
/// them.
/// </summary>
public sealed class Shell
{
    /// <summary>
    /// Every frame advances game time by exactly this, so a wait of 1 second is always 60 frames,
    /// however fast the machine runs them.
    /// </summary>
    private const float Step = 1f / 60f;
    /// <summary>
    /// Load makes one ShopInterface per name, in this order, so AllShops[0], the shop every buy
    /// checks out through, is the first name.
    /// </summary>
    private static readonly string[] ShopNames = { "Dan's Hardware", "Handy Hank's Hardware" };

    private readonly TextWriter _out;
    private readonly MelonMod _mod;
    private readonly Stopwatch _clock = new();
    private GameObject _world;
    private Transform _player, _camera;
    /// <summary>
    /// Set by host or join and given to the Player made on the next load; it stays Player if
    /// neither was used.
    /// </summary>
    private string _name = "Player";
    /// <summary>
    /// Once a lobby is opened or joined, pacing stays on for the rest of the run: _pacedFrom is the
    /// game time at that moment and _clock measures real time since then.
    /// </summary>
    private bool _paced;
    private float _pacedFrom;

    public Shell(TextWriter output)
    {
        _out = output;
        // Sends MelonLogger output to the same writer as the shell's own lines, so the mod's log
        // lines and the command echoes come out in the order they happen.
        MelonLogger.Out = output;
        var managers = new GameObject("Managers");
        // The Managers object is kept across loads by DontDestroyOnLoad, unlike the World made by
        // Load, which quit destroys.
        Object.DontDestroyOnLoad(managers);
        managers.AddComponent<Registry>();
        managers.AddComponent<LoadManager>();
        managers.AddComponent<SaveManager>();
        managers.AddComponent<NotificationsManager>();
        managers.AddComponent<Lobby>();

        // As MelonLoader does: the assembly's MelonInfo names the mod's type, which is made and started.
        var context = AssemblyLoadContext.GetLoadContext(typeof(Shell).Assembly);
        // Resolves MiniGolf through the shell's own load context, so the mod binds to the same
        // UnityEngine, MelonLoader and game types already loaded here instead of separate copies.
        var asm = context.LoadFromAssemblyName(new AssemblyName("MiniGolf"));
        var info = asm.GetCustomAttribute<MelonInfoAttribute>();
        _out.WriteLine($"Loading {info.Name} v{info.Version} by {info.Author}");
        // SystemType is the mod class named in the attribute; CreateInstance needs it to have a
        // public parameterless constructor.
        _mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        _mod.OnInitializeMelon();
        // Written once right after start-up, so the file holds every entry created during
        // OnInitializeMelon.
        MelonPreferences.Save();
    }

    /// <summary>Runs one command and prints what it did.</summary>
    public void Run(string line)
    {
        // Splits on spaces with empty pieces dropped, so extra spaces are harmless but no
        // argument, such as a folder path, can contain a space.
        var a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # are skipped without an echo, so command scripts
        // can carry comments.
        if (a.Length == 0 || a[0].StartsWith("#")) return;
        _out.WriteLine("> " + line.Trim());
        // Only the command word is lower-cased; arguments keep their case, though buy and equip
        // match IDs ignoring case and key names are parsed ignoring case.
        try { Do(a[0].ToLowerInvariant(), a); }
        catch (Exception e) when (e is FormatException or IndexOutOfRangeException or ArgumentException)
        {
            _out.WriteLine("Couldn't do that: " + e.Message);
        }
    }

    private void Do(string cmd, string[] a)
    {
        // Read once, before the switch, so the command is judged by the state at its start: load,
        // lobby, time, input and placed work anywhere, all others need a loaded save.
        bool loaded = LoadManager.Instance.IsGameLoaded;
        switch (cmd)
        {
            case "load": Load(a[1]); break;
            case "host":
            case "join":
                // Lobby commands are refused once a save is loaded; host and join differ only in
                // the flag given to UseFolder and in the player name used by the next load.
                if (loaded) { _out.WriteLine("Open or join a lobby from the menu, before load."); break; }
                Lobby.Instance.LobbySteamID = SteamMatchmaking.UseFolder(a[1], cmd == "host");
                _name = cmd == "host" ? "Host" : "Friend";
                _paced = true;
                // Pacing starts now: game time at this moment is paired with a restarted
                // stopwatch, and later frames wait until real time elapsed catches up with game
                // time elapsed since.
                _pacedFrom = Time.unscaledTime;
                _clock.Restart();
                _out.WriteLine((cmd == "host" ? "Opened" : "Joined") + " the lobby in " + a[1] + " as " + _name);
                break;
            case "wait": Frames(Num(a[1])); break;
            // A press is one frame down and one frame up, so the mod sees both the press and the
            // release; it costs two frames, about 33 ms of game time.
            case "press": Key(a[1], true); Frame(); Key(a[1], false); Frame(); break;
            // For example, hold E 0.5 runs 30 frames with E down, then one more frame with it
            // released.
            case "hold": Key(a[1], true); Frames(Num(a[2])); Key(a[1], false); Frame(); break;
            case "down": Key(a[1], true); Frame(); break;
            case "up": Key(a[1], false); Frame(); break;
            case "placed":
                // Lists the mod's placed items, skipping entries with no GameObject; it needs no
                // save, printing whatever Items holds at the time.
                foreach (var p in VELVIZO.ZenroLix.Placement.Items)
                    if (p.Go != null)
                        _out.WriteLine($"  {p.Spec.Id} at {p.Go.transform.position} turned {p.Go.transform.eulerAngles.y:0} hole {p.Channel}{(p.Go.activeSelf ? "" : " (hidden)")}");
                break;
            default:
                // An unknown word before load gets this hint instead of the unknown-command
                // message, since InSave is reached only with a save loaded.
                if (!loaded) { _out.WriteLine("Load a save first: load DIR"); break; }
                InSave(cmd, a);
                break;
        }
    }

    private void InSave(string cmd, string[] a)
    {
        var inv = PlayerSingleton<PlayerInventory>.Instance;
        switch (cmd)
        {
            case "quit":
                // Marks the game unloaded and destroys the world with its player, camera, money,
                // build manager and shops.
                LoadManager.Instance.IsGameLoaded = false;
                Object.Destroy(_world);
                // The ShopInterface constructor adds each new shop to this static list, so without
                // clearing it the next load would list every shop twice and AllShops[0] would be
                // an old shop.
                ShopInterface.AllShops.Clear();
                // This frame runs the mod once with the game marked unloaded.
                Frame();
                _out.WriteLine("Back at the menu.");
                break;
            case "save":
                SaveManager.Instance.Save();
                _out.WriteLine("Saved to " + LoadManager.Instance.LoadedGameFolderPath);
                break;
            case "shops":
                foreach (var shop in ShopInterface.AllShops)
                {
                    _out.WriteLine(shop.ShopName + ":");
                    foreach (var l in shop.Listings)
                        _out.WriteLine($"  {l.Item.ID}  {l.name}  ${l.Price:0.##}  (stacks of {l.Item.StackLimit})  {l.Item.Description}");
                }
                break;
            case "buy":
                // Searches listings across all shops in shop order and takes the first whose item
                // ID matches ignoring case.
                var listing = ShopInterface.AllShops.SelectMany(s => s.Listings)
                    .FirstOrDefault(l => string.Equals(l.Item.ID, a[1], StringComparison.OrdinalIgnoreCase));
                // The count defaults to 1 and is parsed before the listing check, so a bad count
                // is reported as a format error even for an item no shop sells.
                int n = a.Length > 2 ? int.Parse(a[2]) : 1;
                if (listing == null) { _out.WriteLine("No shop sells " + a[1]); break; }
                // The checkout always goes through the first shop, whichever shop listed the item;
                // Buy returns null on success or the reason it refused.
                var why = ShopInterface.AllShops[0].Buy(listing, n);
                // The cost shown is Price times n, for example 3 at $12.50 shows $37.5; the cash
                // shown is read after the purchase.
                _out.WriteLine(why ?? $"Bought {n} x {listing.name} for ${listing.Price * n:0.##}. Cash: ${Cash:0.##}");
                break;
            case "inv":
                for (int i = 0; i < inv.hotbarSlots.Count; i++)
                {
                    var s = inv.hotbarSlots[i];
                    // Slots print 1-based; an empty slot shows -, and the slot in hand is found by
                    // reference comparison with equippedSlot.
                    _out.WriteLine($"  {i + 1}: {(s.ItemInstance == null ? "-" : s.ItemInstance.ID + " x" + s.Quantity)}{(s == inv.equippedSlot ? "  (in hand)" : "")}");
                }
                _out.WriteLine($"  cash: ${Cash:0.##}");
                break;
            case "equip":
                // With no argument, or with no slot holding that ID, slot is null and Equip(null)
                // empties the hands; among several matching slots the first one is taken.
                var slot = a.Length < 2 ? null : inv.hotbarSlots.FirstOrDefault(s =>
                    s.ItemInstance != null && string.Equals(s.ItemInstance.ID, a[1], StringComparison.OrdinalIgnoreCase));
                inv.Equip(slot);
                _out.WriteLine(slot == null ? "Hands empty." : "Holding " + slot.ItemInstance.Name);
                Frame();
                break;
            case "goto":
                // Moves the player directly through its transform on the ground plane, with y
                // fixed at 0; the camera follows as its child, staying 1.6 above.
                _player.position = new Vector3(Num(a[1]), 0f, Num(a[2]));
                Frame();
                break;
            case "look":
                var at = new Vector3(Num(a[1]), Num(a[2]), Num(a[3]));
                // Turns only the camera, not the player; a point at the camera's own position
                // gives a zero direction, and LookRotation then returns identity.
                _camera.rotation = Quaternion.LookRotation(at - _camera.position, Vector3.up);
                Frame();
                break;
            case "screen":
                // Prints what the mod drew in the last frame: Frame clears GUI.Labels just before
                // OnGUI, so it holds that frame's labels in drawing order.
                _out.WriteLine($"  at {_player.position}, looking {_camera.forward}");
                // Labels in one row are joined; a text drawn again just off its shadow's row is left out.
                string row = null, last = null;
                float y = float.NaN;
                foreach (var (rect, text) in GUI.Labels)
                {
                    // Ui.Text with a shadow draws the dark copy at y+2 first and the real label at
                    // y second; the real one is skipped here, so the row is the shadow's y. The
                    // same text repeated at the same y is still joined.
                    if (text == last && rect.y != y) continue;
                    last = text;
                    if (rect.y == y) { row += "  " + text; continue; }
                    if (row != null) _out.WriteLine("  | " + row);
                    row = text;
                    y = rect.y;
                }
                if (row != null) _out.WriteLine("  | " + row);
                // Notifications are printed once and then cleared, so each appears in only one
                // screen output.
                var shown = NotificationsManager.Instance.Shown;
                foreach (var t in shown) _out.WriteLine("  ! " + t);
                shown.Clear();
                break;
            default:
                _out.WriteLine("Unknown command: " + cmd);
                break;
        }
    }

    private static float Cash => NetworkSingleton<MoneyManager>.Instance.cashBalance;

    /// <summary>
    /// Uses the invariant culture, so a decimal point is always a dot whatever the machine's
    /// locale; a bad number throws FormatException, which Run reports.
    /// </summary>
    private static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// Key names parse ignoring case, so space and Space are the same key; an unknown name throws
    /// ArgumentException.
    /// </summary>
    private static void Key(string name, bool down) => Input.SetKey(Enum.Parse<KeyCode>(name, true), down);

    /// <summary>Enters the save kept in dir: the world is made and the game marked loaded.</summary>
    private void Load(string dir)
    {
        // Loading over a loaded save quits it first; the null argument list is never read by quit.
        if (LoadManager.Instance.IsGameLoaded) InSave("quit", null);
        // The folder is made if it is missing, so a new path starts a fresh save.
        Directory.CreateDirectory(dir);
        _world = new GameObject("World");
        var ground = GameObject.CreatePrimitive(PrimitiveType.Cube);
        ground.name = "Ground";
        ground.transform.SetParent(_world.transform, false);
        // A 400 by 1 by 400 cube centred half a unit down has its top face at y = 0 and spans
        // -200..200 on x and z.
        ground.transform.localPosition = new Vector3(0f, -0.5f, 0f);
        ground.transform.localScale = new Vector3(400f, 1f, 400f);

        var player = new GameObject("Player");
        player.transform.SetParent(_world.transform, false);
        var body = player.AddComponent<CapsuleCollider>();
        // Centre 0.9 with height 1.8 puts the capsule's bottom at the player's feet (y = 0) and
        // its top at 1.8.
        body.center = new Vector3(0f, 0.9f, 0f);
        body.height = 1.8f;
        body.radius = 0.35f;
        player.AddComponent<Player>().PlayerName = _name;
        player.AddComponent<PlayerMovement>();
        player.AddComponent<PlayerInventory>();
        // Tagged MainCamera, so Unity's main-camera lookup finds it; at 1.6 up it sits at eye
        // height within the 1.8 capsule.
        var cam = new GameObject("Camera") { tag = "MainCamera" };
        cam.transform.SetParent(player.transform, false);
        cam.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        cam.AddComponent<PlayerCamera>().Camera = cam.AddComponent<Camera>();
        _player = player.transform;
        _camera = cam.transform;

        var game = new GameObject("Game");
        game.transform.SetParent(_world.transform, false);
        game.AddComponent<MoneyManager>().cashBalance = 10000f;
        game.AddComponent<BuildManager>();
        foreach (var name in ShopNames)
        {
            var shop = new GameObject(name);
            shop.transform.SetParent(_world.transform, false);
            shop.AddComponent<ShopInterface>().ShopName = name;
        }

        // The path is stored as absolute; IsGameLoaded is set only after the whole world exists,
        // so the next frame is the first in which the mod sees a loaded game.
        LoadManager.Instance.LoadedGameFolderPath = Path.GetFullPath(dir);
        LoadManager.Instance.IsGameLoaded = true;
        Frame();
        _out.WriteLine($"Loaded {dir}: you stand at {_player.position} with ${Cash:0} cash.");
    }

    private void Frames(float seconds)
    {
        // Seconds become whole frames, rounded to the nearest with halves going to even: wait 1
        // runs 60 frames, wait 0.01 runs 1 (0.6 rounds up), wait 0.005 runs none (0.3 rounds
        // down), and a negative wait runs none.
        for (int i = Mathf.RoundToInt(seconds / Step); i > 0; i--) Frame();
    }

    /// <summary>One frame: time and input set, physics, then the mod's update and GUI. In a lobby, at real-time pace.</summary>
    private void Frame()
    {
        // For example, 120 frames after host, game time is 2 s past _pacedFrom, so this frame
        // sleeps until the stopwatch reaches 2 s; without a lobby, frames run as fast as they can.
        if (_paced)
            while (_pacedFrom + _clock.Elapsed.TotalSeconds < Time.unscaledTime) Thread.Sleep(1);
        // Time moves before physics and the mod, so both see this frame's values.
        Time.frameCount++;
        Time.deltaTime = Step;
        Time.time += Step;
        Time.unscaledTime += Step;
        // Physics steps by the same fixed Step, so physics time and game time never drift apart.
        Physics.Simulate(Step);
        _mod.OnUpdate();
        // Cleared just before OnGUI, so after the frame the labels are exactly this frame's
        // drawing.
        GUI.Clear();
        _mod.OnGUI();
        // Comes after both mod callbacks, so a key set before Frame is seen by both OnUpdate and
        // OnGUI.
        Input.EndFrame();
    }

    /// <summary>As the loader does when the game closes.</summary>
    public void Exit() => MelonPreferences.Save();
}
