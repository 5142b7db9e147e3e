using System;
using System.Runtime.InteropServices;

namespace Belmeto {
    /// <summary>
    /// user32 message box. Off Windows there is no user32: the message is written to the console
    /// instead and IDOK is returned.
    /// </summary>
    internal static class User32 {
        private const int IDOK = 1;

        [Flags]
        public enum MB : uint {
            MB_OK = 0x00000000,
            MB_ICONHAND = 0x00000010
        }

        public static int MessageBox(IntPtr hWnd, string text, string caption, int type) {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
                return NativeMessageBox(hWnd, text, caption, (uint) type);
            }

            Console.Error.WriteLine($"{caption}: {text}");
            return IDOK;
        }

        [DllImport("user32.dll", EntryPoint = "MessageBoxW", CharSet = CharSet.Unicode)]
        private static extern int NativeMessageBox(IntPtr hWnd, string text, string caption, uint type);
    }
}
