// Stand-in for Windows' window calls and the instrument's window messages, which are not to be
// had here: each prints the call with its arguments and does nothing else.
using System;

namespace Agilent.SA.WindowsAPI
{
    public static class WinUser32
    {
        public const int SW_HIDE = 0;

        public static bool ShowWindowAsync(IntPtr hWnd, int nCmdShow)
        {
            Console.WriteLine("ShowWindowAsync(" + hWnd + ", " + nCmdShow + ")");
            return true;
        }

        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            Console.WriteLine("SetForegroundWindow(" + hWnd + ")");
            return true;
        }
    }

    public static class SAWindowsMessages
    {
        public static void MessageModeSwitched()
        {
            Console.WriteLine("MessageModeSwitched");
        }

        public static void MessageModePrevious()
        {
            Console.WriteLine("MessageModePrevious");
        }
    }
}
