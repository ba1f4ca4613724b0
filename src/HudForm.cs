/*
 * The HUD: a small borderless topmost window in a corner that takes no focus and lets clicks
 * through. Every 1.5 s it shows the CPU and RAM load from Native and JOGO ON while a process from
 * Engine.Games runs; one label and one timer keep it light, so it costs no FPS. There is one
 * instance at most: StartHud shows it and StopHud closes it.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

internal sealed class HudForm : Form
{
    private static HudForm hud;
    private readonly Label text;
    private readonly Timer timer;

    public static void StartHud()
    {
        if (hud != null) return;
        hud = new HudForm();
        hud.Show();
    }

    public static void StopHud()
    {
        if (hud == null) return;
        hud.Close();
        hud = null;
    }

    public static bool IsRunning()
    {
        return hud != null && hud.Visible;
    }

    private HudForm()
    {
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.Manual;
        Location = new Point(12, 12);
        Size = new Size(190, 44);
        BackColor = Theme.Bg;
        ShowInTaskbar = false;
        TopMost = true;
        // Below 1 the window is layered, which together with WS_EX_TRANSPARENT lets clicks through.
        Opacity = 0.85;
        text = new Label { Dock = DockStyle.Fill, ForeColor = Theme.Bone, Font = new Font("Consolas", 9f), Padding = new Padding(8, 4, 0, 0) };
        Controls.Add(text);
        timer = new Timer { Interval = 1500 };
        timer.Tick += (s, e) => Tick();
        timer.Start();
        Tick();
    }

    private void Tick()
    {
        bool game = false;
        foreach (Process p in Process.GetProcesses())
            using (p)
            {
                // A process that exits while the list is read throws on ProcessName.
                try { if (Array.IndexOf(Engine.Games, p.ProcessName.ToLowerInvariant()) >= 0) game = true; }
                catch { }
            }
        text.Text = "CPU " + Native.CpuPercent() + "%   RAM " + Native.RamPercent() + "%\r\nJOGO " + (game ? "ON" : "OFF");
    }

    protected override bool ShowWithoutActivation
    {
        get { return true; }
    }

    protected override CreateParams CreateParams
    {
        // WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW | WS_EX_TRANSPARENT
        get { CreateParams cp = base.CreateParams; cp.ExStyle |= 0x08000000 | 0x80 | 0x20; return cp; }
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        timer.Dispose();
        base.OnFormClosed(e);
    }
}
