/*
 * The Ctrl+F2 zoom, the cursor and the monitor. The game keeps its own small window and
 * resolution, so it renders at that size; a topmost overlay that takes no focus covers the monitor
 * and shows the game's client area stretched over it through a DWM thumbnail, with a hole over
 * the panel so that the panel stays clickable. IntegerScale scales by a whole factor instead,
 * with black borders. The game is the window in front or, when that is one of the app's own, the
 * last other window that RememberForeground kept. Every change is told through OnMessage.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal static class Borderless
{
    public static Action<string> OnMessage;
    public static bool IntegerScale;
    private static bool zoomMouse = true;
    private static Form panel;
    private static Form overlay;
    private static IntPtr lastGame, thumb;

    public static bool IsOn
    {
        get { return overlay != null; }
    }

    /// <summary>
    /// Keeps the panel and takes the zoom settings that Cfg loaded.
    /// </summary>
    public static void Start(Form form)
    {
        panel = form;
        zoomMouse = Cfg.ZoomMouse;
        IntegerScale = Cfg.ZoomInteger;
    }

    public static void Stop()
    {
        Leave();
        CursorRecover();
    }

    public static void RememberForeground()
    {
        IntPtr h = Native.GetForegroundWindow();
        if (h != IntPtr.Zero && !Own(h)) lastGame = h;
    }

    /// <summary>
    /// Whether a top-level window is the panel, the HUD or the overlay.
    /// </summary>
    private static bool Own(IntPtr h)
    {
        foreach (Form f in Application.OpenForms)
            if (Native.GetAncestor(f.Handle, 2) == h) return true;
        return false;
    }

    public static void HotkeyFromWndProc()
    {
        if (IsOn)
        {
            Leave();
            Say("Zoom desligado.");
            return;
        }
        IntPtr h = Native.GetForegroundWindow();
        if (h == IntPtr.Zero || Own(h)) h = lastGame;
        Native.RECT rc;
        if (h == IntPtr.Zero || !Native.GetClientRect(h, out rc) || rc.Right <= 0 || rc.Bottom <= 0)
        {
            Say("Nenhum jogo em janela. Clique no jogo e aperte Ctrl+F2.");
            return;
        }
        Enter(h, rc.Right, rc.Bottom);
        Say("Zoom ligado: jogo esticado no monitor. Ctrl+F2 de novo para sair.");
    }

    private static void Enter(IntPtr game, int w, int h)
    {
        Rectangle scr = Screen.PrimaryScreen.Bounds;
        Region shape = new Region(new Rectangle(Point.Empty, scr.Size));
        if (panel != null && panel.Visible && panel.WindowState != FormWindowState.Minimized)
            shape.Exclude(new Rectangle(panel.Left - scr.Left, panel.Top - scr.Top, panel.Width, panel.Height));
        overlay = new Overlay { Bounds = scr, Region = shape };
        overlay.Show();
        Rectangle dest = new Rectangle(Point.Empty, scr.Size);
        if (IntegerScale)
        {
            int k = Math.Max(1, Math.Min(scr.Width / w, scr.Height / h));
            dest = new Rectangle((scr.Width - w * k) / 2, (scr.Height - h * k) / 2, w * k, h * k);
        }
        if (Native.DwmRegisterThumbnail(overlay.Handle, game, out thumb) == 0)
        {
            // Flags: destination, opacity, visible and client area only.
            Native.DWM_THUMBNAIL_PROPERTIES p = new Native.DWM_THUMBNAIL_PROPERTIES
            {
                dwFlags = 0x1 | 0x4 | 0x8 | 0x10,
                rcDestination = new Native.RECT { Left = dest.Left, Top = dest.Top, Right = dest.Right, Bottom = dest.Bottom },
                opacity = 255,
                fVisible = true,
                fSourceClientAreaOnly = true
            };
            Native.DwmUpdateThumbnailProperties(thumb, ref p);
        }
        if (Cfg.HideTaskbarZoom) Taskbar(false);
        if (!zoomMouse) ShowCur(false);
    }

    private static void Leave()
    {
        if (thumb != IntPtr.Zero) { Native.DwmUnregisterThumbnail(thumb); thumb = IntPtr.Zero; }
        if (overlay != null) { overlay.Close(); overlay = null; }
        Taskbar(true);
        if (!zoomMouse) ShowCur(true);
    }

    private static void Taskbar(bool show)
    {
        IntPtr t = Native.FindWindow("Shell_TrayWnd", null);
        if (t != IntPtr.Zero) Native.ShowWindow(t, show ? 5 : 0);
    }

    public static void SetZoomMouse(bool on)
    {
        if (IsOn && on != zoomMouse) ShowCur(on);
        zoomMouse = on;
    }

    public static void CursorRecover()
    {
        Native.ClipCursor(IntPtr.Zero);
        ShowCur(true);
    }

    /// <summary>
    /// Windows shows the cursor while its display count is 0 or more: showing brings the count to
    /// 0, hiding to -1.
    /// </summary>
    private static void ShowCur(bool show)
    {
        if (!show)
        {
            while (Native.ShowCursor(false) >= 0) { }
            return;
        }
        int n = Native.ShowCursor(true);
        while (n < 0) n = Native.ShowCursor(true);
        while (n > 0) n = Native.ShowCursor(false);
    }

    /// <summary>
    /// Names "nativo" only when the current mode is smaller than the native one.
    /// </summary>
    public static string MonitorStatus()
    {
        Native.DEVMODE cur, nat = NativeMode();
        if (!Mode(-1, out cur)) return "Monitor: modo atual nao lido.";
        string now = "Monitor em " + cur.dmPelsWidth + "x" + cur.dmPelsHeight + " " + cur.dmDisplayFrequency + " Hz";
        if (nat.dmPelsWidth * nat.dmPelsHeight > cur.dmPelsWidth * cur.dmPelsHeight)
            return now + ", fora do nativo " + nat.dmPelsWidth + "x" + nat.dmPelsHeight + ".";
        return now + ".";
    }

    public static string RestoreNativeMonitor()
    {
        Native.DEVMODE nat = NativeMode();
        if (nat.dmPelsWidth == 0) return "Nao deu para ler os modos do monitor.";
        // Only width and height are set, so Windows picks the refresh rate; CDS_UPDATEREGISTRY keeps it.
        Native.DEVMODE dm = new Native.DEVMODE { dmSize = 156, dmFields = 0x80000 | 0x100000, dmPelsWidth = nat.dmPelsWidth, dmPelsHeight = nat.dmPelsHeight };
        int r = Native.ChangeDisplaySettings(ref dm, 1);
        if (r != 0) return "Nao deu para restaurar o monitor (codigo " + r + ").";
        return "Monitor restaurado no nativo " + nat.dmPelsWidth + "x" + nat.dmPelsHeight + ".";
    }

    /// <summary>
    /// The native mode is the largest that the monitor lists.
    /// </summary>
    private static Native.DEVMODE NativeMode()
    {
        Native.DEVMODE best = new Native.DEVMODE(), dm;
        for (int i = 0; Mode(i, out dm); i++)
            if (dm.dmPelsWidth * dm.dmPelsHeight > best.dmPelsWidth * best.dmPelsHeight) best = dm;
        return best;
    }

    private static bool Mode(int i, out Native.DEVMODE dm)
    {
        dm = new Native.DEVMODE { dmSize = 156 };
        return Native.EnumDisplaySettings(null, i, ref dm);
    }

    private static void Say(string msg)
    {
        if (OnMessage != null) OnMessage(msg);
    }

    /// <summary>
    /// Black, borderless and topmost, out of the taskbar, and never activated, so the game keeps
    /// the keyboard.
    /// </summary>
    private sealed class Overlay : Form
    {
        public Overlay()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            BackColor = Color.Black;
            ShowInTaskbar = false;
            TopMost = true;
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        protected override CreateParams CreateParams
        {
            // WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW
            get { CreateParams cp = base.CreateParams; cp.ExStyle |= 0x08000000 | 0x80; return cp; }
        }
    }
}
