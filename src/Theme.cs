/*
 * Holds the shared palette and font helpers and draws the reusable GDI+ ornaments: the
 * letter-spaced wordmark, radial web patterns near panel corners, and alpha-faded images. Every
 * member is static and keeps no state. Each drawing method works on the caller's Graphics, changes
 * its text or smoothing mode and leaves it changed, and disposes the brushes, pens and fonts it
 * creates. Fonts returned by Display and Ui belong to the caller to dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

// Visual identity for UltraLeve — dark luxury-gaming dashboard: near-black graphite,
// restrained crimson, bone-white type. Pure GDI only.
internal static class Theme
{
    /// <summary>
    /// Fixed ARGB values shared by every painter, built once as readonly statics.
    /// </summary>
    public static readonly Color Bg     = Color.FromArgb(7, 5, 6);
    public static readonly Color Blood  = Color.FromArgb(196, 32, 46);
    public static readonly Color BloodDeep = Color.FromArgb(92, 12, 22);
    public static readonly Color Bone   = Color.FromArgb(238, 228, 214);
    public static readonly Color Ash    = Color.FromArgb(132, 118, 118);
    public static readonly Color Panel  = Color.FromArgb(16, 10, 12);
    public static readonly Color Track  = Color.FromArgb(42, 28, 32);
    public static readonly Color Btn    = Color.FromArgb(24, 14, 16);

    /// <summary>
    /// Tries the listed serif display faces in order and ends with a UI sans face as the last
    /// resort.
    /// </summary>
    public static Font Display(float size, FontStyle st)
    {
        return Pick(size, st, "Sitka Display", "Palatino Linotype", "Georgia", "Segoe UI");
    }

    public static Font Ui(float size, FontStyle st)
    {
        return Pick(size, st, "Segoe UI", "Sitka Text", "Tahoma");
    }

    /// <summary>
    /// GDI+ silently substitutes a default family when a face is missing, so a face is accepted
    /// only when the created Font reports the requested name. The last name in the list is accepted
    /// without that check. If every attempt throws, a new Segoe UI font is returned.
    /// </summary>
    private static Font Pick(float size, FontStyle st, params string[] names)
    {
        foreach (string n in names)
        {
            try
            {
                Font f = new Font(n, size, st, GraphicsUnit.Point);
                if (string.Equals(f.Name, n, StringComparison.OrdinalIgnoreCase) || n == names[names.Length - 1])
                    return f;
                // Rejected substitutes are disposed so each failed try does not hold a GDI handle.
                f.Dispose();
            }
            catch { }
        }
        return new Font("Segoe UI", size, st);
    }

    // Letter-spaced text (the spaced faux-serif look), drawn glyph by glyph.
    public static void DrawTracked(Graphics g, string text, Font font, Brush brush, float x, float y, float tracking)
    {
        // The hint is set on the caller's Graphics and stays set after the method returns.
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
        for (int i = 0; i < text.Length; i++)
        {
            string ch = text.Substring(i, 1);
            g.DrawString(ch, font, brush, x, y);
            // MeasureString pads its result, so x advances by only 62% of the measured width plus
            // the tracking. For example, a glyph measured at 20 px with tracking 7 moves x by 12.4
            // + 7 = 19.4 px.
            x += g.MeasureString(ch, font).Width * 0.62f + tracking;
        }
    }

    // The wordmark: MIST in carved serif with a blood shadow + PROJECT, and a blood rule.
    public static void DrawMistMark(Graphics g, float x, float y, bool large)
    {
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
        // large selects 30 pt and the wider hand-set offsets below; otherwise the size is 22 pt.
        float fs = large ? 30f : 22f;
        using (Font display = Display(fs, FontStyle.Bold))
        using (SolidBrush shadow = new SolidBrush(Color.FromArgb(70, Blood.R, Blood.G, Blood.B)))
        using (SolidBrush bone = new SolidBrush(Bone))
        using (SolidBrush red = new SolidBrush(Blood))
        {
            // Drawn in three passes, in this order: a translucent shadow offset 2 px down and
            // right, a solid red layer, then the light layer 1 px higher, so a 1 px red edge shows
            // under the light letters.
            DrawTracked(g, "MIST", display, shadow, x + 2, y + 2, 7f);
            DrawTracked(g, "MIST", display, red, x, y, 7f);
            DrawTracked(g, "MIST", display, bone, x, y - 1, 7f);
        }
        using (Font sub = Display(9.5f, FontStyle.Italic))
        using (SolidBrush dim = new SolidBrush(Ash))
        {
            // The offsets are fixed per size rather than measured from the drawn letters.
            g.DrawString("PROJECT", sub, dim, x + (large ? 132 : 102), y + (large ? 16 : 12));
            using (Pen rule = new Pen(Blood, 1.4f))
            {
                g.DrawLine(rule, x, y + (large ? 42 : 34), x + (large ? 118 : 92), y + (large ? 42 : 34));
                // A second, shorter rule sits 3 px below the first when large and 2 px below
                // otherwise, and it is 36 px long in both sizes.
                g.DrawLine(rule, x, y + (large ? 45 : 36), x + 36, y + (large ? 45 : 36));
            }
        }
    }

    // Faint geometric constellation — gives each panel its restrained signature.
    public static void DrawWeb(Graphics g, int hubX, int hubY, int radius, Color color)
    {
        g.SmoothingMode = SmoothingMode.AntiAlias;
        using (Pen p = new Pen(color, 1f))
        {
            // Nine spokes 40° apart, rotated by -0.78π so the fan starts up and to the left of the
            // hub in screen coordinates.
            PointF[] pts = new PointF[9];
            for (int i = 0; i < 9; i++)
            {
                double a = i * Math.PI * 2.0 / 9.0 - Math.PI * 0.78;
                pts[i] = new PointF(hubX + (float)(Math.Cos(a) * radius), hubY + (float)(Math.Sin(a) * radius));
                g.DrawLine(p, hubX, hubY, pts[i].X, pts[i].Y);
            }
            for (int ring = 1; ring <= 6; ring++)
            {
                // Each ring scales the spoke tips by ring/6.4, so the outermost ring at 6/6.4 ≈
                // 0.94 stops just short of the spoke ends.
                float t = ring / 6.4f;
                PointF[] chain = new PointF[10];
                for (int i = 0; i < 9; i++)
                    chain[i] = new PointF(hubX + (pts[i].X - hubX) * t, hubY + (pts[i].Y - hubY) * t);
                // Repeating the first point makes DrawLines close the nine-sided ring.
                chain[9] = chain[0];
                g.DrawLines(p, chain);
            }
        }
    }

    public static void DrawWebCorners(Graphics g, Rectangle r)
    {
        // The hubs sit just inside three corners of r, so parts of each web extend beyond r.
        DrawWeb(g, r.Left + 6, r.Top + 6, 78, Color.FromArgb(48, 210, 198, 188));
        DrawWeb(g, r.Right - 8, r.Top + 4, 54, Color.FromArgb(32, Blood));
        DrawWeb(g, r.Left + 10, r.Bottom - 8, 70, Color.FromArgb(28, 210, 198, 188));
    }

    // Orb art drawn with alpha so a solid PNG background never shows as a square card.
    public static void DrawImageSoft(Graphics g, Image img, Rectangle dest, float alpha)
    {
        if (img == null) return;
        // Setting only Matrix33 on an identity matrix scales pixel alpha and leaves colour
        // untouched; for example, 0.5 halves each pixel's opacity.
        ColorMatrix cm = new ColorMatrix();
        cm.Matrix33 = alpha;
        using (ImageAttributes ia = new ImageAttributes())
        {
            ia.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
            // The whole source image, in pixels, is scaled into dest.
            g.DrawImage(img, dest, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, ia);
        }
    }
}
