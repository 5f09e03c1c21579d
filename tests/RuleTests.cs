/*
 * These tests drive the mod through the same Game shell as the feature tests, but they also reach
 * its private statics and methods by reflection to check edge rules. The rules covered are
 * placement fit and turning, a full inventory, price clamping, the text record format, host and
 * guest syncing of sequences, snapshots and grants, scoreboard parsing, hole numbering and
 * scoring. Co-op tests run two Games on one lobby folder and alternate their waits so that each
 * sees what the other shared.
 */
using System.Collections;
using System.Reflection;
using System.Text;

/// <summary>The rules the features rest on, related cases grouped.</summary>
public class RuleTests
{
    /// <summary>
    /// F and R separate fields and records in Placement's text format; a test below shows that both
    /// come back as spaces when they appear inside Text.
    /// </summary>
    private const char F = '\x1F', R = '\x1E';
    /// <summary>
    /// This is the prefix for shared-state keys; the tests append _s, _s0, _s1 and _gr_ plus a
    /// session to it.
    /// </summary>
    private const string NetKey = "wkmg_MiniGolf";
    private readonly string _dir = Game.Folder();

    /// <summary>
    /// Items is Placement's private static list, and index 0 is the first piece placed, which after
    /// WithCourse is the course.
    /// </summary>
    private static object FirstPiece(Game game) =>
        ((IList)game.Mod("VELVIZO.ZenroLix.Placement").GetField("Items", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!)[0]!;

    /// <summary>
    /// The public field is returned as dynamic so that the chained member access in the tests
    /// compiles.
    /// </summary>
    private static dynamic Field(object o, string name) => o.GetType().GetField(name)!.GetValue(o)!;

    [Fact]
    public void Placing_TurnsBlocksAndNeedsSomethingToStandOn()
    {
        var game = new Game(_dir);
        game.Do("load s");
        game.Do(Game.Place("mg_windmill", 0, 0));
        game.Do("buy mg_tee 2", "equip mg_tee", "goto 0 -3", "look 0 0 0");
        // A tee aimed at the windmill's spot at the origin is refused.
        Assert.Contains("| Doesn't fit here (hold Left Alt to fit it in closer)", game.Screen());
        game.Do("goto 8 1", "look 8 0 4", "press R", "down LeftAlt");
        // R is pressed once here and once more below, and the recorded turn is 30, so each press
        // counts as 15°.
        Assert.Contains("| [Click] Place Golf Tee (Custom Hole)    [R] Turn 15°    Free placement", game.Screen());
        game.Do("press R", "press Mouse0", "up LeftAlt", "look 8 5 4");
        // The aim point 5 units up hits no surface.
        Assert.Contains("| Aim at the ground or a floor", game.Screen());
        Assert.Contains("mg_tee at (8.00, 0.00, 4.00) turned 30 hole 0", game.Do("placed"));
    }

    [Fact]
    public void PickUp_IntoAFullInventoryIsRefused()
    {
        var game = new Game(_dir);
        game.Do("load s");
        game.Do(Game.Place("mg_fairway", 0, 0));
        // Buying 160 bumpers fills the inventory, so holding right click for 0.8 s is refused and
        // the fairway stays placed.
        game.Do("buy mg_bumper 160", "goto 0 -2", "look 0 0.1 0", "down Mouse1", "wait 0.8");
        Assert.Contains("| Your inventory is full", game.Screen());
        game.Do("up Mouse1");
        Assert.Contains("mg_fairway at (0.00, 0.00, 0.00)", game.Do("placed"));
    }

    [Fact]
    public void PriceMultiplier_BelowZeroCountsAsZero()
    {
        Directory.CreateDirectory(Path.Combine(_dir, "UserData"));
        File.WriteAllText(Path.Combine(_dir, "UserData", "MelonPreferences.cfg"), "[MiniGolf]\nPriceMultiplier = -2.0\n");
        var game = new Game(_dir);
        // −2.0 is counted as 0, so the $6500 course shows as $0.
        Assert.Contains("mg_course  Mini Golf Course (9 Holes)  $0  (stacks of 1)", game.Do("load s", "shops"));
    }

    [Fact]
    public void Encode_DecodeRoundTripsAndDropsBrokenRuns()
    {
        var game = new Game(_dir);
        dynamic rec = Activator.CreateInstance(game.Mod("VELVIZO.ZenroLix.PlacedRecord"))!;
        rec.Uid = "u1"; rec.Id = "mg_tee"; rec.Pos = new[] { 1.234567f, 0f, -2f }; rec.Rot = new[] { 0f, 0f, 0f, 1f };
        rec.Active = true; rec.Channel = 4; rec.Text = "a" + F + "b" + R + "c"; rec.Extra = new[] { 1f, 2f, 3f };
        var sb = new StringBuilder();
        game.Call("VELVIZO.ZenroLix.Placement", "Encode", sb, rec);
        // After the encoded record come three more: one with only two fields, one with a blank uid
        // and position, and a full u2 record with Active "0", Channel "x" and empty Text and
        // Extra.
        var text = sb.ToString() + R + "short" + F + "run" + R + F + "mg_cup" + F + F + F + F + F + F + R + "u2" + F + "mg_cup" + F + "0,0,0" + F + "0,0,0,1" + F + "0" + F + "x" + F + F;
        var recs = (IList)game.Call("VELVIZO.ZenroLix.Placement", "Decode", text);
        // The two short or blank records are dropped, leaving u1 and u2.
        Assert.Equal(2, recs.Count);
        dynamic a = recs[0]!, b = recs[1]!;
        // 1.234567 comes back as 1.2346, which shows that positions are written to four decimals.
        Assert.Equal(("u1", "mg_tee", 1.2346f, 4, "a b c", true), ((string)a.Uid, (string)a.Id, (float)a.Pos[0], (int)a.Channel, (string)a.Text, (bool)a.Active));
        Assert.Equal(new[] { 1f, 2f, 3f }, (float[])a.Extra);
        // Channel "x" reads as 0, and empty Text and Extra read as null.
        Assert.Equal((0, null, null, false), ((int)b.Channel, (string)b.Text, (float[])b.Extra, (bool)b.Active));
    }

    [Fact]
    public void HostHandle_TakesEachSequenceOnce()
    {
        var game = new Game(_dir);
        game.Do("host " + Path.Combine(_dir, "lobby"), "load s");
        const string add = "\tadd\tmg_tee\t8,0,4\t0,0,0,1";
        // The first line names the sender and each following line is sequence, action, id,
        // position and rotation. Only the first sequence 1 is applied, and both the repeat and the
        // lower sequence 0 are ignored.
        game.Call("VELVIZO.ZenroLix.Placement", "HostHandle", "friend\n1" + add + "\n1" + add + "\n0" + add);
        game.Call("VELVIZO.ZenroLix.Placement", "HostHandle", "friend\n1" + add);
        Assert.Single(game.Do("placed").Split('\n'), l => l.Contains("mg_tee"));
        // The repeated 1 is skipped again, while the new sequence 2 adds a second tee.
        game.Call("VELVIZO.ZenroLix.Placement", "HostHandle", "friend\n1" + add + "\n2" + add);
        Assert.Equal(2, game.Do("placed").Split('\n').Count(l => l.Contains("mg_tee")));
        game.Call("VELVIZO.ZenroLix.Placement", "HostHandle", "friend\n3\tadd\tmg_nope\t0,0,0\t0,0,0,1");
        // The unknown id is not placed; instead a grant entry for it is written under the sender's
        // grant key.
        Assert.Equal("1:mg_nope,-1,1", game.Call("VELVIZO.FybCommon.FortifyApi", "SharedState", NetKey + "_gr_friend"));
    }

    [Fact]
    public void GuestTick_WaitsOnAMixedSnapshotAndTakesEachGrantOnce()
    {
        var lobby = Path.Combine(_dir, "lobby");
        var host = new Game(_dir);
        var friend = new Game(_dir);
        host.Do("host " + lobby, "load h", "wait 1");
        friend.Do("join " + lobby, "load f", "wait 1");
        void Share(string key, string value) => host.Call("VELVIZO.FybCommon.FortifyApi", "ShareState", NetKey + key, value);
        var rec = "u1" + F + "mg_tee" + F + "8,0,4" + F + "0,0,0,1" + F + "1" + F + "3" + F + F;
        Share("_s0", "9|" + rec[..10]);
        Share("_s1", "8|" + rec[10..]);
        // The index says version 9 in 2 chunks, but chunk 1 still carries version 8, so the guest
        // keeps its old state until the versions match.
        Share("_s", "9|2");
        Assert.DoesNotContain("mg_tee", friend.Do("wait 1", "placed"));
        Share("_s1", "9|" + rec[10..]);
        Assert.Contains("mg_tee at (8.00, 0.00, 4.00) turned 0 hole 3", friend.Do("wait 1", "placed"));

        var session = (string)friend.Mod("VELVIZO.ZenroLix.Placement").GetProperty("Session", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        // The grant list repeats number 1, so the tee is given once.
        Share("_gr_" + session, "1:mg_tee,-1,1;1:mg_tee,-1,1;2:mg_cup,-1,2");
        friend.Do("wait 1");
        // The same numbers arrive again and are not given twice, and the entry numbered "x" is
        // skipped, leaving one tee and two cups.
        Share("_gr_" + session, "1:mg_tee,-1,1;2:mg_cup,-1,2;x:mg_cup,-1,1");
        var inv = friend.Do("wait 1", "inv");
        Assert.Contains("mg_tee x1", inv);
        Assert.Contains("mg_cup x2", inv);
    }

    [Fact]
    public void BoardRead_TakesGoodRowsAndSkipsBrokenOnes()
    {
        var game = new Game(_dir);
        game.Do(Game.WithCourse);
        game.Do(Game.AtTee1);
        game.Do("press E");
        // Rows are split on ";" and fields on "|". Ann's 3 and 4 total 7. "broken" has no "=", the
        // next row has no name, and Cy has only two fields, so these are skipped. Bob's unreadable
        // first and last fields still leave his row.
        game.Call("MiniGolf.Board", "Read", "Ann=2|3,4|1.00,0.00,2.00;broken;=1|2|3;Bob=x|1,y,5,6,7,8,9,1,2,3|q;Cy=1|2");
        var card = game.Do("down C", "screen");
        Assert.Contains("| Ann  3  4  -  -  -  -  -  -  -  7", card);
        // Bob's "y" becomes "-", and only nine of his ten scores are kept: 1 + 5 + 6 + 7 + 8 + 9 +
        // 1 + 2 = 39.
        Assert.Contains("| Bob  1  -  5  6  7  8  9  1  2  39", card);
        Assert.DoesNotContain("broken", card);
        Assert.DoesNotContain("Cy", card);
    }

    [Fact]
    public void Scan_NumberedMarkersWinAndHalfHolesDrop()
    {
        var game = new Game(_dir);
        game.Do("load s");
        game.Do(Game.Place("mg_tee", 8, 4));
        game.Do("goto 8 2", "look 8 0.1 4", "press F");
        Assert.Contains("| Tee for hole 2    [F] Change hole number    (place a cup with the same number)", game.Screen());
        // Seven more presses go from 2 to 9, and the next press wraps back to 1.
        game.Do("press F", "press F", "press F", "press F", "press F", "press F", "press F");
        Assert.Contains("| Tee for hole 9", game.Screen());
        game.Do("press F");
        Assert.Contains("| Tee for hole 1    [F] Change hole number    (place", game.Screen());

        game.Do(Game.WithCourse.Skip(1).ToArray());
        game.Do("goto 8 2", "look 8 0.1 4", "wait 2.5");
        Assert.Contains("| Tee for hole 1    [F] Change hole number    [E] Play", game.Screen());
        game.Do("press E");
        // After the rescan, E starts the ball far from this cupless tee at (8, 0, 4).
        Assert.Contains("at (-2.54, 0.19, -16.25)", game.Screen());
    }

    [Fact]
    public void Round_SkipsGapsNamesTheScoreAndCountsParOverPlayedHoles()
    {
        var game = new Game(_dir);
        game.Do("load s");
        game.Do(Game.Place("mg_tee", 8, 4));
        game.Do(Game.Place("mg_cup", 8, 8));
        game.Do(Game.Place("mg_tee", 12, 4));
        game.Do(Game.Place("mg_cup", 12, 8));
        // Two presses each take the second tee and cup from 1 to 3, so hole 2 is a gap.
        game.Do("goto 12 2", "look 12 0.1 4", "press F", "press F", "goto 12 6", "look 12 0.1 8", "press F", "press F");
        // A short tap and then a longer putt sink hole 1 in two strokes, which is −1 against par
        // 3, and play skips ahead to hole 3.
        game.Do("goto 8 2", "look 8 0.1 4", "wait 0.5", "press E", "hold Mouse0 0.1", "wait 6", "hold Mouse0 0.6", "wait 2.5");
        var screen = game.Screen();
        Assert.Contains("| Hole 1: 2 strokes  Birdie!", screen);
        Assert.Contains("| HOLE 3   PAR 4   STROKES 0", screen);
        // Ending with X counts only the played hole: 2 − 3 = −1.
        Assert.Contains("| Round over: 2 strokes (-1)", game.Do("press X", "screen"));
    }

    [Fact]
    public void HostNum_ClampsToOneToNine()
    {
        var game = new Game(_dir);
        game.Do("load s");
        game.Do(Game.Place("mg_tee", 8, 4));
        string uid = Field(FirstPiece(game), "Rec").Uid;
        // 12 is clamped to 9 and −3 to 1, while a non-number or an unknown uid leaves the hole
        // unchanged.
        game.Call("MiniGolf.Golf", "HostNum", "friend", uid, new[] { "12" });
        Assert.Contains("hole 9", game.Do("placed"));
        game.Call("MiniGolf.Golf", "HostNum", "friend", uid, new[] { "-3" });
        Assert.Contains("hole 1", game.Do("placed"));
        game.Call("MiniGolf.Golf", "HostNum", "friend", uid, new[] { "x" });
        game.Call("MiniGolf.Golf", "HostNum", "friend", "nobody", new[] { "5" });
        Assert.Contains("hole 1", game.Do("placed"));
    }

    [Fact]
    public void Penalties_WaterAndOutOfBoundsAddAStrokeUpToEight()
    {
        var game = new Game(_dir);
        game.Do(Game.WithCourse);
        game.Do(Game.AtTee1);
        string[] outOfBounds = { "look -2.6 0.19 -30", "hold Mouse0 1.1", "wait 1.5" };
        game.Do("press E");
        game.Do(outOfBounds);
        var screen = game.Screen();
        Assert.Contains("| Out of bounds! +1 stroke", screen);
        // One stroke plus the one-stroke penalty gives 2.
        Assert.Contains("STROKES 2", screen);
        // Three more out-of-bounds shots at 2 strokes each bring the total to 8, so the next click
        // hits the limit.
        game.Do(outOfBounds.Concat(outOfBounds).Concat(outOfBounds).ToArray());
        game.Do("press Mouse0", "wait 6");
        screen = game.Do("down C", "screen", "up C");
        Assert.Contains("| That's the limit for this hole (8).", screen);
        Assert.Contains("| Player  8  -", screen);
        game.Do("press X", "goto 2.6 -1.1", "look 2.6 0.1 0.05", "wait 0.5", "press E", "hold Mouse0 0.7", "wait 1");
        screen = game.Screen();
        Assert.Contains("| Splash! +1 stroke", screen);
        // At hole 9, one stroke plus the splash penalty gives 2.
        Assert.Contains("| HOLE 9   PAR 5   STROKES 2", screen);
    }

    [Fact]
    public void Obstacles_TheWindmillTurnsAndTheGateSlides()
    {
        var game = new Game(_dir);
        game.Do(Game.WithCourse);
        dynamic course = Field(FirstPiece(game), "Go").transform;
        dynamic spin = course.Find("mg_hole3").Find("mg_spin"), slide = course.Find("mg_hole7").Find("mg_slide"), hole6 = course.Find("mg_hole6");
        // Hole 6's cup disc rides up onto the raised slab with its marker.
        Assert.True((float)hole6.Find("Cylinder").localPosition.y > (float)hole6.Find("mg_cup_6").localPosition.y);
        // The rotation and position are read before the 0.5 s wait so that movement shows as a
        // change.
        float turn = spin.localRotation.z, at = slide.localPosition.x;
        game.Do("wait 0.5");
        Assert.NotEqual(turn, (float)spin.localRotation.z);
        Assert.NotEqual(at, (float)slide.localPosition.x);
    }
}
