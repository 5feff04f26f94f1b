/*
 * Debug console output. OnConsole allocates a native console only once, and WriteLine prints only
 * after that call; otherwise the text is dropped.
 */
using System;

namespace urVitaLauncher
{
    public static class ConsoleLog
    {
        private static bool onconsole;
        public static void OnConsole()
        {
            if (!onconsole)
            {
                NativeMethods.AllocConsole();
                onconsole = true;
            }
        }

        public static void WriteLine(object text)
        {
            if (onconsole)
            {
                Console.WriteLine(text);
            }
        }
    }
}
