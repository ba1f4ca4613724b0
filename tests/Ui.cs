/*
 * Common ground for the tests: a data folder, a machine registry and a stub log of this run's own,
 * fake processes named like the ones the jobs look for, and ways to drive AppForm as a user does
 * (clicks, keys, tray items, a Yes to a question). Each test starts with no settings, no backup
 * and an empty log, and closes what it opened and puts back the registry values it changed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Ui : IDisposable
{
    protected static readonly string Root = Path.Combine(Path.GetTempPath(), "ultraleve-tests-" + Process.GetCurrentProcess().Id);
    protected const string Mm = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Multimedia\SystemProfile";
    private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    private readonly List<Process> procs = new List<Process>();
    private readonly List<Form> forms = new List<Form>();

    static Ui()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "reg"));
        Environment.SetEnvironmentVariable("ULTRALEVE_STUB_LOG", Path.Combine(Root, "calls.log"));
    }

    protected Ui()
    {
        if (Directory.Exists(Cfg.Dir)) Directory.Delete(Cfg.Dir, true);
        File.Delete(Path.Combine(Root, "calls.log"));
        Cfg.Load();
        Adapters();
    }

    public void Dispose()
    {
        foreach (Form f in forms) if (!f.IsDisposed) f.Close();
        HudForm.StopHud();
        // HKCU is Mono's own store of this user, so what a test changed there is put back.
        RegSafe.Restore();
        foreach (Process p in procs) { try { p.Kill(); } catch { } p.Dispose(); }
        Pump(50);
    }

    private protected AppForm Open()
    {
        AppForm f = new AppForm();
        forms.Add(f);
        f.Show();
        Pump(500);
        return f;
    }

    protected static void Pump(int ms)
    {
        Stopwatch sw = Stopwatch.StartNew();
        do { Application.DoEvents(); Thread.Sleep(5); } while (sw.ElapsedMilliseconds < ms);
    }

    protected static T Get<T>(object o, string field)
    {
        return (T)o.GetType().GetField(field, Any).GetValue(o);
    }

    protected static void Call(object o, string method, params object[] args)
    {
        o.GetType().GetMethod(method, Any).Invoke(o, args);
        Pump(50);
    }

    /// <summary>
    /// Clicks the control that shows this text, as a mouse click would.
    /// </summary>
    protected static void Press(Control root, string text)
    {
        Press<Control>(root, text);
    }

    protected static void Press<T>(Control root, string text) where T : Control
    {
        T c = Find<T>(root, text);
        Assert.True(c != null, "no control shows " + text);
        Call(c, "OnClick", EventArgs.Empty);
    }

    protected static T Find<T>(Control root, string text) where T : Control
    {
        foreach (Control c in root.Controls)
        {
            if (c.Text == text && c is T) return (T)c;
            T d = Find<T>(c, text);
            if (d != null) return d;
        }
        return null;
    }

    protected static void Key(Form f, Keys k)
    {
        Call(f, "OnKeyDown", new KeyEventArgs(k));
    }

    private protected static void Tray(AppForm f, string item)
    {
        foreach (MenuItem mi in Get<NotifyIcon>(f, "tray").ContextMenu.MenuItems)
            if (mi.Text == item) mi.PerformClick();
        Pump(50);
    }

    /// <summary>
    /// Answers Yes to the next question box, then clicks.
    /// </summary>
    protected static void PressYes(Control root, string text)
    {
        System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 100 };
        t.Tick += delegate { foreach (Form f in Application.OpenForms) if (f.Modal) { t.Stop(); f.DialogResult = DialogResult.Yes; break; } };
        t.Start();
        Press(root, text);
        t.Dispose();
    }

    /// <summary>
    /// A sleeping process under the given name, for the jobs that look for games and browsers.
    /// </summary>
    protected Process Fake(string name)
    {
        string exe = Path.Combine(Root, "bin", name);
        Directory.CreateDirectory(Path.GetDirectoryName(exe));
        if (!File.Exists(exe)) File.Copy("/bin/sleep", exe);
        Process p = Process.Start(new ProcessStartInfo(exe, "600") { UseShellExecute = false });
        procs.Add(p);
        Thread.Sleep(100);
        return p;
    }

    protected static ProcessPriorityClass Priority(Process p)
    {
        using (Process q = Process.GetProcessById(p.Id)) return q.PriorityClass;
    }

    protected static string Log()
    {
        string p = Path.Combine(Root, "calls.log");
        return File.Exists(p) ? File.ReadAllText(p) : "";
    }

    protected static int Count(string text, string part)
    {
        return text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
    }

    protected static string Backup()
    {
        return File.ReadAllText(Path.Combine(Cfg.Dir, "registro.bak"));
    }

    protected static object Lm(string path, string name)
    {
        using (RegistryKey k = Registry.LocalMachine.OpenSubKey(path)) return k == null ? null : k.GetValue(name);
    }

    protected static void SetLm(string path, string name, object value)
    {
        using (RegistryKey k = Registry.LocalMachine.CreateSubKey(path)) k.SetValue(name, value);
    }

    /// <summary>
    /// Replaces the display adapters with these, each given as name and provider.
    /// </summary>
    protected static void Adapters(params string[] nameProvider)
    {
        Registry.LocalMachine.DeleteSubKeyTree(PcSpecs.GpuClass, false);
        for (int i = 0; i < nameProvider.Length; i += 2)
        {
            string path = PcSpecs.GpuClass + "\\000" + i / 2;
            SetLm(path, "DriverDesc", nameProvider[i]);
            SetLm(path, "ProviderName", nameProvider[i + 1]);
        }
    }
}
