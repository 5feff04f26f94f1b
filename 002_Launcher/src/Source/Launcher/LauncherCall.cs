/*
 * Takes a game string from the first argument, URL-unescapes it and strips one trailing slash. If
 * a process named urVitaLauncher is already running, the string is sent as one line over a local
 * named pipe. Otherwise the launcher path is read from the registry and started with the string as
 * a single quoted argument. Any exception is caught and its message printed.
 */
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace LauncherCall {
    class Program {
        static void Main(string[] args) {
            try {
                string strGame = args[0];
                //要还原
                strGame = Uri.UnescapeDataString(strGame);
                // An empty argument makes this index throw, which lands in the catch.
                if (strGame[strGame.Length - 1] == '/') {
                    strGame = strGame.Substring(0, strGame.Length - 1);
                }

                Process[] processes = Process.GetProcessesByName("urVitaLauncher");
                if (processes.Length > 0) {
                    SendPipe(strGame);
                    return;
                }

                var vitaminSubKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Classes\\urVitaLauncher");
                var launcher = vitaminSubKey.GetValue("Launcher").ToString();
                vitaminSubKey.Close();

                ProcessStartInfo start = new ProcessStartInfo();
                start.FileName = launcher;
                start.Arguments = QuoteArgument(strGame);
                using (Process.Start(start)) { }
            }
            catch (Exception ex) {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Wraps arg in double quotes so a Windows command line parses it back as one argument.
        /// Backslashes before a quote are doubled plus one, so a\"b becomes "a\\\"b". Trailing
        /// backslashes are doubled before the closing quote.
        /// </summary>
        private static string QuoteArgument(string arg) {
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg) {
                if (c == '\\') {
                    backslashes++;
                    continue;
                }
                if (c == '"') {
                    sb.Append('\\', backslashes * 2 + 1);
                } else {
                    sb.Append('\\', backslashes);
                }
                sb.Append(c);
                backslashes = 0;
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        static void SendPipe(string msg) {
            using (var pipeClient = new NamedPipeClientStream(".", "34A62B26-A9AC-4A52-A54B-A1F27788761B", PipeDirection.Out)) {
                if (!pipeClient.IsConnected) {
                    // Waits at most 100 ms; if no server is listening, the timeout exception
                    // reaches Main's catch.
                    pipeClient.Connect(100);
                }
                using (var sw = new StreamWriter(pipeClient)) {
                    sw.WriteLine(msg);
                    sw.Flush();
                }
            }
        }
    }
}
