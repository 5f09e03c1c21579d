using UnityEngine;

namespace MiniGolf
{
    // --- course definition ---

    static class Course
    {
        internal static Material Felt => VELVIZO.ZenroLix.Models.Mat("mg_felt", new Color(0.13f, 0.55f, 0.22f));
        internal static Material FeltBlue => VELVIZO.ZenroLix.Models.Mat("mg_feltblue", new Color(0.12f, 0.35f, 0.65f));
        internal static Material Rail => VELVIZO.ZenroLix.Models.Mat("mg_rail", new Color(0.55f, 0.36f, 0.2f), smooth: 0.35f);
        internal static Material White => VELVIZO.ZenroLix.Models.Mat("mg_white", new Color(0.95f, 0.95f, 0.93f), smooth: 0.4f);
        internal static Material Black => VELVIZO.ZenroLix.Models.Mat("mg_black", new Color(0.02f, 0.02f, 0.02f), smooth: 0.1f);
        internal static Material Red => VELVIZO.ZenroLix.Models.Mat("mg_red", new Color(0.9f, 0.12f, 0.1f), smooth: 0.4f);
        internal static Material Yellow => VELVIZO.ZenroLix.Models.Mat("mg_yellow", new Color(0.98f, 0.8f, 0.12f), smooth: 0.4f);
        internal static Material Stone => VELVIZO.ZenroLix.Models.Mat("mg_stone", new Color(0.62f, 0.6f, 0.57f), smooth: 0.15f);
        internal static Material TeeMat => VELVIZO.ZenroLix.Models.Mat("mg_mat", new Color(0.08f, 0.3f, 0.12f), smooth: 0.05f);
        internal const float Top = 0.08f;

