/*
 * The profile engine behind OTIMIZAR, RESTAURAR PADROES, TEMPO REAL and BOOST RAPIDO. Optimize
 * writes the chosen profile into the registry only through RegSafe, so that RESTAURAR PADROES
 * puts every value back; outside the registry it stops SysMain and switches the power plan, and
 * at most once each 20 h it asks Windows for a restore point. RealtimeTick holds the 1 ms timer
 * and raises running games; IdleBackground lowers background apps. The boost task runs this exe
 * with BoostArg at logon for one tick. Windows programs run hidden through Run, and one that fails
 * to start is skipped.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

internal static class Engine
{
    public const string BoostArg = "--boost";
    private const string TaskName = "UltraLeve Boost";
    private const string Mm = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Multimedia\SystemProfile";

    /// <summary>
    /// The profile that the live ticks and the boost task follow; AppForm keeps it in step.
    /// </summary>
    public static OptMode LastMode = OptMode.Jogos;

    /// <summary>
    /// Process names of games, in lower case without .exe. HudForm reads the same list.
    /// </summary>
    public static readonly string[] Games =
    {
        "gta5", "fivem", "robloxplayerbeta", "valorant-win64-shipping", "fortniteclient-win64-shipping", "cs2",
        "minecraft.windows", "league of legends", "r5apex", "cod", "eldenring", "sekiro", "rdr2", "fc25",
        "rocketleague", "rustclient", "palworld-win64-shipping", "phasmophobia", "lethal company", "theforest",
        "stardew valley", "terraria", "among us", "hd-player", "dota2", "tslgame", "escapefromtarkov",
        "witcher3", "mon bazou"
    };

    private static readonly string[] Background =
    {
        "chrome", "msedge", "firefox", "opera", "brave", "discord", "steamwebhelper", "epicgameslauncher",
        "battle.net", "eadesktop", "riotclientservices", "onedrive"
    };

    private static bool timerHeld;

    public static void Sc(string args)
    {
        Run("sc.exe", args);
    }

    public static void Run(string exe, string args)
    {
        try
        {
            using (Process p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, CreateNoWindow = true }))
                p.WaitForExit(30000);
        }
        catch { }
    }

    /// <summary>
    /// LEVE gives the window in front the processor and stops background store apps. JOGOS adds
    /// the multimedia scheduler's game profile, Game Mode, HAGS off, Game Bar capture off (unless
    /// Cfg.KeepGameBar), SysMain off and the high performance plan. MIST goes further: no network
    /// throttling, no full-screen optimisations and no mouse acceleration. No profile cleans RAM.
    /// RegSafe keeps its last failure, so a failure of this run is a new error string.
    /// </summary>
    public static string Optimize(OptMode mode, bool restorePoint)
    {
        string before = RegSafe.PeekError();
        if (restorePoint) RestorePoint();
        RegistryKey lm = Registry.LocalMachine, cu = Registry.CurrentUser;
        RegSafe.Dword(lm, @"SYSTEM\CurrentControlSet\Control\PriorityControl", "Win32PrioritySeparation", mode == OptMode.Mist ? 0x28 : 0x26);
        RegSafe.Sz(cu, @"Control Panel\Desktop", "MenuShowDelay", "0");
        RegSafe.Dword(cu, @"Software\Microsoft\Windows\CurrentVersion\BackgroundAccessApplications", "GlobalUserDisabled", 1);
        if (mode != OptMode.Leve)
        {
            RegSafe.Dword(lm, Mm, "SystemResponsiveness", mode == OptMode.Mist ? 0 : 10);
            RegSafe.Dword(lm, Mm + @"\Tasks\Games", "GPU Priority", 8);
            RegSafe.Dword(lm, Mm + @"\Tasks\Games", "Priority", 6);
            RegSafe.Sz(lm, Mm + @"\Tasks\Games", "Scheduling Category", "High");
            RegSafe.Sz(lm, Mm + @"\Tasks\Games", "SFIO Priority", "High");
            RegSafe.Dword(cu, @"Software\Microsoft\GameBar", "AutoGameModeEnabled", 1);
            // HwSchMode 1 is HAGS off, 2 is on.
            RegSafe.Dword(lm, @"SYSTEM\CurrentControlSet\Control\GraphicsDrivers", "HwSchMode", 1);
            if (!Cfg.KeepGameBar)
            {
                RegSafe.Dword(cu, @"System\GameConfigStore", "GameDVR_Enabled", 0);
                RegSafe.Dword(cu, @"Software\Microsoft\Windows\CurrentVersion\GameDVR", "AppCaptureEnabled", 0);
            }
            Sc("config SysMain start= disabled");
            Sc("stop SysMain");
            Run("powercfg.exe", "-setactive SCHEME_MIN");
        }
        if (mode == OptMode.Mist)
        {
            RegSafe.Dword(lm, Mm, "NetworkThrottlingIndex", -1);
            RegSafe.Dword(cu, @"System\GameConfigStore", "GameDVR_FSEBehaviorMode", 2);
            RegSafe.Sz(cu, @"Control Panel\Mouse", "MouseSpeed", "0");
            RegSafe.Sz(cu, @"Control Panel\Mouse", "MouseThreshold1", "0");
            RegSafe.Sz(cu, @"Control Panel\Mouse", "MouseThreshold2", "0");
        }
        string msg = "Perfil " + mode.ToString().ToUpperInvariant() + " aplicado. Reinicie o PC para valer tudo.";
        string err = RegSafe.PeekError();
        if (!ReferenceEquals(err, before)) msg += "\nAviso: " + err;
        return msg;
    }

    /// <summary>
    /// The time of the last request is the write time of a stamp file in the data folder.
    /// </summary>
    private static void RestorePoint()
    {
        string stamp = Path.Combine(Cfg.Dir, "ponto.txt");
        if (File.Exists(stamp) && DateTime.UtcNow - File.GetLastWriteTimeUtc(stamp) < TimeSpan.FromHours(20)) return;
        Run("powershell.exe", "-NoProfile -Command \"Checkpoint-Computer -Description 'UltraLeve' -RestorePointType MODIFY_SETTINGS\"");
        Directory.CreateDirectory(Cfg.Dir);
        File.WriteAllText(stamp, DateTime.Now.ToString("o"));
    }

    /// <summary>
    /// Once there is a backup, the power plans go back to Windows' defaults too.
    /// </summary>
    public static string RestoreDefaults()
    {
        bool backup = File.Exists(Path.Combine(Cfg.Dir, "registro.bak"));
        string r = RegSafe.Restore();
        if (backup) Run("powercfg.exe", "-restoredefaultschemes");
        return r;
    }

    /// <summary>
    /// JOGOS and LEVE raise games to above normal and MIST to high; a game already high stays.
    /// </summary>
    public static void RealtimeTick()
    {
        if (!timerHeld) timerHeld = Native.timeBeginPeriod(1) == 0;
        if (Cfg.KeepPriority)
            SetPriority(Games, LastMode == OptMode.Mist ? ProcessPriorityClass.High : ProcessPriorityClass.AboveNormal);
    }

    public static void IdleBackground()
    {
        SetPriority(Background, ProcessPriorityClass.BelowNormal);
    }

    private static void SetPriority(string[] names, ProcessPriorityClass to)
    {
        foreach (Process p in Process.GetProcesses())
            using (p)
            {
                try
                {
                    if (Array.IndexOf(names, p.ProcessName.ToLowerInvariant()) < 0) continue;
                    ProcessPriorityClass now = p.PriorityClass;
                    if (now != to && now != ProcessPriorityClass.High && now != ProcessPriorityClass.RealTime) p.PriorityClass = to;
                }
                catch { }
            }
    }

    public static void InstallBoostTask()
    {
        string exe = typeof(Engine).Assembly.Location;
        Run("schtasks.exe", "/Create /F /TN \"" + TaskName + "\" /SC ONLOGON /RL HIGHEST /TR \"\\\"" + exe + "\\\" " + BoostArg + " " + LastMode + "\"");
    }

    public static void RemoveBoostTask()
    {
        Run("schtasks.exe", "/Delete /F /TN \"" + TaskName + "\"");
    }

    /// <summary>
    /// MB_ICONASTERISK, the short information sound.
    /// </summary>
    public static void NotifyDone()
    {
        Native.MessageBeep(0x40);
    }
}
