/// <summary>One short test a feature, typed into the shell as a player would.</summary>
public class FeatureTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so Game.Folder() runs once per test and every
    /// Game made in that test shares the folder it returns.
    /// </summary>
    private readonly string _dir = Game.Folder();

    [Fact]
    public void Start_LoadsWithSettingsAndSevenItems()
    {
        var game = new Game(_dir);
        Assert.Contains("Backyard Mini Golf loaded. The course and the custom pieces are at Dan's Hardware and Handy Hank's Hardware.", game.Log);
        var cfg = File.ReadAllText(Path.Combine(_dir, "UserData", "MelonPreferences.cfg"));
        // Just constructing a Game writes the preferences file with these four settings, before
        // any command runs; the settings test below edits this file and then starts a second Game.
        foreach (var entry in new[] { "WalkToBall", "PriceMultiplier", "BestRound", "HolesInOne" }) Assert.Contains(entry, cfg);
        var shops = game.Do("load s", "shops");
        // Seven items are each listed under both stores, so 7 × 2 = 14 lines begin with "  mg_".
        Assert.Equal(14, shops.Split('\n').Count(l => l.StartsWith("  mg_")));
    }

    [Fact]
    public void Shop_SellsAtBothStoresAndTakesTheCash()
    {
        var game = new Game(_dir);
        var shops = game.Do("load s", "shops");
        Assert.Contains("Dan's Hardware:\n  mg_course  Mini Golf Course (9 Holes)  $6500  (stacks of 1)  A full 9-hole", shops);
        Assert.Contains("Handy Hank's Hardware:\n  mg_course", shops);
        Assert.Contains("mg_windmill  Golf Windmill  $650  (stacks of 3)  The classic", shops);
        // Two tees at $120 each come to $240, and $10000 − $240 leaves the $9760 shown, so the "s"
        // save starts with $10000.
        Assert.Contains("Bought 2 x Golf Tee (Custom Hole) for $240. Cash: $9760", game.Do("buy mg_tee 2"));
        Assert.Contains("1: mg_tee x2", game.Do("inv"));
    }

    [Fact]
    public void Place_ShowsThePreviewSnapsAndTakesOneFromTheHand()
    {
        var game = new Game(_dir);
        // The aim point (1.1, 0, 0.1) is recorded below as (1.00, 0.00, 0.00), which is the snap
        // the test name refers to.
        game.Do("load s", "buy mg_tee 2", "equip mg_tee", "goto 1 -3", "look 1.1 0 0.1");
        Assert.Contains("| [Click] Place Golf Tee (Custom Hole)    [R] Rotate", game.Screen());
        game.Do("press Mouse0");
        // A freshly placed tee is stored with hole 0.
        Assert.Contains("mg_tee at (1.00, 0.00, 0.00) turned 0 hole 0", game.Do("placed"));
        // One of the two bought tees is used up, and the other stays in hand.
        Assert.Contains("1: mg_tee x1  (in hand)", game.Do("inv"));
    }

    [Fact]
    public void PickUp_HoldingRightClickPutsThePieceBack()
    {
        var game = new Game(_dir);
        game.Do("load s");
        game.Do(Game.Place("mg_fairway", 0, 0));
        game.Do("goto 0 -2", "look 0 0.1 0");
        Assert.Contains("| [Hold Right Click] Pick up Fairway Strip", game.Screen());
        // The right mouse button is held for 0.7 seconds of game time so the pickup completes.
        game.Do("hold Mouse1 0.7");
        Assert.DoesNotContain("mg_fairway", game.Do("placed"));
        Assert.Contains("mg_fairway x1", game.Do("inv"));
    }

    [Fact]
    public void SaveAndLoad_PutThePiecesBackWithTheirHoleNumbers()
    {
        var game = new Game(_dir);
        game.Do(Game.WithCourse);
        game.Do(Game.Place("mg_tee", 8, 4));
        // A fresh tee is stored as hole 0 but reads as hole 1, so one press of F stores hole 2;
        // the piece is then saved, and quitting empties the world before the reload.
        game.Do("goto 8 2", "look 8 0.1 4", "press F", "save", "quit");
        // The two records are the course from WithCourse and the tee.
        Assert.Contains("Put back 2 placed item(s).", game.Do("load s"));
        var placed = game.Do("placed");
        Assert.Contains("mg_course at (0.00, 0.00, -8.00) turned 0 hole 0", placed);
        Assert.Contains("mg_tee at (8.00, 0.00, 4.00) turned 0 hole 2", placed);
    }

    [Fact]
    public void PlayTheCourse_PuttSinksTheBallAndGoesOnToHoleTwo()
    {
        var game = new Game(_dir);
        game.Do(Game.WithCourse);
        game.Do(Game.AtTee1);
        Assert.Contains("| Hole 1 (par 3)    [E] Play from here", game.Screen());
        // E starts play at the tee, the 0.7 s hold sets the shot, and the 4 s wait lets the ball
        // roll into the cup.
        game.Do("press E", "hold Mouse0 0.7", "wait 4");
        var screen = game.Screen();
        Assert.Contains("| Hole 1: 1 stroke  HOLE IN ONE!", screen);
        Assert.Contains("| HOLE 2   PAR 3   STROKES 0", screen);
        Assert.Contains("! Mini Golf: Hole in one! +$100 (that's 1).", screen);
        // The $100 hole-in-one bonus shows up in the cash.
        Assert.Contains("cash: $3600", game.Do("inv"));
    }

    [Fact]
    public void CustomHoles_ATeeAndACupOfOneNumberPlayAsAHole()
    {
        var game = new Game(_dir);
        game.Do("load s");
        game.Do(Game.Place("mg_tee", 8, 4));
        game.Do(Game.Place("mg_cup", 8, 8));
        game.Do("goto 8 2", "look 8 0.1 4");
        Assert.Contains("| Tee for hole 1    [F] Change hole number    [E] Play", game.Screen());
        game.Do("press E", "hold Mouse0 0.7", "wait 4");
        var screen = game.Screen();
        // A lone custom hole plays as par 3, so one stroke ends the round at 1 − 3 = −2.
        Assert.Contains("| Round over: 1 strokes (-2)", screen);
        Assert.Contains("! Mini Golf: Hole in one! +$100 (that's 1).", screen);
    }

    [Fact]
    public void CoOp_TheFriendsGameMirrorsAndAsksTheHost()
    {
        var lobby = Path.Combine(_dir, "lobby");
        var host = new Game(_dir);
        var friend = new Game(_dir);
        // Both games use the same lobby folder, and each one loads its own save.
        host.Do("host " + lobby, "load h");
        friend.Do("join " + lobby, "load f");
        // Skip(1) leaves out WithCourse's first step, here and in later tests that have already
        // loaded a save.
        host.Do(Game.WithCourse.Skip(1).ToArray());
        // The games wait in turn so that each one picks up the other's shared state before the
        // next assertion.
        host.Do("wait 1");
        friend.Do("wait 1");
        Assert.Contains("mg_course at (0.00, 0.00, -8.00)", friend.Do("placed"));

        friend.Do(Game.Place("mg_tee", 8, 4));
        host.Do("wait 1");
        // The friend renumbers the tee, but the host's list is checked, because the change has to
        // go through the host.
        friend.Do("wait 1", "goto 8 2", "look 8 0.1 4", "press F");
        host.Do("wait 1");
        Assert.Contains("mg_tee at (8.00, 0.00, 4.00) turned 0 hole 2", host.Do("placed"));

        friend.Do("hold Mouse1 0.7");
        host.Do("wait 1");
        friend.Do("wait 1");
        Assert.DoesNotContain("mg_tee", host.Do("placed"));
        Assert.Contains("mg_tee x1", friend.Do("inv"));

        friend.Do(Game.AtTee1);
        friend.Do("press E", "hold Mouse0 0.7", "wait 4");
        host.Do(Game.AtTee1);
        // The friend's one-stroke hole 1 appears on the host's scorecard while C is held; "-"
        // marks a hole the friend has not played.
        Assert.Contains("| Friend  1  -", host.Do("wait 1", "press E", "down C", "screen", "up C"));
    }

    [Fact]
    public void Settings_WalkToBallOffAndPriceMultiplierAtTheNextStart()
    {
        new Game(_dir);
        var cfg = Path.Combine(_dir, "UserData", "MelonPreferences.cfg");
        // These edits only take effect at the next start, which is why a second Game is built.
        File.WriteAllText(cfg, File.ReadAllText(cfg).Replace("WalkToBall = true", "WalkToBall = false").Replace("PriceMultiplier = 1.0", "PriceMultiplier = 0.5"));
        var game = new Game(_dir);
        // $6500 × 0.5 = $3250.
        Assert.Contains("mg_course  Mini Golf Course (9 Holes)  $3250", game.Do("load s", "shops"));
        game.Do(Game.WithCourse.Skip(1).ToArray());
        game.Do(Game.AtTee1);
        Assert.Contains("HOLE 1", game.Do("press E", "screen"));
        var before = game.Screen().Split('\n')[1];
        game.Do("press Mouse0", "wait 6");
        // With WalkToBall off, the second screen line must read the same before the shot and six
        // seconds after it.
        Assert.Equal(before, game.Screen().Split('\n')[1]);
    }

    [Fact]
    public void LeavingASave_ClearsThePiecesTheBallAndTheRound()
    {
        var game = new Game(_dir);
        game.Do(Game.WithCourse);
        game.Do(Game.AtTee1);
        game.Do("press E", "quit");
        // Only the echoed command comes back, so no placed pieces are left after quitting.
        Assert.Equal("> placed\n", game.Do("placed"));
        // The private static Playing on MiniGolf.Golf is read by reflection to show the round was
        // ended.
        Assert.False((bool)game.Mod("MiniGolf.Golf").GetField("Playing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.GetValue(null)!);
        game.Do("load other");
        // No HUD is carried over into the other save.
        Assert.DoesNotContain("HOLE", game.Screen());
    }
}