        // A solid collidable box in lane/feature colour.
        static GameObject Solid(Transform p, Vector3 pos, Vector3 size, Material m, Vector3? euler = null)
            => VELVIZO.ZenroLix.Models.Prim(PrimitiveType.Cube, p, pos, size, m, euler, collide: true);
        // An empty named Transform used as a position marker.
        static void Marker(Transform p, string name, Vector3 pos)
        {
            var g = new GameObject(name);
            g.transform.SetParent(p, false);
            g.transform.localPosition = pos;
        }
        // Flag on a rod at a cup. n picks a yellow or red flag.
        internal static void Flag(Transform p, Vector3 at, int n)
        {
            VELVIZO.ZenroLix.Models.Prim(PrimitiveType.Cylinder, p, at + new Vector3(0,.004f,0), new Vector3(0.13f, .002f, 0.13f), Black, collide:false);
            VELVIZO.ZenroLix.Models.Rod(p, at + new Vector3(0, 0.55f, 0), 0.008f, 1.1f, White);
            // A 0.12 offset is half the board's width, so its edge meets the rod.
            VELVIZO.ZenroLix.Models.Box(p, at + new Vector3(0.12f, 1.0f, 0), new Vector3(0.24f, 0.15f, 0.005f), n % 2 == 0 ? Yellow : Red);
        }
        // A played lane: felt fairway with rails on both sides so the ball can never roll off once
        // put on it. Z runs from the tee along the direction of play.
        static void Lane(Transform p, float w, float L, Material felt)
        {
            // The felt is centred at 0.04 with height Top, so its surface is at Top. Everything
            // placed at y = Top sits on the felt.
            Solid(p, new Vector3(0, 0.04f, L * 0.5f), new Vector3(w, Top, L), felt);
            float rw = 0.1f, rh = 0.14f;
            // Side rails are L + 2·rw long so they close the corners outside the two end rails.
            // Their bottom is at 0.04 and their top at 0.18.
            Solid(p, new Vector3(-w * 0.5f - rw * 0.5f, rh * 0.5f + 0.04f, L * 0.5f), new Vector3(rw, rh, L + rw * 2), Rail);
            Solid(p, new Vector3( w * 0.5f + rw * 0.5f, rh * 0.5f + 0.04f, L * 0.5f), new Vector3(rw, rh, L + rw * 2), Rail);
            Solid(p, new Vector3(0, rh * 0.5f + 0.04f, -rw * 0.5f), new Vector3(w, rh, rw), Rail);
            Solid(p, new Vector3(0, rh * 0.5f + 0.04f, L + rw * 0.5f), new Vector3(w, rh, rw), Rail);
        }
        // Holes are laid out 3 across in the first row pointing +Z, then 3 across in the second
        // row pointing the other way (the track comes back down), then the last three pointing +Z.
        static void Hole(Transform root, int n, Vector3 at, float yaw)
        {
            var h = new GameObject("mg_hole" + n).transform;
            h.SetParent(root, false);
            h.localPosition = at;
            h.localRotation = Quaternion.Euler(0, yaw, 0);

            const float w = 1.5f;
            const float L = 6.5f;
            // Holes 3, 6 and 9 get blue felt.
            Lane(h, w, L, n % 3 == 0 ? FeltBlue : Felt);

            // Tee marker: a small square the player can see against the felt.
            float y = Top;
            VELVIZO.ZenroLix.Models.Box(h, new Vector3(0, y + 0.003f, 0.45f), new Vector3(0.4f, 0.006f, 0.4f),
                TeeMat);
            Marker(h, "mg_tee_" + n, new Vector3(0, y + 0.06f, 0.45f));

            // Cup sits at the end of the lane with the flag above it.
            Vector3 cup = new Vector3(n % 2 == 0 ? 0.35f : -0.3f, y, L - 0.7f);
            Flag(h, cup, n);
            Marker(h, "mg_cup_" + n, cup);

            // Hole sign beside the rail: a yellow or red board on a post.
            VELVIZO.ZenroLix.Models.Box(h, new Vector3(-w * 0.5f - 0.35f, 0.35f, 0.3f), new Vector3(0.05f, 0.7f, 0.05f), Rail);
            VELVIZO.ZenroLix.Models.Box(h, new Vector3(-w * 0.5f - 0.35f, 0.75f, 0.3f), new Vector3(0.36f, 0.26f, 0.04f),
                n % 2 == 0 ? Yellow : Red);

            // --- obstacle ---
            switch (n)
            {
                default: break;
                case 2: // hump: a low block with a slope on either side
                    Solid(h, new Vector3(0, y + 0.01f, 3.2f), new Vector3(w, 0.18f, 0.7f), Felt, new Vector3(0, 0, 0)).transform.localScale =
                        new Vector3(w, 0.06f, 0.7f);
                    // Negative X pitch raises the far (+Z) end, so this face climbs toward the
                    // hump and the +6° face after it descends.
                    Solid(h, new Vector3(0, y + 0.03f, 2.75f), new Vector3(w, 0.04f, 0.5f), Felt, new Vector3(-6, 0, 0));
                    Solid(h, new Vector3(0, y + 0.03f, 3.65f), new Vector3(w, 0.04f, 0.5f), Felt, new Vector3(6, 0, 0));
                    break;
                case 3: // windmill-style pillars
                    // The pillars span 0.25 to 0.75 on each side, which leaves a 0.5 gap in the
                    // centre and closes against the rails.
                    Solid(h, new Vector3(-0.5f, y + 0.15f, 3.4f), new Vector3(0.5f, 0.3f, 0.3f), White);
                    Solid(h, new Vector3(0.5f, y + 0.15f, 3.4f), new Vector3(0.5f, 0.3f, 0.3f), White);
                    // Coloured fin so the spin reads against the pillars.
                    VELVIZO.ZenroLix.Models.Box(h, new Vector3(0, y + 0.7f, 3.4f), new Vector3(0.7f, 0.9f, 0.5f), Red);
                    var spin = new GameObject("mg_spin").transform;
                    spin.SetParent(h, false);
                    // At z 3.12 the blades lie just on the tee side of the fin's front face at
                    // 3.15.
                    spin.localPosition = new Vector3(0, y + 0.75f, 3.12f);
                    for (int k = 0; k < 4; k++)
                    {
                        var blade = new GameObject("blade").transform;
                        blade.SetParent(spin, false);
                        blade.localRotation = Quaternion.Euler(0, 0, k * 90f);
                        // Each blade is offset 0.38 along its own rotated Y, so the four of them
                        // radiate from the hub from 0.03 out to 0.73.
                        Solid(blade, new Vector3(0, 0.38f, 0), new Vector3(0.14f, 0.7f, 0.03f), White);
                    }
                    break;
                case 4: // bumpers: a staggered pair of rails the ball has to play around
                    // The centre height is y + Top with a height of 0.16, so the bumper's bottom
                    // sits on the felt.
                    Solid(h, new Vector3(-0.3f, y + Top, 2.2f), new Vector3(0.9f, 0.16f, 0.1f), Rail);
                    Solid(h, new Vector3(0.3f, y + Top, 3.6f), new Vector3(0.9f, 0.16f, 0.1f), Rail);
                    break;
                case 5: // a scatter of low posts
                    for (int k = 0; k < 5; k++)
                        VELVIZO.ZenroLix.Models.Prim(PrimitiveType.Cylinder, h,
                            new Vector3(-0.45f + (k % 3) * 0.45f, y + 0.1f, 2.4f + (k / 3) * 1.4f + (k % 2) * 0.3f),
                            new Vector3(0.14f, 0.1f, 0.14f), Yellow, collide: true).name = "mg_post";
                    break;
                case 6: // raised green: a slab the ball rides up onto
                    Solid(h, new Vector3(0, y + 0.12f, 4.9f), new Vector3(w, 0.24f, 2.4f), FeltBlue);
                    // Its 1.0 length at 14° climbs about 0.24, the slab's height, and it ends at z
                    // ≈ 3.74, where the slab begins.
                    Solid(h, new Vector3(0, y + 0.06f, 3.25f), new Vector3(w, 0.04f, 1.0f), Felt, new Vector3(-14, 0, 0));
                    // The cup rides up with the slab.
                    {
                        // The cup marker from above must already exist under this hole. The cup is
                        // at z 5.8 and the slab spans z 3.7 to 6.1, so the marker, and the flag's
                        // disc, rod and board that stand at the same z, are lifted by the slab's 0.24.
                        var c = h.Find("mg_cup_6");
                        if (c != null)
                            for (int k = 0; k < h.childCount; k++)
                                if (h.GetChild(k).localPosition.z == c.localPosition.z) h.GetChild(k).localPosition += new Vector3(0, 0.24f, 0);
                    }
                    break;
                case 7: // sliding block across the lane
                    var slide = new GameObject("mg_slide").transform;
                    slide.SetParent(h, false);
                    slide.localPosition = new Vector3(0, y + 0.09f, 3.3f);
                    Solid(slide, Vector3.zero, new Vector3(0.75f, 0.18f, 0.12f), Red);
                    break;
                case 8: // narrow tunnel between two stones under a stone slab
                    // The inner stone faces are at ±0.09, so the tunnel is 0.18 wide. The slab
                    // below rests on the stone tops at y + 0.3.
                    Solid(h, new Vector3(-0.42f, y + 0.15f, 3.2f), new Vector3(0.66f, 0.3f, 1.4f), Stone);
                    Solid(h, new Vector3(0.42f, y + 0.15f, 3.2f), new Vector3(0.66f, 0.3f, 1.4f), Stone);
                    VELVIZO.ZenroLix.Models.Box(h, new Vector3(0, y + 0.34f, 3.2f), new Vector3(w, Top, 1.4f), Stone);
                    break;
                case 9: // water carry: a wide band in front of the cup
                    // The slope ends near z 3.1, just before the water band at z 3.15 to 4.05.
                    Solid(h, new Vector3(0, y + 0.05f, 2.6f), new Vector3(w, 0.04f, 1.0f), Felt, new Vector3(-12, 0, 0));
                    VELVIZO.ZenroLix.Models.Box(h, new Vector3(0, y + 0.002f, 3.6f), new Vector3(w, 0.005f, 0.9f),
                        VELVIZO.ZenroLix.Models.Mat("mg_water", new Color(0.15f, 0.45f, 0.85f), emi: 0.2f, smooth: 0.95f));
                    // Empty zone marking the water.
                    var water = new GameObject("mg_water_zone");
                    water.transform.SetParent(h, false);
                    water.transform.localPosition = new Vector3(0, y + 0.05f, 3.6f);
                    // Its scale carries the band's extent, w by 0.9, on an object with no mesh or
                    // collider.
                    water.transform.localScale = new Vector3(w, 0.1f, 0.9f);
                    break;
            }
        }
        // Nine holes, all built at once.
        internal static GameObject NineHole()
        {
            var root = VELVIZO.ZenroLix.Models.NewRoot("mg_course9");
            var t = root.transform;
            for (int i = 0; i < 9; i++)
            {
                // Row 0: holes 1-3. Row 1: holes 6, 5, 4 facing back. Row 2: holes 7-9.
                int row = i / 3, col = i % 3;
                bool back = row == 1;
                // Columns sit at x = -2.6, 0 and 2.6. A lane is 1.7 wide over its rails, so
                // neighbours are 0.9 apart.
                float x = (col - 1) * 2.6f;
                // Rows sit at z = -7.6, 0 and 7.6. With rails the lane runs from -0.1 to 6.6,
                // which leaves 0.9 between rows.
                float z = row * 7.6f - 7.6f;
                // Hole numbers snake: the forward rows give i+1 (0-2 → 1-3, 6-8 → 7-9), and the
                // back row counts down across columns (col 0 → 6, col 1 → 5, col 2 → 4), so hole 6
                // ends up beside hole 7.
                int n = back ? 3 + (2 - col) + 1 : row * 3 + col + 1;
                // A back hole is turned 180° and pushed +6.5 (L) along Z, so its lane runs from
                // z+6.5 down to z and fills the same world span as a forward row. Change L in Hole
                // and this offset must follow.
                Hole(t, n, new Vector3(x, 0, back ? z + 6.5f : z), back ? 180f : 0f);
            }
            // Course sign on a post.
            VELVIZO.ZenroLix.Models.Box(t, new Vector3(-4.6f, 1.0f, -9), new Vector3(Top, 2, Top), Rail);
            VELVIZO.ZenroLix.Models.Box(t, new Vector3(-4.6f, 1.9f, -9), new Vector3(1.4f, 0.5f, 0.06f), Yellow);
            return root;
        }
        /// <summary>
        /// Nine entries, totalling 37.
        /// </summary>
        internal static readonly int[] Par = { 3, 3, 4, 4, 4, 5, 5, 4, 5 };

