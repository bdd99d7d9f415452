/*
 * Stand-in for the Windows taskbar's progress display (shobjidl.h: ITaskbarList3, CLSID_TaskbarList,
 * TBPFLAG): the progress value and state of a window's taskbar button. Used through COM on Windows;
 * elsewhere there is no taskbar button to show progress on and the calls do nothing.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// The progress state of a taskbar button (TBPFLAG values).
/// </summary>
internal enum TaskbarProgressState
{
    NoProgress = 0,
    Indeterminate = 0x1,
    Normal = 0x2,
    Error = 0x4,
    Paused = 0x8,
}

internal static class TaskbarList
{
    [ComImport]
    [Guid("ea1afb91-9e28-4b86-90e9-9e9f8a5eefaf")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface ITaskbarList3
    {
        void HrInit();
        void AddTab(IntPtr hwnd);
        void DeleteTab(IntPtr hwnd);
        void ActivateTab(IntPtr hwnd);
        void SetActiveAlt(IntPtr hwnd);
        void MarkFullscreenWindow(IntPtr hwnd, [MarshalAs(UnmanagedType.Bool)] bool fullscreen);
        void SetProgressValue(IntPtr hwnd, ulong completed, ulong total);
        void SetProgressState(IntPtr hwnd, TaskbarProgressState state);
    }

    [ComImport]
    [Guid("56fdf344-fd6d-11d0-958a-006097c9a090")]
    [ClassInterface(ClassInterfaceType.None)]
    private class CTaskbarList
    {
    }

    private static ITaskbarList3 instance;

    private static ITaskbarList3 Instance
    {
        get
        {
            if (instance == null && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                instance = (ITaskbarList3)new CTaskbarList();
                instance.HrInit();
            }
            return instance;
        }
    }

    public static void SetProgressValue(IntPtr hwnd, ulong completed, ulong total)
    {
        Instance?.SetProgressValue(hwnd, completed, total);
    }

    public static void SetProgressState(IntPtr hwnd, TaskbarProgressState state)
    {
        Instance?.SetProgressState(hwnd, state);
    }
}
