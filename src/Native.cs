/*
 * The load figures for the sidebar and the HUD, and the Windows imports that the other classes
 * share. CpuPercent reads the processor counter, whose every read gives the load since the read
 * before, so the first call only primes it. RamPercent reads the memory status.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic.Devices;

internal static class Native
{
    private static PerformanceCounter cpu;

    /// <summary>
    /// A counter that can't be read gives 0, so the sidebar keeps running.
    /// </summary>
    public static int CpuPercent()
    {
        try
        {
            if (cpu == null) cpu = new PerformanceCounter("Processor", "% Processor Time", "_Total");
            return (int)Math.Round(cpu.NextValue());
        }
        catch { return 0; }
    }

    public static int RamPercent()
    {
        ComputerInfo ci = new ComputerInfo();
        return (int)(100 - ci.AvailablePhysicalMemory * 100 / ci.TotalPhysicalMemory);
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT { public int Left, Top, Right, Bottom; }

    /// <summary>
    /// The display fields of DEVMODE at their offsets; the whole structure is 156 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 156)]
    public struct DEVMODE
    {
        [FieldOffset(36)] public short dmSize;
        [FieldOffset(40)] public int dmFields;
        [FieldOffset(108)] public int dmPelsWidth;
        [FieldOffset(112)] public int dmPelsHeight;
        [FieldOffset(120)] public int dmDisplayFrequency;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DWM_THUMBNAIL_PROPERTIES
    {
        public int dwFlags;
        public RECT rcDestination, rcSource;
        public byte opacity;
        public bool fVisible, fSourceClientAreaOnly;
    }

    [DllImport("winmm.dll")] public static extern uint timeBeginPeriod(uint uPeriod);
    [DllImport("user32.dll")] public static extern IntPtr GetForegroundWindow();
    [DllImport("user32.dll")] public static extern IntPtr GetAncestor(IntPtr hWnd, uint flags);
    [DllImport("user32.dll")] public static extern bool GetClientRect(IntPtr hWnd, out RECT rect);
    [DllImport("user32.dll")] public static extern int ShowCursor(bool show);
    [DllImport("user32.dll")] public static extern bool ClipCursor(IntPtr rect);
    [DllImport("user32.dll")] public static extern IntPtr FindWindow(string className, string windowName);
    [DllImport("user32.dll")] public static extern bool ShowWindow(IntPtr hWnd, int cmd);
    [DllImport("user32.dll")] public static extern bool EnumDisplaySettings(string device, int mode, ref DEVMODE dm);
    [DllImport("user32.dll")] public static extern int ChangeDisplaySettings(ref DEVMODE dm, int flags);
    [DllImport("user32.dll")] public static extern bool MessageBeep(uint type);
    [DllImport("dwmapi.dll")] public static extern int DwmRegisterThumbnail(IntPtr dest, IntPtr src, out IntPtr thumb);
    [DllImport("dwmapi.dll")] public static extern int DwmUpdateThumbnailProperties(IntPtr thumb, ref DWM_THUMBNAIL_PROPERTIES props);
    [DllImport("dwmapi.dll")] public static extern int DwmUnregisterThumbnail(IntPtr thumb);
}
