/*
 * Turns off Quick Edit mode on the process's console input, puts the original mode back when the
 * process exits, and restores the console window when it is minimized. DisableQuickEdit records
 * the original mode in a static field and hooks ProcessExit only after the mode change succeeds,
 * and RestoreInputMode does nothing without that record. Without a console window,
 * DisableQuickEdit and Restore do nothing.
 */
using System.Runtime.InteropServices;

namespace Rennodex.Panel3.Helpers;

public static class ConsoleWindowHelper
{
    const int SwRestore = 9;

    const int StdInputHandle = -10;
    const uint EnableQuickEditMode = 0x0040;
    const uint EnableExtendedFlags = 0x0080;
    static uint? _originalInputMode;

    [DllImport("kernel32.dll", ExactSpelling = true)]
    static extern IntPtr GetConsoleWindow();

    [DllImport("user32.dll", EntryPoint = "ShowWindow")]
    static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern IntPtr GetStdHandle(int nStdHandle);

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool GetConsoleMode(IntPtr hConsoleHandle, out uint lpMode);

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool SetConsoleMode(IntPtr hConsoleHandle, uint dwMode);

    public static void DisableQuickEdit()
    {
        var windowHandle = GetConsoleWindow();
        if (windowHandle == IntPtr.Zero)
            return;

        var inputHandle = GetStdHandle(StdInputHandle);
        // -1 is INVALID_HANDLE_VALUE, which GetStdHandle returns on failure.
        if (inputHandle == IntPtr.Zero || inputHandle == new IntPtr(-1))
            return;
        if (!GetConsoleMode(inputHandle, out var mode))
            return;

        // Quick Edit is already off, so no mode is saved and no exit handler is added; a second
        // call returns here for the same reason.
        if ((mode & EnableQuickEditMode) == 0)
            return;

        // Windows applies a Quick Edit change only when extended flags are set in the same call.
        if (!SetConsoleMode(inputHandle, (mode & ~EnableQuickEditMode) | EnableExtendedFlags))
            return;

        _originalInputMode = mode;
        AppDomain.CurrentDomain.ProcessExit += (_, _) => RestoreInputMode();
    }

    static void RestoreInputMode()
    {
        if (_originalInputMode is null)
            return;

        var inputHandle = GetStdHandle(StdInputHandle);
        if (inputHandle == IntPtr.Zero || inputHandle == new IntPtr(-1))
            return;

        SetConsoleMode(inputHandle, _originalInputMode.Value);
    }

    public static void Restore()
    {   
        var windowHandle = GetConsoleWindow();
        if (windowHandle == IntPtr.Zero)
        {
           return;
        }

        // SW_RESTORE shows the window at its normal size and position.
        ShowWindow(windowHandle, SwRestore);
    }
}
