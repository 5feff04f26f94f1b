/*
 * Runs LauncherCall.exe under mono as its own process. The static constructor points Mono's
 * registry at a test folder and registers a shell script as the launcher. The script writes its
 * first argument to started.txt, so a test can see whether the launcher was started and with what
 * link. Parallel runs are off for the whole assembly, so no two tests use that file, the registry
 * folder or a fixed port at the same time.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace urVitaLauncher.Tests
{
    // LauncherCall run as its users run it, with Mono's registry in a temporary folder.
    public class LauncherCallTests
    {
        static readonly string dir = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LauncherCall")).FullName;
        static readonly string started = Path.Combine(dir, "started.txt");

        static LauncherCallTests()
        {
            // Set before Registry is first used; child processes inherit it, so LauncherCall reads
            // the same registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));
            string program = Path.Combine(dir, "launcher.sh");
            // printf '%s' writes no newline, so the file holds exactly the link.
            File.WriteAllText(program, "#!/bin/sh\nprintf '%s' \"$1\" > '" + started + "'\n");
            Process.Start("chmod", "+x " + program).WaitForExit();
            using (var key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Classes\\urVitaLauncher"))
            {
                key.SetValue("Launcher", program);
            }
        }

        static string Run(string args)
        {
            // Deleting first keeps a file from an earlier run from passing the test.
            File.Delete(started);
            var info = new ProcessStartInfo("mono", "LauncherCall.exe " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Polls for up to 50 × 100 ms = 5 s, since the started script may write after
                // LauncherCall exits.
                for (int i = 0; i < 50 && !File.Exists(started); i++)
                {
                    Thread.Sleep(100);
                }
                return output;
            }
        }

        [Fact]
        public void StartsRegisteredLauncherWithLink()
        {
            Run("urVitaLauncher%3A%2F%2Fplay%2F");
            Assert.Equal("urVitaLauncher://play", File.ReadAllText(started));
        }

        [Fact]
        public async Task SendsLinkOverPipeWhenLauncherRuns()
        {
            string fakeLauncher = Path.Combine(dir, "urVitaLauncher");
            // A sleep binary named urVitaLauncher runs for 30 seconds as the running launcher, so
            // LauncherCall should send the link through the pipe with this name instead of
            // starting the script.
            File.Copy("/bin/sleep", fakeLauncher, true);
            using (var launcher = Process.Start(fakeLauncher, "30"))
            using (var pipe = new NamedPipeServerStream("34A62B26-A9AC-4A52-A54B-A1F27788761B", PipeDirection.In))
            {
                try
                {
                    Task<string> received = Task.Run(() =>
                    {
                        pipe.WaitForConnection();
                        return new StreamReader(pipe).ReadToEnd();
                    });
                    Run("urVitaLauncher%3A%2F%2Fplay%2F");
                    // Allows 5 seconds for the pipe read to finish; in this case nothing must be
                    // started.
                    Assert.Same(received, await Task.WhenAny(received, Task.Delay(5000)));
                    Assert.Equal("urVitaLauncher://play", (await received).Trim());
                    Assert.False(File.Exists(started));
                }
                finally
                {
                    launcher.Kill();
                }
            }
        }

        [Fact]
        public void WithoutLinkPrintsErrorAndStartsNothing()
        {
            Assert.NotEmpty(Run("").Trim());
            Assert.False(File.Exists(started));
        }
    }
}
