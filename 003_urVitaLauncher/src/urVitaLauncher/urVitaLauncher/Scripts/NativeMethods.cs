/*
 * Imports kernel32's AllocConsole, which gives the process a new console window.
 */
using System.Runtime.InteropServices;

namespace urVitaLauncher
{
    static class NativeMethods
    {
        [DllImport("kernel32.dll")]
        public static extern bool AllocConsole();
    }
}