        internal static GameObject Tee()
        {
            var t = VELVIZO.ZenroLix.Models.NewRoot("mg_tee_piece");
            Solid(t.transform, new Vector3(0, 0.04f, 0), new Vector3(1.5f, Top, 0.8f), Felt);
            VELVIZO.ZenroLix.Models.Box(t.transform, new Vector3(0, 0.083f, 0), new Vector3(0.5f, 0.006f, 0.5f), TeeMat);
            VELVIZO.ZenroLix.Models.Box(t.transform, new Vector3(-0.95f, 0.35f, 0), new Vector3(0.05f, 0.7f, 0.05f), Rail);
            VELVIZO.ZenroLix.Models.Box(t.transform, new Vector3(-0.95f, 0.75f, 0), new Vector3(0.05f, 0.26f, 0.36f), Red);
            Marker(t.transform, "mg_tee", new Vector3(0, 0.14f, 0));
            return t;
        }

        internal static GameObject Cup()
        {
            var c = VELVIZO.ZenroLix.Models.NewRoot("mg_cup_piece");
            Solid(c.transform, new Vector3(0, 0.04f, 0), new Vector3(1.5f, Top, 1.5f), Felt);
            // n = 1 gives a red flag.
            Flag(c.transform, new Vector3(0, Top, 0), 1);
            Marker(c.transform, "mg_cup", new Vector3(0, Top, 0));
            return c;
        }

