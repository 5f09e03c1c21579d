/*
 * Draws solid rectangles and labels with IMGUI and makes flat-colour sprites. The drawing helpers
 * leave no state behind: Fill puts GUI.color back after tinting the white texture, and Text builds
 * a new style on every call.
 */
using UnityEngine;

namespace VELVIZO.FybCommon;

/// <summary>IMGUI drawing for overlays.</summary>
internal static class Ui
{
    public static void Fill(Rect r, Color c)
    {
        var old = GUI.color;
        GUI.color = c;
        GUI.DrawTexture(r, Texture2D.whiteTexture);
        GUI.color = old;
    }

    /// <summary>A label; shadow draws a dark copy 2 px down-right first.</summary>
    public static void Text(Rect r, string text, int size, Color color, TextAnchor anchor = TextAnchor.MiddleLeft,
                            bool bold = false, bool shadow = false)
    {
        var style = new GUIStyle { fontSize = size, alignment = anchor, fontStyle = bold ? FontStyle.Bold : FontStyle.Normal };
        if (shadow)
        {
            // The shadow's alpha follows the text's, so a label at alpha 0.5 gets a shadow at 0.4
            // and fades along with it.
            style.normal.textColor = new Color(0f, 0f, 0f, 0.8f * color.a);
            GUI.Label(new Rect(r.x + 2f, r.y + 2f, r.width, r.height), text, style);
        }
        style.normal.textColor = color;
        GUI.Label(r, text, style);
    }

    /// <summary>A plain square icon of one colour.</summary>
    internal static Sprite Icon(Color c, string name)
    {
        var tex = new Texture2D(32, 32) { name = name };
        for (int y = 0; y < 32; y++)
            for (int x = 0; x < 32; x++) tex.SetPixel(x, y, c);
        // Apply uploads the pixels set above; without it the sprite would not show the colour.
        tex.Apply();
        var s = Sprite.Create(tex, new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f));
        s.name = name;
        return s;
    }
}
