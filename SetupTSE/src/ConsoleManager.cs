/*
 * Lends this windowed program the console of the process that started it, so that output written
 * in between reaches the command prompt.
 */
using System.Runtime.InteropServices;

namespace SetupTSE
{
    internal static class ConsoleManager
    {
        private const int AttachParentProcess = -1;

        [DllImport("kernel32.dll", EntryPoint = "AttachConsole", SetLastError = true)]
        private static extern bool AttachConsole(int processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeConsole();

        public static void AttachConsole()
        {
            AttachConsole(AttachParentProcess);
        }

        public static void DetachConsole()
        {
            FreeConsole();
        }
    }
}
