/*
 * The rules and error paths that the jobs rest on: settings that don't parse, what each profile
 * leaves alone, the 20 h restore point rule, the priority box, the PC's specs behind the
 * assistant's plan, a zoom with no game and a hotkey that another program holds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// Each test pins one rule the panel's jobs rest on, starting, like every Ui test, from empty
/// settings, backup and call log, and reads the outcome from Cfg, the registry, the call log,
/// process priorities, PcSpecs or the status label.
/// </summary>
public class RuleTests : Ui
{
    [Fact]
    public void Cfg_KeepsDefaultForMissingOrUnparsedKeys()
    {
        Directory.CreateDirectory(Cfg.Dir);
        // 10 parses yet yields the default 120; talvez is no bool and keeps true; the lixo line
        // does not stop loading.
        File.WriteAllLines(Path.Combine(Cfg.Dir, "mist.ini"), new[] { "LiveSeconds=10", "Animations=talvez", "KeepGameBar=True", "lixo" });
        Cfg.Load();
        Assert.Equal(120, Cfg.LiveSeconds);
        Assert.True(Cfg.Animations);
        Assert.True(Cfg.KeepGameBar);
        Assert.True(Cfg.ZoomMouse && Cfg.KeepPriority && Cfg.HotkeyOn);
        Assert.False(Cfg.AmdKeepAlive || Cfg.HideTaskbarZoom || Cfg.ZoomInteger);
    }

    [Fact]
    public void Optimize_LeveSparesSysMainAndGpu_GameBarBoxKeepsCapture()
    {
        AppForm f = Open();
        Press(f, "LEVE");
        Press<Button>(f, "OTIMIZAR");
        // LEVE writes 0x26 here but issues no SysMain or ASPM command.
        Assert.Equal(0x26, Lm(@"SYSTEM\CurrentControlSet\Control\PriorityControl", "Win32PrioritySeparation"));
        Assert.DoesNotContain("SysMain", Log());
        Assert.DoesNotContain("ASPM", Log());
        // With the game bar box on, JOGOS backs up HwSchMode but never GameDVR_Enabled.
        Get<CheckBox>(f, "ckGameBar").Checked = true;
        Press(f, "JOGOS");
        Press<Button>(f, "OTIMIZAR");
        Assert.Contains("|HwSchMode|", Backup());
        Assert.DoesNotContain("GameDVR_Enabled", Backup());
        Assert.Contains("sc.exe config SysMain start= disabled", Log());
    }

    [Fact]
    public void Optimize_AsksForRestorePointAgainAfter20Hours()
    {
        AppForm f = Open();
        Press<Button>(f, "OTIMIZAR");
        // The restore point clock is ponto.txt's write time; 21 h back passes the 20 h limit.
        File.SetLastWriteTimeUtc(Path.Combine(Cfg.Dir, "ponto.txt"), DateTime.UtcNow.AddHours(-21));
        Press<Button>(f, "OTIMIZAR");
        Assert.Equal(2, Count(Log(), "Checkpoint-Computer"));
    }

    [Fact]
    public void Live_LeavesGamePriorityWhenBoxIsOff()
    {
        Process game = Fake("gta5");
        AppForm f = Open();
        // The box only counts once saved; the game stays Normal but the task is still created.
        Get<CheckBox>(f, "ckPri").Checked = false;
        Press(f, "SALVAR CONFIG");
        Press(f, "TEMPO REAL  OFF");
        Assert.Equal(ProcessPriorityClass.Normal, Priority(game));
        Assert.Contains("schtasks.exe /Create", Log());
    }

    [Fact]
    public void Specs_DiscreteCardWinsAndWeakCardChangesPlan()
    {
        // The discrete adapter wins though listed second; alone, the integrated one drops MIST
        // from the plan.
        Adapters("Intel(R) UHD Graphics 620", "Intel Corporation", "NVIDIA GeForce RTX 3070", "NVIDIA");
        string strong = Assist.Reply("deixar o GTA mais live");
        Assert.Equal("NVIDIA GeForce RTX 3070", PcSpecs.Gpu);
        Assert.Contains("1. Modo JOGOS ou MIST >", strong);
        Adapters("Intel(R) UHD Graphics 620", "Intel Corporation");
        string weak = Assist.Reply("deixar o GTA mais live");
        Assert.Equal("Intel", PcSpecs.Vendor);
        Assert.Contains("1. Modo JOGOS >", weak);
        Assert.Contains("Seu setup pede resolucao interna baixa", weak);
    }

    [Fact]
    public void Zoom_WithNoGameWindowOnlySaysSo()
    {
        AppForm f = Open();
        Borderless.RememberForeground();
        // The hotkey message goes straight to WndProc with no game window to act on.
        Call(f, "WndProc", Message.Create(f.Handle, 0x0312, (IntPtr)19733, IntPtr.Zero));
        Assert.False(Borderless.IsOn);
        Assert.StartsWith("Nenhum jogo em janela", Get<Label>(f, "status").Text);
    }

    [Fact]
    public void Hotkey_HeldByAnotherWindowIsReported()
    {
        Open();
        // The second form cannot register Ctrl+F2 while the first holds it.
        AppForm second = Open();
        Assert.Equal("Ctrl+F2 ocupado por outro programa.", Get<Label>(second, "status").Text);
    }
}