        // --- features ---
        internal static GameObject Fairway()
        {
            var f = VELVIZO.ZenroLix.Models.NewRoot("mg_fairway");
            var t = f.transform;
            Solid(t, new Vector3(0, 0.04f, 0), new Vector3(1.5f, Top, 3.0f), Felt);
            // These rails sit on the felt top, from 0.08 to 0.22.
            Solid(t, new Vector3(-0.8f, 0.15f, 0), new Vector3(0.1f, 0.14f, 3.0f), Rail);
            Solid(t, new Vector3(0.8f, 0.15f, 0), new Vector3(0.1f, 0.14f, 3.0f), Rail);
            return f;
        }

        // A hump: a slope up and a slope down over a flat base, with rails on both sides.
        internal static GameObject Ramp()
        {
            var f = VELVIZO.ZenroLix.Models.NewRoot("mg_ramp");
            var t = f.transform;
            const float h = 0.75f, angle = 12 * Mathf.Deg2Rad;
            float rise = h * Mathf.Tan(angle);           // vertical gain across the run
            // This is the face length whose projection on Z is 0.75 (≈ 0.767), so the two faces
            // meet at z = 0 with a peak height of Top + rise ≈ 0.24.
            float run = h / Mathf.Cos(angle);            // face length along Z
            // This places the centre of the 0.05-thick face so that its upper surface at mid-run
            // is at Top + rise/2. Example: 0.08 + 0.080 - 0.024 ≈ 0.135.
            float yc = Top + rise * 0.5f - 0.025f * Mathf.Cos(angle);
            Solid(t, new Vector3(0, 0.04f, 0), new Vector3(1.5f, Top, 1.5f), Felt);
            Solid(t, new Vector3(0, yc, -0.375f), new Vector3(1.5f, 0.05f, run), FeltBlue, new Vector3(-angle * Mathf.Rad2Deg, 0, 0));
            Solid(t, new Vector3(0, yc, 0.375f), new Vector3(1.5f, 0.05f, run), FeltBlue, new Vector3(angle * Mathf.Rad2Deg, 0, 0));
            // The rails are raised by rise so they still stand 0.14 above the peak of the hump.
            Solid(t, new Vector3(-0.8f, 0.15f + rise * 0.5f, 0), new Vector3(0.1f, 0.14f + rise, 1.5f), Rail);
            Solid(t, new Vector3(0.8f, 0.15f + rise * 0.5f, 0), new Vector3(0.1f, 0.14f + rise, 1.5f), Rail);
            return f;
        }

