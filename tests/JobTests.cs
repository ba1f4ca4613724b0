/*
 * One test for each job of the panel, driven through AppForm as a user drives it, and one for the
 * boost task's start.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// Each test drives AppForm the way a user would, pressing controls by their visible text through
/// the Ui helpers. It then checks the outcome in the form's fields and labels, read by reflection,
/// in the machine registry, in the call log of external commands such as sc.exe, powercfg.exe and
/// schtasks.exe, and in the priority classes of sleeping processes named like games and browsers.
/// The Ui constructor wipes settings, backup and log and empties the adapter list before every
/// test, so each fact sets up only what it needs. Engine.LastMode is one static field shared by the
/// panel and the boost start in Program.Main.
/// </summary>
public class JobTests : Ui
{
    [Fact]
    public void Start_OpensPanelWithLoadBarsTrayAndWelcome()
    {
        // The welcome text must carry this processor name, so the panel is expected to read the
        // CPU name from this registry value.
        SetLm(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString", "AMD Ryzen 5 5600X 6-Core Processor");
        Adapters("NVIDIA GeForce RTX 3070", "NVIDIA");
        AppForm f = Open();
        // Over a second of message pumping lets the form's startup work and timers run before the
        // load labels are matched.
        Pump(1300);
        Assert.Equal("MIST PROJECT", f.Text);
        Assert.NotNull(Find<NavBtn>(f, "ASSISTENTE"));
        Assert.Matches(@"^CPU  \d+%$", Get<Label>(f, "cpuLbl").Text);
        Assert.Matches(@"^RAM  \d+%$", Get<Label>(f, "ramLbl").Text);
        // The expected text is the vendor, two spaces and the adapter name with its last character
        // dropped, 30 characters in all.
        Assert.Equal("NVIDIA  NVIDIA GeForce RTX 307", Get<Label>(f, "gpuLbl").Text);
        Assert.True(Get<NotifyIcon>(f, "tray").Visible);
        string welcome = Get<TextBox>(f, "logBox").Text;
        Assert.Contains("AMD Ryzen 5 5600X", welcome);
        Assert.Contains("NVIDIA GeForce RTX 3070 [NVIDIA]", welcome);
    }

    [Fact]
    public void Pages_SwitchBySidebarAndNumberKeys()
    {
        AppForm f = Open();
        Press(f, "CONFIG");
        Assert.True(Get<Panel>(f, "pageCfg").Visible);
        Assert.False(Get<Panel>(f, "pageOpt").Visible);
        Assert.Equal("CONFIGURACOES", Get<Label>(f, "pageTitle").Text);
        Key(f, Keys.D5);
        Assert.True(Get<Panel>(f, "pageHelp").Visible);
        Assert.Equal("ASSISTENTE", Get<Label>(f, "pageTitle").Text);
    }

    [Fact]
    public void Profile_ClickOnCardSelectsIt()
    {
        AppForm f = Open();
        Press(f, "MIST");
        Assert.True(Get<ModeCard>(f, "cMist").Selected);
        Assert.False(Get<ModeCard>(f, "cJogos").Selected);
        // The chip pads the mode name with two spaces on each side.
        Assert.Equal("  MODO MIST  ", Get<Label>(f, "chip").Text);
        Assert.StartsWith("MIST:", Get<Label>(f, "status").Text);
        // The card click also sets Engine.LastMode, the field Program.Main fills from the boost
        // task's profile argument.
        Assert.Equal(OptMode.Mist, Engine.LastMode);
    }

    [Fact]
    public void Optimize_WritesProfileWithBackupRestorePointAndGpuMax()
    {
        Adapters("AMD Radeon RX 6700 XT", "Advanced Micro Devices, Inc.");
        AppForm f = Open();
        Press(f, "MIST");
        Press<Button>(f, "OTIMIZAR");
        // Adapter 0000 is the only one written above, so that is where the profile's GPU value
        // lands.
        Assert.Equal(0, Lm(Mm, "SystemResponsiveness"));
        Assert.Equal(0, Lm(PcSpecs.GpuClass + "\\0000", "EnableUlps"));
        // Backup lines are pipe-separated, starting with hive, key path and value name.
        Assert.Contains(@"HKLM|" + Mm + "|SystemResponsiveness|", Backup());
        Assert.StartsWith("Perfil MIST aplicado", Get<Label>(f, "status").Text);
        // The second press comes well inside the 20 h window, so only one Checkpoint-Computer call
        // may be logged.
        Press<Button>(f, "OTIMIZAR");
        string log = Log();
        Assert.Equal(1, Count(log, "Checkpoint-Computer"));
        Assert.Contains("sc.exe stop SysMain", log);
        Assert.Contains("powercfg.exe -setacvalueindex SCHEME_CURRENT SUB_PCIEXPRESS ASPM 0", log);
    }

    [Fact]
    public void RestoreDefaults_PutsBackEveryChangedValueAndSysMain()
    {
        AppForm f = Open();
        // With no backup file yet, restore reports that instead of writing anything; PressYes
        // answers the question box first.
        PressYes(f, "RESTAURAR PADROES");
        Assert.StartsWith("Ainda nao tem backup", Get<Label>(f, "status").Text);
        // Every kind the backup must round-trip is prepared: a DWord 20, an absent value, binary
        // bytes, a multi-string with a space, an unexpanded expand-string and a QWord of
        // 5,000,000,000, above the 4,294,967,295 a DWord holds.
        SetLm(Mm, "SystemResponsiveness", 20);
        Registry.LocalMachine.CreateSubKey(Mm).DeleteValue("NetworkThrottlingIndex", false);
        using (RegistryKey g = Registry.LocalMachine.CreateSubKey(Mm + @"\Tasks\Games"))
        {
            g.SetValue("GPU Priority", new byte[] { 1, 250 });
            g.SetValue("Priority", new[] { "a b", "c" });
            g.SetValue("Scheduling Category", @"%Pasta%\x", RegistryValueKind.ExpandString);
            g.SetValue("SFIO Priority", 5000000000L, RegistryValueKind.QWord);
        }
        Press(f, "MIST");
        Press<Button>(f, "OTIMIZAR");
        PressYes(f, "RESTAURAR PADROES");
        Assert.Equal(20, Lm(Mm, "SystemResponsiveness"));
        // A value absent before the profile ran is deleted on restore, not left at the profile's
        // value.
        Assert.Null(Lm(Mm, "NetworkThrottlingIndex"));
        using (RegistryKey g = Registry.LocalMachine.OpenSubKey(Mm + @"\Tasks\Games"))
        {
            Assert.Equal(new byte[] { 1, 250 }, (byte[])g.GetValue("GPU Priority"));
            Assert.Equal(new[] { "a b", "c" }, (string[])g.GetValue("Priority"));
            // Reading with DoNotExpandEnvironmentNames compares the raw %Pasta% text; the next
            // line checks the kind stayed ExpandString.
            Assert.Equal(@"%Pasta%\x", g.GetValue("Scheduling Category", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
            Assert.Equal(RegistryValueKind.ExpandString, g.GetValueKind("Scheduling Category"));
            Assert.Equal(5000000000L, g.GetValue("SFIO Priority"));
        }
        Assert.StartsWith("Padroes restaurados", Get<Label>(f, "status").Text);
        Assert.Contains("sc.exe start SysMain", Log());
        Assert.Contains("powercfg.exe -restoredefaultschemes", Log());
    }

    [Fact]
    public void Live_RaisesGamesAndInstallsThenRemovesBoostTask()
    {
        Process game = Fake("gta5");
        AppForm f = Open();
        // The button text shows the current state, so pressing OFF turns live mode on and the
        // button then reads ON.
        Press(f, "TEMPO REAL  OFF");
        Assert.Equal(ProcessPriorityClass.AboveNormal, Priority(game));
        Assert.Contains("schtasks.exe /Create /F /TN UltraLeve Boost /SC ONLOGON", Log());
        Assert.True(Get<System.Windows.Forms.Timer>(f, "liveTimer").Enabled);
        // Turning it off stops the timer and deletes the same task by name.
        Press(f, "TEMPO REAL  ON");
        Assert.False(Get<System.Windows.Forms.Timer>(f, "liveTimer").Enabled);
        Assert.Contains("schtasks.exe /Delete /F /TN UltraLeve Boost", Log());
    }

    [Fact]
    public void Hud_ShowsLoadAndGameThenCloses()
    {
        Fake("gta5");
        AppForm f = Open();
        Press(f, "HUD  OFF");
        Assert.True(HudForm.IsRunning());
        Form hud = null;
        // The HUD is its own form, found among the open forms.
        foreach (Form o in Application.OpenForms) if (o is HudForm) hud = o;
        // Its first control shows CPU and RAM load, CRLF, then JOGO ON because a game-named
        // process runs.
        Assert.Matches(@"CPU \d+%   RAM \d+%\r\nJOGO ON", hud.Controls[0].Text);
        Press(f, "HUD  ON");
        Assert.False(HudForm.IsRunning());
        Assert.Equal("HUD desligado", Get<Label>(f, "status").Text);
    }

    [Fact]
    public void QuickBoost_LowersBrowsersRaisesGamesAndMaxesGpu()
    {
        Process browser = Fake("chrome");
        Process game = Fake("gta5");
        AppForm f = Open();
        Press(f, "BOOST RAPIDO");
        Assert.Equal(ProcessPriorityClass.BelowNormal, Priority(browser));
        Assert.Equal(ProcessPriorityClass.AboveNormal, Priority(game));
        // The boost reapplies the current power scheme through powercfg.
        Assert.Contains("powercfg.exe -setactive SCHEME_CURRENT", Log());
        Assert.Equal("Boost rapido aplicado.", Get<Label>(f, "status").Text);
    }

    [Fact]
    public void GpuMax_WritesAmdAndNvidiaValuesAndKeepsAlive()
    {
        // Two adapters become keys 0000 and 0001, one per vendor.
        Adapters("AMD Radeon RX 6700 XT", "Advanced Micro Devices, Inc.", "NVIDIA GeForce RTX 3070", "NVIDIA");
        AppForm f = Open();
        Get<CheckBox>(f, "ckAmd").Checked = true;
        Press(f, "AMD / GPU NO MAXIMO");
        Assert.Equal(0, Lm(PcSpecs.GpuClass + "\\0000", "EnableUlps"));
        Assert.Equal(1, Lm(PcSpecs.GpuClass + "\\0001", "PowerMizerLevel"));
        // PowerMizerLevel did not exist before, and its backup entry holds X where an old value
        // would go.
        Assert.Contains(@"\0001|PowerMizerLevel|X|", Backup());
        System.Windows.Forms.Timer amd = Get<System.Windows.Forms.Timer>(f, "amdTimer");
        // 60000 ms is one minute, and the setting is stored in Cfg as well.
        Assert.True(amd.Enabled && amd.Interval == 60000 && Cfg.AmdKeepAlive);
    }

    [Fact]
    public void Config_SavedBoxesComeBackOnNextStart()
    {
        AppForm f = Open();
        Get<CheckBox>(f, "ckAnim").Checked = false;
        Get<CheckBox>(f, "ckBar").Checked = true;
        Get<NumericUpDown>(f, "numLive").Value = 45;
        Press(f, "SALVAR CONFIG");
        Assert.Equal(45000, Get<System.Windows.Forms.Timer>(f, "liveTimer").Interval);
        Assert.Contains("LiveSeconds=45", File.ReadAllText(Path.Combine(Cfg.Dir, "mist.ini")));
        // A new form reads the boxes back from mist.ini.
        f.Close();
        AppForm g = Open();
        Assert.False(Get<CheckBox>(g, "ckAnim").Checked);
        Assert.True(Get<CheckBox>(g, "ckBar").Checked);
        Assert.Equal(45, Get<NumericUpDown>(g, "numLive").Value);
        // With animations off the new form is at full opacity right after opening.
        Assert.Equal(1.0, g.Opacity);
    }

    [Fact]
    public void Monitor_StartCheckAndRestore()
    {
        AppForm f = Open();
        Size s = Screen.PrimaryScreen.Bounds.Size;
        Assert.Equal("Monitor em " + s.Width + "x" + s.Height + " 60 Hz.", Get<Label>(f, "status").Text);
        Press(f, "RESTAURAR MONITOR");
        Assert.Equal("Monitor restaurado no nativo " + s.Width + "x" + s.Height + ".", Get<Label>(f, "status").Text);
    }

    [Fact]
    public void Zoom_CtrlF2OnGameWindowTogglesOverlayWithTaskbarAndMouseOptions()
    {
        using (Process clock = Process.Start("xclock"))
        {
            Pump(800);
            AppForm f = Open();
            Get<CheckBox>(f, "ckMouse").Checked = false;
            // xdotool focuses the clock and sends Ctrl+F2 from outside the form, so only the
            // registered hotkey can fire.
            Process.Start("xdotool", "search --sync --class xclock windowfocus").WaitForExit();
            Process.Start("xdotool", "key ctrl+F2").WaitForExit();
            Pump(500);
            Assert.True(Borderless.IsOn);
            Assert.StartsWith("Zoom ligado", Get<Label>(f, "status").Text);
            // ShowCursor returns the new display counter; 0 after one call with true means the
            // zoom left it at -1, hidden, and the next line undoes the probe.
            Assert.Equal(0, Native.ShowCursor(true));
            Native.ShowCursor(false);
            Process.Start("xdotool", "key ctrl+F2").WaitForExit();
            Pump(500);
            Assert.False(Borderless.IsOn);
            Assert.Equal("Zoom desligado.", Get<Label>(f, "status").Text);
            clock.Kill();
        }
    }

    [Fact]
    public void CursorRecover_ByCtrlF3AndTrayOpen()
    {
        AppForm f = Open();
        Native.ShowCursor(false);
        Key(f, Keys.F3 | Keys.Control);
        Assert.Equal("Mouse restaurado.", Get<Label>(f, "status").Text);
        // 1 means Ctrl+F3 brought the counter back to 0.
        Assert.Equal(1, Native.ShowCursor(true));
        Native.ShowCursor(false);
        f.Hide();
        // The cursor is hidden again so the tray's open item must both show the panel and restore
        // the cursor.
        Native.ShowCursor(false);
        Tray(f, "Abrir painel");
        Assert.True(f.Visible);
        Assert.Equal(1, Native.ShowCursor(true));
        Native.ShowCursor(false);
    }

    [Fact]
    public void Assistant_TypesOutReplyAndIgnoresBlank()
    {
        AppForm f = Open();
        TextBox log = Get<TextBox>(f, "logBox");
        string before = log.Text;
        Get<TextBox>(f, "askBox").Text = "   ";
        Press(f, "ENVIAR");
        Assert.Equal(before, log.Text);
        Get<TextBox>(f, "askBox").Text = "deixar o GTA mais live";
        Press(f, "ENVIAR");
        // The reply is typed out over time; this waits up to 100 rounds of 100 ms while streamBusy
        // is set.
        for (int i = 0; i < 100 && Get<bool>(f, "streamBusy"); i++) Pump(100);
        Assert.Contains("voce: deixar o GTA mais live", log.Text);
        Assert.Contains("mist: Plano para deixar GTA V mais live", log.Text);
        Assert.EndsWith("Nao limpe RAM no meio da partida. Isso mata a fluidez.\r\n", log.Text);
        Assert.StartsWith("Lag/stutter:", Assist.Reply("fico frustrado com lag"));
        Assert.StartsWith("Ctrl+F2 e o unico jeito", Assist.Reply("O atalho nao funciona no jogo quando eu aperto"));
    }

    [Fact]
    public void TrayMenu_MouseItemFollowsConfigBoxAndSairCloses()
    {
        AppForm f = Open();
        // ZoomMouse starts on, so this turns it off in the box and the menu item and saves
        // mist.ini at once.
        Tray(f, "Mouse no zoom");
        Assert.False(Get<CheckBox>(f, "ckMouse").Checked);
        Assert.False(Get<MenuItem>(f, "miMouse").Checked);
        Assert.Contains("ZoomMouse=False", File.ReadAllText(Path.Combine(Cfg.Dir, "mist.ini")));
        Get<CheckBox>(f, "ckMouse").Checked = true;
        Assert.True(Get<MenuItem>(f, "miMouse").Checked);
        Tray(f, "Sair");
        Assert.True(f.IsDisposed || !f.Visible);
    }

    [Fact]
    public void Window_DragsMinimizesAndClosesSavingSettings()
    {
        AppForm f = Open();
        Point at = f.Location;
        // Down at (100, 20) then move to (150, 40) drags the form 50 right and 20 down.
        Call(f, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 100, 20, 0));
        Call(f, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 150, 40, 0));
        Call(f, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 150, 40, 0));
        Assert.Equal(new Point(at.X + 50, at.Y + 20), f.Location);
        Press(f, "X");
        Assert.False(Get<System.Windows.Forms.Timer>(f, "statsTimer").Enabled);
        Assert.True(File.Exists(Path.Combine(Cfg.Dir, "mist.ini")));
    }

    [Fact]
    public void BoostTask_RunsOneTickWithoutWindowAndExits()
    {
        Process game = Fake("gta5");
        // The program is started under mono with --boost and Mist and must exit with code 0 within
        // 20 seconds.
        using (Process p = Process.Start(new ProcessStartInfo("mono", "\"" + typeof(Engine).Assembly.Location + "\" --boost Mist") { UseShellExecute = false }))
            Assert.True(p.WaitForExit(20000) && p.ExitCode == 0);
        // Under MIST the boost tick sets the game to High, above the AboveNormal the live test
        // sees.
        Assert.Equal(ProcessPriorityClass.High, Priority(game));
    }
}
