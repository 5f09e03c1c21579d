/*
 * Keeps a mini-golf scorecard in step between players by packing each player's hole, nine stroke
 * counts and ball position into a text row of the form name=hole|strokes|x,y,z. Publish builds the
 * local row, and Update runs on a throttle: it forwards that row or merges incoming rows, then
 * places other players' ball markers. Read is the only parser and fills a name-keyed Row table,
 * which DrawBalls and DrawCard both read. Reset tears down the table, the spawned spheres and the
 * cached strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using VELVIZO.FybCommon;
using VELVIZO.ZenroLix;

namespace MiniGolf
{
    // Only carried state is shared. Each player's scorecard row
    // ("Name=hole|s1,..,s9|x,y,z") goes from guest to host as a request;
    // the host merges the rows into one shared board (rows joined by ';'),
    // and every reader draws the other players' golf balls from it.
    internal static class Board
    {
        /// <summary>
        /// Seen holds the unscaled time of the last parse, and Go is the ball sphere, created
        /// lazily by DrawBalls.
        /// </summary>
        private sealed class Row { public string Name; public int Hole; public int[] Strokes = new int[9]; public Vector3 Ball; public GameObject Go; public float Seen; }
        /// <summary>
        /// Rows are keyed by the sanitised name, so a repeat name overwrites the same Row.
        /// </summary>
        private static readonly Dictionary<string, Row> Rows = new Dictionary<string, Row>();
        const string PlayKey = "mg_play";
        const string BoardKey = "mg_board";
        static float _next;
        static string _myLine = "";
        /// <summary>
        /// _sent is the last row a guest sent and _pub the last board the host shared, so nothing
        /// is sent unless the text changes.
        /// </summary>
        static string _sent = "", _pub = "";
        /// <summary>
        /// There are four marker colours, picked by row position modulo 4.
        /// </summary>
        static readonly Color[] Colors = { new Color(1, 0.3f, 0.3f), new Color(0.3f, 0.6f, 1), new Color(1, 0.85f, 0.2f), new Color(0.8f, 0.4f, 1) };

        static string MyName
        {
            // The separators '|', ';' and '=' are stripped so a name cannot break the row format,
            // and any failure falls back to "You".
            get { try { return (Player.Local?.PlayerName ?? "You").Replace("|", "").Replace(";", "").Replace("=", ""); } catch { return "You"; } }
        }

        /// <summary>
        /// On a guest, an empty line differs from the last sent row, so the next Update sends one
        /// empty request, which the host's Read ignores.
        /// </summary>
        public static void ResetMine() { _myLine = ""; }

        public static void Publish(int hole, int[] strokes, Vector3 ball)
        {
            // Coordinates use two decimals in invariant culture so the decimal mark is always '.',
            // never the ',' separator; hole 3, strokes 2,4 then zeros and ball (1.234,0.5,-2) give
            // "P1=3|2,4,0,0,0,0,0,0,0|1.23,0.50,-2.00".
            _myLine = MyName + "=" + hole + "|" + string.Join(",", strokes) + "|"
                + ball.x.ToString("0.00", CultureInfo.InvariantCulture) + "," + ball.y.ToString("0.00", CultureInfo.InvariantCulture) + "," + ball.z.ToString("0.00", CultureInfo.InvariantCulture);
        }

        // Guest->host as a request; the host publishes the merged board.
        public static void Update()
        {
            // Everything below, including DrawBalls, runs at most once per 0.15 s of unscaled
            // time, about six to seven times a second.
            if (Time.unscaledTime < _next) return;
            _next = Time.unscaledTime + 0.15f;
            try
            {
                if (FortifyApi.IsGuest)
                {
                    if (_myLine != _sent) { FortifyApi.SendRequest(PlayKey, _myLine); _sent = _myLine; }
                    // The merged board also holds the guest's own row, which DrawBalls and
                    // DrawCard skip by name.
                    Read(FortifyApi.SharedState(BoardKey));
                }
                else
                {
                    foreach (string req in FortifyApi.TakeRequests(PlayKey)) Read(req);
                    // The host parses its own row like any request, so it appears in Rows and in
                    // the shared board.
                    if (_myLine.Length > 0) Read(_myLine);        // host's own row
                    List<string> lines = new List<string>();
                    // Rows unseen for 600 s (ten minutes) are left out of the shared board but
                    // stay in Rows, so they still show locally.
                    foreach (KeyValuePair<string, Row> kv in Rows)
                        if (Time.unscaledTime - kv.Value.Seen < 600f)
                            lines.Add(kv.Key + "=" + kv.Value.Hole + "|" + string.Join(",", kv.Value.Strokes) + "|"
                                + kv.Value.Ball.x.ToString("0.00", CultureInfo.InvariantCulture) + "," + kv.Value.Ball.y.ToString("0.00", CultureInfo.InvariantCulture) + "," + kv.Value.Ball.z.ToString("0.00", CultureInfo.InvariantCulture));
                    string board = string.Join(";", lines);
                    if (board != _pub) { FortifyApi.ShareState(BoardKey, board); _pub = board; }
                }
            }
            catch { }
            // Any exception above is swallowed, so markers are still placed on every throttled
            // tick.
            DrawBalls();
        }

        static void Read(string s)
        {
            if (string.IsNullOrEmpty(s)) return;
            foreach (string line in s.Split(';'))
            {
                int eq = line.IndexOf('=');
                // This skips lines without '=' and lines with an empty name.
                if (eq <= 0) continue;
                string name = line.Substring(0, eq);
                string[] f = line.Substring(eq + 1).Split('|');
                // Lines missing the hole, strokes or position field are dropped before any Row is
                // created.
                if (f.Length < 3) continue;
                Row r;
                if (!Rows.TryGetValue(name, out r)) { r = new Row { Name = name }; Rows[name] = r; }
                // On a parse failure int.TryParse writes 0, so a bad hole becomes 0 and hides that
                // player's ball.
                int.TryParse(f[0], out r.Hole);
                string[] st = f[1].Split(',');
                // At most nine strokes are read, and entries past the supplied count keep their
                // earlier values.
                for (int i = 0; i < 9 && i < st.Length; i++) int.TryParse(st[i], out r.Strokes[i]);
                string[] xyz = f[2].Split(',');
                float bx, by, bz;
                // The position changes only when all three parts parse, and otherwise the previous
                // ball position is kept.
                if (xyz.Length == 3 && float.TryParse(xyz[0], NumberStyles.Float, CultureInfo.InvariantCulture, out bx) && float.TryParse(xyz[1], NumberStyles.Float, CultureInfo.InvariantCulture, out by) && float.TryParse(xyz[2], NumberStyles.Float, CultureInfo.InvariantCulture, out bz))
                    r.Ball = new Vector3(bx, by, bz);
                // Seen is refreshed even when some fields failed to parse.
                r.Seen = Time.unscaledTime;
            }
        }

        static void DrawBalls()
        {
            string me = MyName;
            int i = 0;
            foreach (KeyValuePair<string, Row> kv in Rows)
            {
                Row r = kv.Value;
                // A ball shows only for other players who have started a hole and have a non-zero
                // position.
                bool show = kv.Key != me && r.Hole > 0 && r.Ball != Vector3.zero;
                if (show && r.Go == null)
                {
                    r.Go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    // The collider is removed so the marker does not take part in physics.
                    UnityEngine.Object.Destroy(r.Go.GetComponent<Collider>());
                    r.Go.transform.localScale = Vector3.one * 0.09f;
                    // The material key and colour follow enumeration order, fixed when the sphere
                    // is made.
                    r.Go.GetComponent<MeshRenderer>().sharedMaterial = Models.Mat("mg_ball" + (i % 4), Colors[i % 4]);
                    // Spheres survive scene loads, and only Reset destroys them.
                    UnityEngine.Object.DontDestroyOnLoad(r.Go);
                }
                if (r.Go != null)
                {
                    r.Go.SetActive(show);
                    // Each tick moves the marker halfway to the target, so a 1.0 gap becomes 0.5
                    // and then 0.25 on the next ticks.
                    if (show) r.Go.transform.position = Vector3.Lerp(r.Go.transform.position, r.Ball, 0.5f);
                }
                i++;
            }
        }

        // The shared scorecard: own row plus every carried row. It is 10 fixed columns, centred.
        public static void DrawCard(int[] mine)
        {
            float sw = Screen.width, sh = Screen.height;
            // The local row always comes first and uses the caller's array, which needs at least
            // nine entries.
            List<(string, int[])> players = new List<(string, int[])> { (MyName, mine) };
            string me = MyName;
            foreach (KeyValuePair<string, Row> kv in Rows) if (kv.Key != me) players.Add((kv.Key, kv.Value.Strokes));
            const float colW = 46, lblW = 180, rowH = 30;
            // The label plus ten 46-px columns makes 640 px, centred horizontally and starting at
            // 20% of the screen height.
            float cardW = lblW + colW * 10, x0 = (sw - cardW) * 0.5f, y0 = sh * 0.2f;
            // The height covers the header row, the par row and one row per player, plus 10 px
            // padding at top and bottom.
            Rect bg = new Rect(x0 - 10, y0, cardW + 20, rowH * (players.Count + 2) + 20);
            Ui.Fill(bg, new Color(0.04f, 0.12f, 0.06f, 0.9f));
            float y = bg.y + 10;
            Ui.Text(new Rect(bg.x + 10, y, lblW, rowH), "HOLE", 16, new Color(1, 0.85f, 0.3f));
            for (int h = 0; h < 9; h++) Ui.Text(new Rect(bg.x + 10 + lblW + h * colW, y, colW, rowH), $"{h + 1}", 16, new Color(1, 0.85f, 0.3f), anchor: TextAnchor.MiddleCenter);
            Ui.Text(new Rect(bg.x + 10 + lblW + 9 * colW, y, colW, rowH), "TOT", 16, new Color(1, 0.85f, 0.3f), anchor: TextAnchor.MiddleCenter);
            y += rowH;
            Ui.Text(new Rect(bg.x + 10, y, lblW, rowH), "PAR", 15, Color.white);
            int tp = 0;
            // tp sums the nine pars for the par row's TOT column.
            for (int h = 0; h < 9; h++) { tp += Golf.ParOf(h + 1); Ui.Text(new Rect(bg.x + 10 + lblW + h * colW, y, colW, rowH), Golf.ParOf(h + 1).ToString(), 15, Color.white, anchor: TextAnchor.MiddleCenter); }
            Ui.Text(new Rect(bg.x + 10 + lblW + 9 * colW, y, colW, rowH), tp.ToString(), 15, Color.white, anchor: TextAnchor.MiddleCenter);
            foreach ((string nm, int[] s) in players)
            {
                y += rowH;
                Ui.Text(new Rect(bg.x + 10, y, lblW, rowH), nm, 15, Color.white);
                int tot = 0;
                for (int h = 0; h < 9; h++)
                {
                    int v = s[h]; tot += v;
                    // A zero means unplayed and is drawn as a dim "-", while with par 4 a 3 turns
                    // green, a 5 turns red-tinted and a 4 stays white.
                    Color c = v == 0 ? new Color(1, 1, 1, 0.35f) : v < Golf.ParOf(h + 1) ? new Color(0.4f, 1, 0.4f) : v > Golf.ParOf(h + 1) ? new Color(1, 0.5f, 0.45f) : Color.white;
                    Ui.Text(new Rect(bg.x + 10 + lblW + h * colW, y, colW, rowH), v == 0 ? "-" : v.ToString(), 15, c, anchor: TextAnchor.MiddleCenter);
                }
                // A total of zero prints "-".
                Ui.Text(new Rect(bg.x + 10 + lblW + 9 * colW, y, colW, rowH), tot == 0 ? "-" : tot.ToString(), 15, Color.white, anchor: TextAnchor.MiddleCenter);
            }
        }

        public static void Reset()
        {
            foreach (KeyValuePair<string, Row> kv in Rows)
                if (kv.Value.Go != null) UnityEngine.Object.Destroy(kv.Value.Go);
            Rows.Clear();
            // Clearing the cached strings forces the next Update to resend or republish even if
            // the text equals what was sent before.
            _pub = _sent = _myLine = "";
        }
    }
}
