/*
 * Builds and runs a borderless main window with five switchable pages, sidebar bars for processor
 * and memory load, and a tray icon. Every button, checkbox and hotkey is routed to the static Cfg,
 * Engine, AmdBoost, Borderless, HudForm and Assist helpers. The constructor only builds controls
 * and timers. OnShown starts the timers, registers the Ctrl+F2 hotkey and starts Borderless, and
 * OnClose undoes all of that and saves Cfg. PullZoomCfg copies control values into Cfg before any
 * action that saves or applies a profile. The busy flag is shared by the optimize, restore and
 * live handlers, so none of them starts while an optimize or restore run is underway.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal sealed class AppForm : Form
{
    /// <summary>
    /// Colors are read from Theme once, so the painting code and the button factory share one
    /// palette.
    /// </summary>
    private readonly Color bg = Theme.Bg;
    private readonly Color blood = Theme.Blood;
    private readonly Color muted = Theme.Ash;
    private readonly Color white = Theme.Bone;
    private readonly Color panel = Theme.Panel;
    private readonly Color track = Theme.Track;
    private readonly Color btnOff = Theme.Btn;

    private Label status, pct, chip, cpuLbl, ramLbl, gpuLbl, pageTitle;
    private Panel bar, cpuBar, ramBar, pages, pageOpt, pageAmd, pageCfg, pageAdv, pageHelp;
    private Panel accent;
    private ModeCard cLeve, cJogos, cMist;
    private NavBtn nOpt, nAmd, nCfg, nAdv, nHelp;
    private Button btnOpt, btnLive, btnHud, btnAmd, btnSave;
    private TextBox askBox, logBox;
    private CheckBox ckInt, ckAmd, ckAnim, ckBar, ckPri, ckMouse, ckGameBar;
    private NumericUpDown numLive;
    /// <summary>
    /// Five UI-thread timers: liveTimer repeats the live boost, statsTimer refreshes the sidebar,
    /// animTimer drives the fade-in and pulsing colors, amdTimer reapplies the GPU profile, and
    /// streamTimer types out helper replies.
    /// </summary>
    private System.Windows.Forms.Timer liveTimer, statsTimer, animTimer, amdTimer, streamTimer;
    private PictureBox art;
    private NotifyIcon tray;
    private MenuItem miMouse;

    [DllImport("user32.dll")] private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);
    [DllImport("user32.dll")] private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

    /// <summary>
    /// Currently chosen profile. It is copied into Engine.LastMode whenever it changes and on every
    /// live tick.
    /// </summary>
    private OptMode mode = OptMode.Jogos;
    /// <summary>
    /// busy blocks re-entry of OnOptimize, OnRestoreDefaults and OnLive while a long run is in
    /// progress. streamBusy blocks new questions while a reply is still being typed out.
    /// </summary>
    private bool liveOn, busy, hudOn, dragging, streamBusy;
    /// <summary>
    /// Mouse position within the form at the moment a title-bar drag began.
    /// </summary>
    private Point drag;
    /// <summary>
    /// Current opacity during the startup fade-in, climbing from 0 to 1.
    /// </summary>
    private float fade = 0f;
    /// <summary>
    /// pulse cycles from 0 to 199 on each animation tick. cpuSmooth and ramSmooth are eased
    /// percentages for the bars. recoverTick counts stats ticks between cursor recoveries.
    /// </summary>
    private int cpuSmooth, ramSmooth, pulse, recoverTick;
    private int streamI;
    private Image webImg, ghostImg;
    /// <summary>
    /// streamBuf holds the full reply being revealed, and streamI is how many of its characters
    /// have been appended so far.
    /// </summary>
    private string streamBuf = "";

    public AppForm()
    {
        // Settings are loaded first because several controls below take their initial state from
        // Cfg.
        Cfg.Load();
        PcSpecs.Refresh();
        Text = "MIST PROJECT";
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(1180, 700);
        BackColor = bg;
        DoubleBuffered = true;
        ShowInTaskbar = true;
        // With animations on, the window starts fully transparent and AnimTick fades it in;
        // otherwise it appears at once.
        Opacity = Cfg.Animations ? 0.0 : 1.0;
        Paint += DrawChrome;

        // A missing or unreadable icon file is ignored, and the form keeps its default icon.
        try
        {
            string ico = Path.Combine(Application.StartupPath, "mist.ico");
            if (File.Exists(ico)) Icon = new Icon(ico);
        }
        catch { }

        // Thin bar across the top edge whose red tone AnimTick pulses.
        accent = new Panel { BackColor = blood, Size = new Size(1180, 3), Location = new Point(0, 0) };
        Controls.Add(accent);

        // Drawn minimize and close labels stand in for the caption buttons that the borderless
        // style removes.
        Label bMin = MkLab("_", 12, FontStyle.Bold, muted, 1128, 10); bMin.Cursor = Cursors.Hand;
        bMin.Click += (s, e) => { WindowState = FormWindowState.Minimized; };
        Controls.Add(bMin);
        Label bX = MkLab("X", 11, FontStyle.Bold, muted, 1152, 14); bX.Cursor = Cursors.Hand;
        bX.Click += (s, e) => { Close(); };
        Controls.Add(bX);

        // Sidebar buttons map to page indexes 0 to 4 in ShowPage, the same indexes the number keys
        // 1 to 5 use.
        nOpt = new NavBtn("OTIMIZAR") { Location = new Point(16, 80) };
        nAmd = new NavBtn("AMD / GPU") { Location = new Point(16, 120) };
        nCfg = new NavBtn("CONFIG") { Location = new Point(16, 160) };
        nAdv = new NavBtn("AVANCADO") { Location = new Point(16, 200) };
        nHelp = new NavBtn("ASSISTENTE") { Location = new Point(16, 240) };
        nOpt.Click += (s, e) => ShowPage(0);
        nAmd.Click += (s, e) => ShowPage(1);
        nCfg.Click += (s, e) => ShowPage(2);
        nAdv.Click += (s, e) => ShowPage(3);
        nHelp.Click += (s, e) => ShowPage(4);
        Controls.Add(nOpt); Controls.Add(nAmd); Controls.Add(nCfg); Controls.Add(nAdv); Controls.Add(nHelp);

        cpuLbl = MkLab("CPU  --%", 8, FontStyle.Regular, white, 20, 520);
        ramLbl = MkLab("RAM  --%", 8, FontStyle.Regular, white, 20, 560);
        gpuLbl = MkLab(PcSpecs.Vendor, 8, FontStyle.Bold, blood, 20, 600);
        cpuLbl.Font = new Font("Consolas", 9);
        ramLbl.Font = new Font("Consolas", 9);
        Controls.Add(cpuLbl); Controls.Add(ramLbl); Controls.Add(gpuLbl);

        // Each track is 160 px wide, which matches the 160 that StatsTick uses to scale the bars
        // to a percentage.
        Panel trC = new Panel { Location = new Point(20, 540), Size = new Size(160, 6), BackColor = track };
        Panel trR = new Panel { Location = new Point(20, 580), Size = new Size(160, 6), BackColor = track };
        cpuBar = new Panel { Size = new Size(8, 6), BackColor = Color.FromArgb(220, 220, 224) };
        ramBar = new Panel { Size = new Size(8, 6), BackColor = Color.FromArgb(220, 48, 68) };
        trC.Controls.Add(cpuBar); trR.Controls.Add(ramBar);
        Controls.Add(trC); Controls.Add(trR);

        // All pages are stacked at the same spot inside this container, and ShowPage toggles which
        // one is visible; the title label sits above them.
        pages = new Panel { Location = new Point(196, 72), Size = new Size(968, 610), BackColor = bg };
        Controls.Add(pages);

        pageTitle = MkLab("OTIMIZAR", 14, FontStyle.Bold, blood, 8, 4);
        pageTitle.Font = Theme.Display(14, FontStyle.Bold);
        pages.Controls.Add(pageTitle);

        // The build methods must run before the pages are added, since each one creates its own
        // page panel.
        BuildOpt(); BuildAmd(); BuildCfg(); BuildAdv(); BuildHelp();
        pages.Controls.Add(pageOpt); pages.Controls.Add(pageAmd);
        pages.Controls.Add(pageCfg); pages.Controls.Add(pageAdv); pages.Controls.Add(pageHelp);

        pageOpt.Paint += PageWeb;
        pageAmd.Paint += PageWeb;
        pageCfg.Paint += PageWeb;
        pageAdv.Paint += PageWeb;
        pageHelp.Paint += PageWeb;

        Native.CpuPercent();
        statsTimer = new System.Windows.Forms.Timer { Interval = 1200 };
        statsTimer.Tick += StatsTick;

        // The interval is clamped to at least 30 s. For example, a LiveSeconds of 10 gives 30000
        // ms and 120 gives 120000 ms.
        liveTimer = new System.Windows.Forms.Timer { Interval = Math.Max(30, Cfg.LiveSeconds) * 1000 };
        liveTimer.Tick += delegate
        {
            // The mode is copied on every tick, so a profile picked while live mode runs is used
            // on the next tick.
            Engine.LastMode = mode;
            Engine.RealtimeTick();
            if (Cfg.AmdKeepAlive) AmdBoost.Tick();
            status.Text = "Tempo real · boost";
        };

        // Ticks every 60 s but only acts when the keep-alive option is set, so unchecking it takes
        // effect without stopping the timer.
        amdTimer = new System.Windows.Forms.Timer { Interval = 60000 };
        amdTimer.Tick += delegate { if (Cfg.AmdKeepAlive) AmdBoost.Tick(); };

        // 16 ms is roughly one tick per frame at 60 Hz. The fade-in, at 0.06 per tick, takes about
        // 17 ticks.
        animTimer = new System.Windows.Forms.Timer { Interval = 16 };
        animTimer.Tick += AnimTick;

        // Every 12 ms, StreamTick appends up to five more characters of the current reply.
        streamTimer = new System.Windows.Forms.Timer { Interval = 12 };
        streamTimer.Tick += StreamTick;

        // The tray icon falls back to the system application icon when no icon file was loaded.
        tray = new NotifyIcon();
        tray.Text = "UltraLeve · MIST PROJECT";
        tray.Icon = Icon ?? SystemIcons.Application;
        tray.Visible = true;
        ContextMenu tm = new ContextMenu();
        // Restoring from the tray menu also runs Borderless.CursorRecover; a plain click on the
        // icon only shows the window.
        tm.MenuItems.Add("Abrir painel", (s, e) => { Show(); WindowState = FormWindowState.Normal; Activate(); Borderless.CursorRecover(); });
        // The check mark mirrors Cfg.ZoomMouse and is kept in step by ApplyMouseSetting.
        miMouse = tm.MenuItems.Add("Mouse no zoom", OnToggleMouse);
        miMouse.Checked = Cfg.ZoomMouse;
        tm.MenuItems.Add("Sair", (s, e) => Close());
        tray.ContextMenu = tm;
        tray.Click += (s, e) => { Show(); WindowState = FormWindowState.Normal; Activate(); };

        Shown += OnShown;
        // A drag only starts in the top 56 px of the form. Each move shifts the form by the mouse
        // offset from the press point.
        MouseDown += (s, e) => { if (e.Button == MouseButtons.Left && e.Y < 56) { dragging = true; drag = e.Location; } };
        MouseUp += (s, e) => { dragging = false; };
        MouseMove += (s, e) => { if (dragging) Location = new Point(Left + e.X - drag.X, Top + e.Y - drag.Y); };
        FormClosing += OnClose;
        // KeyPreview lets the form see key presses before the focused control, so 1 to 5 switch
        // pages and Ctrl+F3 recovers the cursor from any page.
        KeyPreview = true;
        KeyDown += (s, e) =>
        {
            if (e.KeyCode == Keys.D1) ShowPage(0);
            else if (e.KeyCode == Keys.D2) ShowPage(1);
            else if (e.KeyCode == Keys.D3) ShowPage(2);
            else if (e.KeyCode == Keys.D4) ShowPage(3);
            else if (e.KeyCode == Keys.D5) ShowPage(4);
            else if (e.KeyCode == Keys.F3 && e.Control) { Borderless.CursorRecover(); if (status != null) status.Text = "Mouse restaurado."; }
        };

        // The initial page and profile are applied only after every control exists, since both
        // methods touch cards, labels and nav buttons.
        ShowPage(0);
        SelectMode(OptMode.Jogos);
    }

    /// <summary>
    /// Adds the WS_EX_COMPOSITED extended style. Windows then paints the form and all child
    /// controls double-buffered together, which reduces flicker over the drawn background.
    /// </summary>
    protected override CreateParams CreateParams
    {
        get { CreateParams cp = base.CreateParams; cp.ExStyle |= 0x02000000; return cp; }
    }

    /// <summary>
    /// Labels are auto-sized and transparent, so the drawn background shows through behind them.
    /// </summary>
    private Label MkLab(string t, float size, FontStyle st, Color c, int x, int y)
    {
        return new Label { Text = t, AutoSize = true, Location = new Point(x, y), Font = Theme.Ui(size, st), ForeColor = c, BackColor = Color.Transparent };
    }

    private void BuildOpt()
    {
        pageOpt = new Panel { Location = new Point(0, 36), Size = new Size(968, 574), BackColor = bg };
        // The picture box stays empty until LoadArt sets its image after the window is shown.
        art = new PictureBox { Location = new Point(8, 8), Size = new Size(220, 260), SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.FromArgb(4, 2, 3) };
        pageOpt.Controls.Add(art);

        chip = new Label { Text = "  MODO JOGOS  ", AutoSize = true, Location = new Point(244, 8), Font = Theme.Display(9.5f, FontStyle.Bold), ForeColor = white, BackColor = Color.FromArgb(36, 16, 20) };
        pageOpt.Controls.Add(chip);

        cLeve = new ModeCard(OptMode.Leve, "LEVE", "Navegador, Discord, YouTube") { Location = new Point(244, 40) };
        cJogos = new ModeCard(OptMode.Jogos, "JOGOS", "Qualquer jogo em janela ou tela cheia") { Location = new Point(504, 40) };
        cMist = new ModeCard(OptMode.Mist, "MIST", "Maximo FPS. Sem limpar RAM no meio da partida.");
        cMist.Location = new Point(244, 132);
        cMist.Size = new Size(508, 84);
        // All three profile cards share ModeClick, which reads the mode from the card that was
        // clicked.
        foreach (ModeCard c in new[] { cLeve, cJogos, cMist })
        {
            c.Click += ModeClick;
            pageOpt.Controls.Add(c);
        }

        Panel log = new Panel { Size = new Size(508, 88), Location = new Point(244, 228), BackColor = panel };
        status = MkLab("Escolha um perfil e clique OTIMIZAR", 10, FontStyle.Regular, white, 14, 10);
        pct = MkLab("0%", 10, FontStyle.Bold, white, 450, 10);
        Panel trb = new Panel { Size = new Size(476, 8), Location = new Point(14, 42), BackColor = track };
        // The progress bar grows inside a 476 px track. SetLoad scales its width from a
        // percentage, and AnimTick blinks it while busy.
        bar = new Panel { Size = new Size(8, 8), BackColor = blood };
        trb.Controls.Add(bar);
        log.Controls.Add(status); log.Controls.Add(pct); log.Controls.Add(trb);
        log.Controls.Add(MkLab("Reinicie o PC depois do OTIMIZAR se a GPU nao mudar de perfil.", 8, FontStyle.Regular, muted, 14, 58));
        pageOpt.Controls.Add(log);

        btnOpt = MakeBtn("OTIMIZAR", new Point(244, 332), Color.FromArgb(40, 22, 26), white);
        btnLive = MakeBtn("TEMPO REAL  OFF", new Point(504, 332), btnOff, white);
        btnHud = MakeBtn("HUD  OFF", new Point(244, 388), btnOff, white);
        btnOpt.Click += OnOptimize;
        btnLive.Click += OnLive;
        btnHud.Click += OnHud;
        pageOpt.Controls.Add(btnOpt); pageOpt.Controls.Add(btnLive); pageOpt.Controls.Add(btnHud);

        Button bQ = MakeBtn("BOOST RAPIDO", new Point(504, 388), Color.FromArgb(32, 32, 36), white);
        bQ.Click += OnQuick;
        pageOpt.Controls.Add(bQ);
        pageOpt.Controls.Add(MkLab("Zoom: clique no jogo e aperte Ctrl+F2. Vale para UltraWide 21:9, 4:3 esticado e notebook. Teclas 1-5 nas abas.", 8, FontStyle.Italic, muted, 244, 452));
    }

    /// <summary>
    /// Settings page controls take their initial values from Cfg. They are written back only by
    /// PullZoomCfg, except the mouse box, which applies at once through MouseBoxChanged.
    /// </summary>
    private void BuildCfg()
    {
        pageCfg = new Panel { Location = new Point(0, 36), Size = new Size(968, 574), BackColor = bg, Visible = false };
        ckAnim = new CheckBox { Text = "Animacoes da interface", ForeColor = white, Location = new Point(8, 12), AutoSize = true, Checked = Cfg.Animations };
        ckPri = new CheckBox { Text = "Subir prioridade dos jogos no tempo real", ForeColor = white, Location = new Point(8, 44), AutoSize = true, Checked = Cfg.KeepPriority };
        // This box is shown disabled and unchecked; PullZoomCfg always writes false for integer
        // scaling, whatever the box shows.
        ckInt = new CheckBox { Text = "Escala inteira (gera borda preta — deixe desmarcado)", ForeColor = muted, Location = new Point(8, 76), AutoSize = true, Checked = false, Enabled = false };
        ckBar = new CheckBox { Text = "Esconder a barra de tarefas no Ctrl+F2", ForeColor = white, Location = new Point(8, 108), AutoSize = true, Checked = Cfg.HideTaskbarZoom };
        ckMouse = new CheckBox { Text = "Mostrar mouse no zoom (Ctrl+F2)", ForeColor = white, Location = new Point(8, 140), AutoSize = true, Checked = Cfg.ZoomMouse };
        ckMouse.CheckedChanged += MouseBoxChanged;
        pageCfg.Controls.Add(ckAnim); pageCfg.Controls.Add(ckPri); pageCfg.Controls.Add(ckInt); pageCfg.Controls.Add(ckBar); pageCfg.Controls.Add(ckMouse);

        pageCfg.Controls.Add(MkLab("Intervalo do tempo real (segundos)", 9, FontStyle.Regular, muted, 8, 180));
        // The range starts at 30, the same floor that the live timer interval applies.
        numLive = new NumericUpDown { Location = new Point(8, 204), Width = 80, Minimum = 30, Maximum = 600, Value = Cfg.LiveSeconds, BackColor = Color.FromArgb(22, 22, 26), ForeColor = white };
        pageCfg.Controls.Add(numLive);

        btnSave = MakeBtn("SALVAR CONFIG", new Point(8, 252), Color.FromArgb(32, 32, 36), white);
        btnSave.Click += OnSaveCfg;
        pageCfg.Controls.Add(btnSave);
        Button bFs = MakeBtn("RESTAURAR MONITOR", new Point(272, 252), Color.FromArgb(32, 32, 36), white);
        // Shows the text returned by Borderless.RestoreNativeMonitor in the status label and a
        // tray balloon.
        bFs.Click += delegate { ShowFsMsg(Borderless.RestoreNativeMonitor()); };
        pageCfg.Controls.Add(bFs);
        pageCfg.Controls.Add(MkLab("Ctrl+F2 e o unico zoom. Clique no jogo e aperte. Teclas 1-5 nas abas. Seguranca fica em AVANCADO.", 8, FontStyle.Italic, muted, 8, 312));
        pageCfg.Controls.Add(MkLab("MIST  ·  UltraLeve BY MIST", 11, FontStyle.Bold, blood, 8, 340));
    }

    private void BuildAdv()
    {
        // The Game Bar box on this page is copied into Cfg by PullZoomCfg at the start of each
        // optimize run.
        pageAdv = new Panel { Location = new Point(0, 36), Size = new Size(968, 574), BackColor = bg, Visible = false };
        pageAdv.Controls.Add(MkLab("Opcoes que mudam o Windows. Leia antes de aplicar.", 10, FontStyle.Regular, muted, 8, 8));
        ckGameBar = new CheckBox { Text = "Manter a Game Bar ativada (para gravar a tela)", ForeColor = white, Location = new Point(8, 48), AutoSize = true, Checked = Cfg.KeepGameBar };
        pageAdv.Controls.Add(ckGameBar);
        pageAdv.Controls.Add(MkLab("Marque isso ANTES de OTIMIZAR se voce usa Xbox Game Bar / Win+G. Sem o visto, o perfil desliga a captura.", 8, FontStyle.Regular, muted, 8, 80));
        pageAdv.Controls.Add(MkLab("Antes de cada OTIMIZAR pesado o app tenta criar um ponto de restauracao do Windows (no maximo um a cada 20h).", 8, FontStyle.Regular, muted, 8, 112));
        Button bRest = MakeBtn("RESTAURAR PADROES", new Point(8, 160), Color.FromArgb(48, 22, 28), blood);
        // The restore handler asks for confirmation before calling Engine.RestoreDefaults.
        bRest.Click += OnRestoreDefaults;
        pageAdv.Controls.Add(bRest);
        pageAdv.Controls.Add(MkLab("Devolve as chaves de registro que o UltraLeve mudou. Reinicie o PC depois. Se ainda estiver estranho, use Restaurar Sistema do Windows.", 8, FontStyle.Regular, muted, 8, 220));
        pageAdv.Controls.Add(MkLab("Chave bloqueada ou inexistente nunca fecha o app: aparece aviso e o resto segue.", 8, FontStyle.Italic, muted, 8, 268));
    }

    /// <summary>
    /// The keep-alive box on this page is read when the GPU button is pressed and by PullZoomCfg;
    /// when checked, it enables the 60 s amdTimer.
    /// </summary>
    private void BuildAmd()
    {
        pageAmd = new Panel { Location = new Point(0, 36), Size = new Size(968, 574), BackColor = bg, Visible = false };
        pageAmd.Controls.Add(MkLab("Desempenho maximo da GPU (AMD Radeon / tambem NVIDIA).", 10, FontStyle.Regular, muted, 8, 8));
        pageAmd.Controls.Add(MkLab("Desliga economia de energia da placa. Nao e overclock. Uso 100% so com jogo pesado.", 9, FontStyle.Regular, muted, 8, 34));
        btnAmd = MakeBtn("AMD / GPU NO MAXIMO", new Point(8, 80), Color.FromArgb(48, 22, 28), blood);
        btnAmd.Size = new Size(320, 48);
        btnAmd.Click += OnAmd;
        pageAmd.Controls.Add(btnAmd);
        ckAmd = new CheckBox { Text = "Manter perfil AMD/GPU ativo (reaplica a cada 60s)", ForeColor = white, Location = new Point(8, 148), AutoSize = true, Checked = Cfg.AmdKeepAlive };
        pageAmd.Controls.Add(ckAmd);
        pageAmd.Controls.Add(MkLab("Reinicie depois de aplicar. No Adrenalin: Performance, nao Power Saver.", 9, FontStyle.Regular, muted, 8, 188));
    }

    /// <summary>
    /// Helper page with a read-only transcript and an input box. Pressing Enter in the input and
    /// clicking the send button both go through AskAssist.
    /// </summary>
    private void BuildHelp()
    {
        pageHelp = new Panel { Location = new Point(0, 36), Size = new Size(968, 574), BackColor = bg, Visible = false };
        logBox = new TextBox
        {
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
            Location = new Point(8, 8),
            Size = new Size(940, 480),
            BackColor = Color.FromArgb(12, 8, 10),
            ForeColor = Theme.Bone,
            BorderStyle = BorderStyle.FixedSingle,
            Font = Theme.Ui(9.5f, FontStyle.Regular)
        };
        askBox = new TextBox
        {
            Location = new Point(8, 500),
            Size = new Size(820, 28),
            BackColor = Color.FromArgb(22, 22, 26),
            ForeColor = white,
            BorderStyle = BorderStyle.FixedSingle
        };
        Button ask = MakeBtn("ENVIAR", new Point(840, 496), Color.FromArgb(48, 22, 28), blood);
        ask.Size = new Size(108, 36);
        ask.Click += (s, e) => AskAssist();
        askBox.KeyDown += delegate(object s, KeyEventArgs e)
        {
            // SuppressKeyPress keeps the single-line box from beeping or inserting anything for
            // Enter.
            if (e.KeyCode == Keys.Return) { e.SuppressKeyPress = true; AskAssist(); }
        };
        pageHelp.Controls.Add(logBox);
        pageHelp.Controls.Add(askBox);
        pageHelp.Controls.Add(ask);
    }

    /// <summary>
    /// Page visibility, the nav highlight and the title are all driven by the same index, so they
    /// can't disagree.
    /// </summary>
    private void ShowPage(int i)
    {
        pageOpt.Visible = i == 0;
        pageAmd.Visible = i == 1;
        pageCfg.Visible = i == 2;
        pageAdv.Visible = i == 3;
        pageHelp.Visible = i == 4;
        nOpt.SetOn(i == 0);
        nAmd.SetOn(i == 1);
        nCfg.SetOn(i == 2);
        nAdv.SetOn(i == 3);
        nHelp.SetOn(i == 4);
        if (pageTitle != null)
        {
            if (i == 0) pageTitle.Text = "OTIMIZAR";
            else if (i == 1) pageTitle.Text = "AMD / GPU";
            else if (i == 2) pageTitle.Text = "CONFIGURACOES";
            else if (i == 3) pageTitle.Text = "AVANCADO";
            else pageTitle.Text = "ASSISTENTE";
        }
    }

    /// <summary>
    /// Shared Paint handler for every page. It draws two faint web marks, one near the top-right
    /// corner and one near the bottom-left, placed from the page's own width and height.
    /// </summary>
    private void PageWeb(object sender, PaintEventArgs e)
    {
        Control c = sender as Control;
        if (c == null) return;
        var g = e.Graphics;
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        Theme.DrawWeb(g, c.Width - 12, 10, 88, Color.FromArgb(28, 210, 198, 188));
        Theme.DrawWeb(g, 8, c.Height - 8, 60, Color.FromArgb(18, blood));
    }

    /// <summary>
    /// Creates flat buttons with a fixed 248 by 44 size. Hovering adds 18 to the red channel of the
    /// current color, capped at 255, and leaving restores that color unless a click changed it
    /// meanwhile; for example, (40, 22, 26) becomes (58, 22, 26) on hover.
    /// </summary>
    private Button MakeBtn(string text, Point loc, Color back, Color fore)
    {
        Button b = new Button { Text = text, Font = Theme.Display(10f, FontStyle.Bold), Size = new Size(248, 44), Location = loc, FlatStyle = FlatStyle.Flat, BackColor = back, ForeColor = fore, Cursor = Cursors.Hand };
        b.FlatAppearance.BorderSize = 1;
        b.FlatAppearance.BorderColor = Color.FromArgb(120, 48, 54);
        Color rest = back, hot = back;
        b.MouseEnter += delegate { rest = b.BackColor; hot = Color.FromArgb(Math.Min(255, rest.R + 18), rest.G, rest.B); b.BackColor = hot; };
        b.MouseLeave += delegate { if (b.BackColor == hot) b.BackColor = rest; };
        return b;
    }

    /// <summary>
    /// Startup work runs here rather than in the constructor because RegisterHotKey and
    /// Borderless.Start both take the window handle.
    /// </summary>
    private void OnShown(object sender, EventArgs e)
    {
        statsTimer.Start();
        animTimer.Start();
        Borderless.CursorRecover();
        if (Cfg.AmdKeepAlive) amdTimer.Start();
        // BeginInvoke queues image loading behind the pending messages, so the window can appear
        // before the files are read.
        BeginInvoke(new Action(LoadArt));
        if (logBox != null) logBox.Text = Assist.Welcome();
        Cfg.HotkeyOn = true;
        const uint MOD_CTRL = 0x0002, MOD_NOREPEAT = 0x4000;
        // Id 19733 is the same value that UnregisterHotKey and WndProc use. MOD_NOREPEAT keeps a
        // held Ctrl+F2 from firing repeatedly. Registration fails if another program already owns
        // the combination.
        bool hk = RegisterHotKey(Handle, 19733, MOD_CTRL | MOD_NOREPEAT, (uint)Keys.F2);
        Borderless.Start(this);
        // Assigned after Start, so Borderless messages go to the status label and the tray
        // balloon.
        Borderless.OnMessage = ShowFsMsg;
        // The monitor status goes to the status label. If it contains the word nativo, the native
        // monitor mode is restored right away.
        string monOut = Borderless.MonitorStatus();
        if (!string.IsNullOrEmpty(monOut) && status != null) status.Text = monOut;
        if (monOut.IndexOf("nativo", StringComparison.OrdinalIgnoreCase) >= 0)
            ShowFsMsg(Borderless.RestoreNativeMonitor());
        // This check runs last, so a hotkey failure message replaces the monitor status text.
        if (!hk && status != null) status.Text = "Ctrl+F2 ocupado por outro programa.";
        // The HUD state is read from HudForm at startup, so the button matches an overlay that is
        // already running.
        hudOn = HudForm.IsRunning();
        SyncHudButton();
    }

    /// <summary>
    /// Teardown order: the hotkey is released while the handle is still valid, and Borderless
    /// stops. All timers stop, so no tick runs against disposed objects, and the tray icon is
    /// hidden before disposal so it doesn't linger in the notification area. Settings are then
    /// saved and the images freed.
    /// </summary>
    private void OnClose(object sender, FormClosingEventArgs e)
    {
        try { UnregisterHotKey(Handle, 19733); } catch { }
        Borderless.Stop();
        if (liveTimer != null) liveTimer.Stop();
        if (statsTimer != null) statsTimer.Stop();
        if (animTimer != null) animTimer.Stop();
        if (amdTimer != null) amdTimer.Stop();
        if (streamTimer != null) streamTimer.Stop();
        if (tray != null) { tray.Visible = false; tray.Dispose(); }
        Cfg.Save();
        if (webImg != null) { webImg.Dispose(); webImg = null; }
        if (ghostImg != null) { ghostImg.Dispose(); ghostImg = null; }
    }

    /// <summary>
    /// Runs every 16 ms. pulse wraps at 200, so the accent red climbs from 200 to 219 and snaps
    /// back about every 3.2 s. While busy, the progress bar swaps between red and gray every 20
    /// ticks, about 320 ms.
    /// </summary>
    private void AnimTick(object sender, EventArgs e)
    {
        pulse = (pulse + 1) % 200;
        // The fade-in runs only while opacity is below 1; once it reaches 1.0 this branch stops.
        if (Cfg.Animations && Opacity < 1.0)
        {
            fade += 0.06f;
            if (fade > 1f) fade = 1f;
            Opacity = fade;
        }
        if (bar != null && busy)
            bar.BackColor = (pulse / 20 % 2 == 0) ? blood : Color.FromArgb(180, 180, 184);
        if (accent != null)
            accent.BackColor = Color.FromArgb(200 + pulse / 10, 48, 68);
    }

    /// <summary>
    /// Runs every 1200 ms. The labels show the raw readings, while the bars show an eased value
    /// that moves one third of the gap each tick using integer division. For example, going from 0
    /// toward 60 the eased value runs 20, 33, 42, 48, 52 and then stops changing at 58, once within
    /// 2 points of the reading.
    /// </summary>
    private void StatsTick(object sender, EventArgs e)
    {
        int c = Native.CpuPercent();
        int r = Native.RamPercent();
        cpuSmooth += (c - cpuSmooth) / 3;
        ramSmooth += (r - ramSmooth) / 3;
        cpuLbl.Text = "CPU  " + c + "%";
        ramLbl.Text = "RAM  " + r + "%";
        // Bars are 160 px at 100 percent and never narrower than 8 px. For example, 50 percent
        // gives 80 px, and a negative eased value counts as zero.
        cpuBar.Width = Math.Max(8, 160 * Math.Max(0, cpuSmooth) / 100);
        ramBar.Width = Math.Max(8, 160 * Math.Max(0, ramSmooth) / 100);
        // The graphics name is cut to its first 22 characters to fit the sidebar.
        gpuLbl.Text = PcSpecs.Vendor + "  " + (PcSpecs.Gpu.Length > 22 ? PcSpecs.Gpu.Substring(0, 22) : PcSpecs.Gpu);
        Borderless.RememberForeground();
        // Every eighth tick, about every 9.6 s, the cursor is recovered unless Borderless reports
        // the zoom as on.
        if (++recoverTick >= 8)
        {
            recoverTick = 0;
            if (!Borderless.IsOn) Borderless.CursorRecover();
        }
    }

    /// <summary>
    /// WM_HOTKEY carries the hotkey id in wParam. Only id 19733 is forwarded to Borderless, and
    /// every message still reaches the base handler.
    /// </summary>
    protected override void WndProc(ref Message m)
    {
        const int WM_HOTKEY = 0x0312;
        if (m.Msg == WM_HOTKEY && m.WParam.ToInt32() == 19733)
            Borderless.HotkeyFromWndProc();
        base.WndProc(ref m);
    }

    /// <summary>
    /// Central output for results: the full text goes to the status label, and up to 240 characters
    /// go to a 3.5 s tray balloon. Null, empty text or a lone period shows nothing at all.
    /// </summary>
    private void ShowFsMsg(string msg)
    {
        if (string.IsNullOrEmpty(msg) || msg == ".") return;
        if (status != null) status.Text = msg;
        if (tray != null)
        {
            tray.BalloonTipTitle = "UltraLeve BY MIST";
            tray.BalloonTipText = msg.Length > 240 ? msg.Substring(0, 240) : msg;
            tray.ShowBalloonTip(3500);
        }
    }

    /// <summary>
    /// Echoes the question into the transcript and gets the whole reply from Assist.Reply at once.
    /// It then hands the reply to StreamTick, which reveals it. Blank input, and any question asked
    /// while a reply is still streaming, is ignored.
    /// </summary>
    private void AskAssist()
    {
        if (askBox == null || logBox == null || streamBusy) return;
        string q = askBox.Text.Trim();
        if (q.Length == 0) return;
        askBox.Clear();
        logBox.AppendText("\r\n\r\nvoce: " + q + "\r\n\r\nmist: ");
        // Moving the caret to the end and scrolling to it keeps the newest text in view.
        logBox.SelectionStart = logBox.Text.Length;
        logBox.ScrollToCaret();
        streamBuf = Assist.Reply(q);
        streamI = 0;
        streamBusy = true;
        streamTimer.Start();
    }

    /// <summary>
    /// Appends up to five characters per 12 ms tick. A 100-character reply takes 20 ticks, about
    /// 240 ms; one more tick then adds the closing line break, clears streamBusy and stops the
    /// timer.
    /// </summary>
    private void StreamTick(object sender, EventArgs e)
    {
        // The timer stops itself if it ticks without an active reply.
        if (!streamBusy || streamBuf == null)
        {
            streamTimer.Stop();
            return;
        }
        if (streamI >= streamBuf.Length)
        {
            streamBusy = false;
            streamTimer.Stop();
            logBox.AppendText("\r\n");
            return;
        }
        int n = Math.Min(5, streamBuf.Length - streamI);
        logBox.AppendText(streamBuf.Substring(streamI, n));
        streamI += n;
        logBox.SelectionStart = logBox.Text.Length;
        logBox.ScrollToCaret();
    }

    /// <summary>
    /// Runs once after the form is shown. DrawChrome uses the web image, so the form is invalidated
    /// to repaint with it, and the second image goes into the art box. Any failure leaves the
    /// images unset.
    /// </summary>
    private void LoadArt()
    {
        try
        {
            webImg = OpenImg("mist-web.png");
            ghostImg = OpenImg("neymar.png");
            if (art != null && ghostImg != null) art.Image = ghostImg;
            Invalidate();
        }
        catch { }
    }

    /// <summary>
    /// Returns null when the file is missing. The stream is opened with FileShare.ReadWrite, so a
    /// file held open elsewhere can still be read. The image is copied into a new Bitmap because a
    /// GDI+ image loaded from a stream needs that stream kept open; the copy stays valid after both
    /// are disposed.
    /// </summary>
    private static Image OpenImg(string name)
    {
        string p = Path.Combine(Application.StartupPath, name);
        if (!File.Exists(p)) return null;
        using (var fs = new FileStream(p, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (var img = Image.FromStream(fs))
            return new Bitmap(img);
    }

    /// <summary>
    /// Paints the form background: a 72 px header band, a 188 px wide sidebar strip, the faint web
    /// image and web marks, the logo with its tagline, a divider at x 188 and a small label at the
    /// bottom left. Pages draw their own marks in PageWeb.
    /// </summary>
    private void DrawChrome(object sender, PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
        using (SolidBrush b = new SolidBrush(Color.FromArgb(10, 6, 8)))
            g.FillRectangle(b, 0, 0, Width, 72);
        using (SolidBrush s = new SolidBrush(Color.FromArgb(12, 7, 9)))
            g.FillRectangle(s, 0, 72, 188, Height - 72);

        // These overlays draw the web image at 0.22 and 0.18 strength, and webImg is set only once
        // LoadArt has run.
        Theme.DrawImageSoft(g, webImg, new Rectangle(0, 0, Width, 72), 0.22f);
        Theme.DrawImageSoft(g, webImg, new Rectangle(-40, 40, 240, 420), 0.18f);
        Theme.DrawWeb(g, 8, 8, 92, Color.FromArgb(55, 220, 210, 200));
        Theme.DrawWeb(g, 180, 8, 48, Color.FromArgb(40, blood));
        Theme.DrawWeb(g, 14, Height - 18, 80, Color.FromArgb(36, 210, 198, 188));

        Theme.DrawMistMark(g, 18, 8, true);
        using (Font tag = Theme.Display(8.5f, FontStyle.Italic))
        using (SolidBrush m = new SolidBrush(Theme.Ash))
            g.DrawString("UltraLeve  ·  painel gamer", tag, m, 20, 50);

        using (Pen p = new Pen(Color.FromArgb(70, blood), 1))
            g.DrawLine(p, 188, 72, 188, Height - 16);
        using (Font small = Theme.Display(8.5f, FontStyle.Bold))
        using (SolidBrush s = new SolidBrush(Theme.Blood))
            g.DrawString("MIST", small, s, 20, Height - 30);
    }

    private void ModeClick(object sender, EventArgs e)
    {
        ModeCard c = sender as ModeCard;
        if (c != null) SelectMode(c.Mode);
    }

    /// <summary>
    /// The single place that changes the profile. It stores the mode in the field and in
    /// Engine.LastMode, marks only the matching card as selected, and updates the chip and status
    /// text; the cards are invalidated so their selected look repaints.
    /// </summary>
    private void SelectMode(OptMode m)
    {
        mode = m;
        Engine.LastMode = m;
        // The early return covers calls made before the cards exist, and the mode is stored either
        // way.
        if (cLeve == null) return;
        cLeve.Selected = (m == OptMode.Leve);
        cJogos.Selected = (m == OptMode.Jogos);
        cMist.Selected = (m == OptMode.Mist);
        cLeve.Invalidate(); cJogos.Invalidate(); cMist.Invalidate();
        if (chip != null)
        {
            if (m == OptMode.Leve) chip.Text = "  MODO LEVE  ";
            else if (m == OptMode.Jogos) chip.Text = "  MODO JOGOS  ";
            else chip.Text = "  MODO MIST  ";
            chip.ForeColor = (m == OptMode.Mist) ? blood : white;
        }
        if (status != null)
        {
            status.Text = m == OptMode.Mist ? "MIST: extra FPS, sem limpar RAM no jogo."
                : m == OptMode.Jogos ? "JOGOS: perfil intermediario."
                : "LEVE: navegador e apps.";
        }
    }

    /// <summary>
    /// Updates the status, the percent text and the 476 px bar; for example, 70 percent gives 333
    /// px, with a minimum of 8. Application.DoEvents lets the labels repaint in the middle of the
    /// synchronous optimize run.
    /// </summary>
    private void SetLoad(string text, int percent)
    {
        if (status != null) status.Text = text;
        if (pct != null) pct.Text = percent + "%";
        if (bar != null) bar.Width = Math.Max(8, 476 * percent / 100);
        Application.DoEvents();
    }

    /// <summary>
    /// Runs the selected profile on the UI thread, with progress steps at 12, 70 and 100 percent.
    /// Current control values are first pulled into Cfg and saved. Except in Leve mode, the GPU
    /// maximum is applied too, and a GPU exception is added to the result text instead of stopping
    /// the run. Any other exception still leaves a full bar and a message.
    /// </summary>
    private void OnOptimize(object sender, EventArgs e)
    {
        if (busy) return;
        busy = true;
        btnOpt.Enabled = false;
        try
        {
            PullZoomCfg();
            Cfg.Save();
            SetLoad("Criando ponto de restauracao...", 12);
            string res = Engine.Optimize(mode, true);
            SetLoad("AMD/GPU max...", 70);
            if (mode != OptMode.Leve)
            {
                try { AmdBoost.ApplyMax(); }
                catch (Exception gx) { res += "\nGPU: " + gx.Message; }
            }
            SetLoad("Perfil aplicado.", 100);
            Engine.NotifyDone();
            SelectMode(mode);
            ShowFsMsg(res);
        }
        catch (Exception ex)
        {
            SetLoad("Falha parcial.", 100);
            ShowFsMsg("Nao deu para terminar a otimizacao, mas o app nao fechou: " + ex.Message);
        }
        // Both the normal and the failure path reach here, so the button is re-enabled and busy is
        // cleared after every run.
        btnOpt.Enabled = true;
        busy = false;
    }

    /// <summary>
    /// Asks for a Yes before restoring. busy blocks this during an optimize run and blocks optimize
    /// during it, and results and errors go through ShowFsMsg.
    /// </summary>
    private void OnRestoreDefaults(object sender, EventArgs e)
    {
        if (busy) return;
        if (MessageBox.Show("Isso devolve as chaves de registro que o UltraLeve mudou neste PC.\nReinicie depois. Continuar?", "Restaurar padroes", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            return;
        busy = true;
        try
        {
            ShowFsMsg(Engine.RestoreDefaults());
        }
        catch (Exception ex)
        {
            ShowFsMsg("Nao deu para restaurar: " + ex.Message);
        }
        busy = false;
    }

    /// <summary>
    /// Toggles live mode. Turning it on runs one boost at once and installs the boost task, then
    /// starts the timer so later boosts follow the chosen interval. Turning it off stops the timer
    /// before removing the task.
    /// </summary>
    private void OnLive(object sender, EventArgs e)
    {
        if (busy) return;
        if (!liveOn)
        {
            liveOn = true;
            btnLive.Text = "TEMPO REAL  ON";
            btnLive.BackColor = Color.FromArgb(48, 28, 32);
            Engine.LastMode = mode;
            Engine.RealtimeTick();
            Engine.InstallBoostTask();
            liveTimer.Start();
            status.Text = "Tempo real ligado";
        }
        else
        {
            liveOn = false;
            liveTimer.Stop();
            Engine.RemoveBoostTask();
            btnLive.Text = "TEMPO REAL  OFF";
            btnLive.BackColor = btnOff;
            status.Text = "Tempo real desligado";
        }
    }

    /// <summary>
    /// One-shot boost: it calls timeBeginPeriod(1), runs one live tick, applies the GPU maximum and
    /// calls Engine.IdleBackground. It does this without the busy guard or the progress bar.
    /// </summary>
    private void OnQuick(object sender, EventArgs e)
    {
        Native.timeBeginPeriod(1);
        Engine.RealtimeTick();
        AmdBoost.ApplyMax();
        Engine.IdleBackground();
        if (status != null) status.Text = "Boost rapido: timer 1ms + GPU max + jogos.";
        ShowFsMsg("Boost rapido aplicado.");
    }

    /// <summary>
    /// Applies the GPU maximum, then reads the keep-alive box and starts amdTimer when it is
    /// checked; the save afterwards stores that choice.
    /// </summary>
    private void OnAmd(object sender, EventArgs e)
    {
        PullZoomCfg();
        AmdBoost.ApplyMax();
        Cfg.AmdKeepAlive = ckAmd != null && ckAmd.Checked;
        if (Cfg.AmdKeepAlive) amdTimer.Start();
        Cfg.Save();
        ShowFsMsg("AMD/GPU max aplicado.");
        Engine.NotifyDone();
    }

    private void OnSaveCfg(object sender, EventArgs e)
    {
        PullZoomCfg();
        Cfg.Save();
        if (status != null) status.Text = "Config salva.";
        ShowFsMsg("Configuracoes salvas em mist.ini.");
    }

    /// <summary>
    /// Copies every settings control into Cfg and pushes the zoom settings into Borderless. Integer
    /// scaling is always written as false and the hotkey flag as true, whatever the boxes show. The
    /// live interval is recomputed here, so a new seconds value applies without restarting live
    /// mode.
    /// </summary>
    private void PullZoomCfg()
    {
        if (ckInt != null) Cfg.ZoomInteger = false;
        if (ckMouse != null) Cfg.ZoomMouse = ckMouse.Checked;
        Cfg.HotkeyOn = true;
        if (ckBar != null) Cfg.HideTaskbarZoom = ckBar.Checked;
        if (ckAmd != null) Cfg.AmdKeepAlive = ckAmd.Checked;
        if (ckAnim != null) Cfg.Animations = ckAnim.Checked;
        if (ckPri != null) Cfg.KeepPriority = ckPri.Checked;
        if (ckGameBar != null) Cfg.KeepGameBar = ckGameBar.Checked;
        if (numLive != null) Cfg.LiveSeconds = (int)numLive.Value;
        Borderless.IntegerScale = false;
        Borderless.SetZoomMouse(Cfg.ZoomMouse);
        liveTimer.Interval = Math.Max(30, Cfg.LiveSeconds) * 1000;
    }

    /// <summary>
    /// Tray menu toggle that flips the stored value and saves it.
    /// </summary>
    private void OnToggleMouse(object sender, EventArgs e)
    {
        ApplyMouseSetting(!Cfg.ZoomMouse);
        Cfg.Save();
    }

    /// <summary>
    /// Keeps the mouse setting in step across Cfg, Borderless, the checkbox and the tray menu item,
    /// whichever of them started the change.
    /// </summary>
    private void ApplyMouseSetting(bool on)
    {
        Cfg.ZoomMouse = on;
        Borderless.SetZoomMouse(on);
        if (ckMouse != null && ckMouse.Checked != on)
        {
            // The handler is detached while the box is set in code, so the change doesn't re-enter
            // MouseBoxChanged and save a second time.
            ckMouse.CheckedChanged -= MouseBoxChanged;
            ckMouse.Checked = on;
            ckMouse.CheckedChanged += MouseBoxChanged;
        }
        if (miMouse != null) miMouse.Checked = on;
        if (status != null) status.Text = on ? "Mouse ligado." : "Mouse desligado.";
    }

    /// <summary>
    /// Handles a user change of the checkbox; ApplyMouseSetting then syncs the tray item.
    /// </summary>
    private void MouseBoxChanged(object sender, EventArgs e)
    {
        ApplyMouseSetting(ckMouse.Checked);
        Cfg.Save();
    }

    /// <summary>
    /// Flips the overlay through HudForm and keeps hudOn as the local record of its state.
    /// </summary>
    private void OnHud(object sender, EventArgs e)
    {
        if (hudOn) { HudForm.StopHud(); hudOn = false; }
        else { HudForm.StartHud(); hudOn = true; }
        SyncHudButton();
        status.Text = hudOn ? "HUD ligado" : "HUD desligado";
    }

    /// <summary>
    /// The button's text, back color and text color all follow hudOn.
    /// </summary>
    private void SyncHudButton()
    {
        btnHud.Text = hudOn ? "HUD  ON" : "HUD  OFF";
        btnHud.BackColor = hudOn ? Color.FromArgb(48, 28, 32) : btnOff;
        btnHud.ForeColor = hudOn ? blood : white;
    }
}
