/*
 * Builds small UI sprites procedurally by running a per-pixel color function over a square
 * texture. Signed-distance helpers for rounded squares and line segments are turned into
 * antialiased coverage and layered with alpha compositing. The three public sprites are built
 * lazily on first access and cached in static fields, so later reads return the same instance.
 */
using System;
using UnityEngine;

namespace IngredientTracker;

/// <summary>Generates the tracker's art procedurally: rounded boxes, ticks and a badge frame.</summary>
internal static class Sprites
{
    internal static readonly Color Gold = new Color(0.93f, 0.76f, 0.36f);
    internal static readonly Color Ink = new Color(0.09f, 0.07f, 0.05f);
    private static Sprite s_boxEmpty, s_boxTicked, s_badgeFrame;

    // ============================================================ shapes

    /// <summary>Signed distance from a rounded square in pixel units, negative inside.</summary>
    private static float RoundedBox(float x, float y, int size, float inset, float radius)
    {
        // h is the half-width of the square before its corners are rounded; with size 32, inset
        // 3.5 and radius 5, h = 7.5, so the edge lies 3.5 px inside the texture.
        float h = size / 2f - inset - radius;
        float dx = Mathf.Abs(x - size / 2f) - h, dy = Mathf.Abs(y - size / 2f) - h;
        return new Vector2(Mathf.Max(dx, 0f), Mathf.Max(dy, 0f)).magnitude + Mathf.Min(Mathf.Max(dx, dy), 0f) - radius;
    }

    private static float Segment(float x, float y, float ax, float ay, float bx, float by)
    {
        Vector2 p = new Vector2(x - ax, y - ay), b = new Vector2(bx - ax, by - ay);
        // Clamping the projection to 0..1 measures past either end to the nearest endpoint, giving
        // round caps.
        float t = Mathf.Clamp01(Vector2.Dot(p, b) / b.sqrMagnitude);
        return (p - b * t).magnitude;
    }

    /// <summary>
    /// Coverage ramps linearly over one pixel, from 1 at d = -0.5 to 0 at d = 0.5; Ring also fades
    /// out where d drops below -width, leaving an inner band.
    /// </summary>
    private static float Fill(float d) => Mathf.Clamp01(0.5f - d);
    private static float Ring(float d, float width) => Mathf.Clamp01(0.5f - d) * Mathf.Clamp01(d + width + 0.5f);

    private static Color Over(Color below, Color above, float alpha)
    {
        float outAlpha = alpha + below.a * (1f - alpha);
        // Returns clear when both layers are transparent, which also avoids dividing by zero
        // below.
        if (outAlpha <= 0f) return new Color(0, 0, 0, 0);
        Color c = (above * alpha + below * below.a * (1f - alpha)) / outAlpha;
        c.a = outAlpha;
        return c;
    }

    internal static Sprite Make(int size, Func<float, float, Color> pixel, Vector4 border = default, FilterMode filter = FilterMode.Bilinear)
    {
        Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = filter };
        Color[] px = new Color[size * size];
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++) px[y * size + x] = pixel(x + 0.5f, y + 0.5f);
        tex.SetPixels(px);
        // Builds no mipmaps and drops the CPU-side copy, so the texture cannot be read or written
        // afterwards.
        tex.Apply(false, true);
        UnityEngine.Object.DontDestroyOnLoad(tex);
        Sprite sprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, border);
        UnityEngine.Object.DontDestroyOnLoad(sprite);
        return sprite;
    }

    // ============================================================ pieces

    /// <summary>An empty rounded box: a translucent ink fill with a white rim.</summary>
    public static Sprite BoxEmpty => s_boxEmpty ??= Make(32, (x, y) =>
    {
        float d = RoundedBox(x, y, 32, 3.5f, 5f);
        Color paper = new Color(Ink.r, Ink.g, Ink.b, 0.45f * Fill(d));
        return Over(paper, Color.white, Ring(d, 2.2f));
    });

    /// <summary>The gold box with an ink rim and an ink checkmark.</summary>
    public static Sprite BoxTicked => s_boxTicked ??= Make(32, (x, y) =>
    {
        float d = RoundedBox(x, y, 32, 3.5f, 5f);
        Color c = new Color(Gold.r, Gold.g, Gold.b, Fill(d));
        // Scaling by c.a keeps the rim and tick inside the box's antialiased outline.
        c = Over(c, Ink, Ring(d, 1.6f) * c.a);
        float tick = Mathf.Min(Segment(x, y, 9f, 16.5f, 14f, 11.5f), Segment(x, y, 14f, 11.5f, 23.5f, 21f)); // the checkmark
        // Ink is solid within 1.4 px of the tick's centerline and fades out by 2.4 px.
        return Over(c, Ink, Mathf.Clamp01(2.4f - tick) * c.a);
    });

    /// <summary>A 1px gold frame, nine-sliced, for the ingredient badge.</summary>
    public static Sprite BadgeFrame => s_badgeFrame ??= Make(8, (x, y) =>
    {
        // With pixel centers at 0.5, only the outermost ring of pixels falls under 1; the
        // one-pixel border keeps that ring from stretching.
        float d = Mathf.Min(Mathf.Min(x, 8f - x), Mathf.Min(y, 8f - y));
        return d < 1f ? Gold : new Color(0, 0, 0, 0);
    }, new Vector4(1f, 1f, 1f, 1f), FilterMode.Point);
}