        // A single low bumper block.
        internal static GameObject Bumper()
        {
            var f = VELVIZO.ZenroLix.Models.NewRoot("mg_bumper");
            Solid(f.transform, new Vector3(0, 0.1f, 0), new Vector3(1.2f, 0.2f, 0.14f), Rail);
            return f;
        }

        // A floor-mounted rotor: two pillars under a hub, four blades turning in front of it.
        internal static GameObject Windmill()
        {
            var f = VELVIZO.ZenroLix.Models.NewRoot("mg_windmill");
            var t = f.transform;
            Solid(t, new Vector3(-0.55f, 0.18f, 0), new Vector3(0.5f, 0.36f, 0.35f), White);
            Solid(t, new Vector3(0.55f, 0.18f, 0), new Vector3(0.5f, 0.36f, 0.35f), White);
            // Tall hub with a roof above the pillars.
            VELVIZO.ZenroLix.Models.Box(t, new Vector3(0, 0.8f, 0), new Vector3(0.8f, 1.0f, 0.55f), Red);
            VELVIZO.ZenroLix.Models.Box(t, new Vector3(0, 1.42f, 0), new Vector3(0.9f, 0.3f, 0.65f), Rail);
            var spin = new GameObject("mg_spin").transform;
            spin.SetParent(t, false);
            spin.localPosition = new Vector3(0, 0.85f, -0.32f);
            for (int i = 0; i < 4; i++)
            {
                var blade = new GameObject("blade").transform;
                blade.SetParent(spin, false);
                blade.localRotation = Quaternion.Euler(0, 0, i * 90f);
                Solid(blade, new Vector3(0, 0.42f, 0), new Vector3(0.16f, 0.78f, 0.03f), White);
            }
            return f;
        }
    }
}
