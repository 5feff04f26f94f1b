/*
 * Receives messages from other processes over a named pipe on a background task and passes each
 * one to MainWindow.OnLink. Each pass creates a single-instance, inbound, message-mode pipe, waits
 * for a client, reads until that client closes its end, then disposes the pipe. It pauses three
 * seconds before listening again. Errors are shown in a message box and the loop carries on.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace urVitaLauncher
{
    public class PipeServer
    {
        MainWindow mainWindow;
        public PipeServer(MainWindow mainWindow)
        {
            // The loop runs on a thread-pool task, so the constructor returns at once.
            Task.Factory.StartNew(OnPipe);
            this.mainWindow = mainWindow;
        }

        public void OnPipe()
        {
            WindowToast windowToast = new WindowToast();

            PipeSecurity pipeSecurity = new PipeSecurity();
            // The world SID gives Everyone read/write access, so processes under other accounts
            // can connect.
            PipeAccessRule pipeAccessRule = new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow);
            pipeSecurity.AddAccessRule(pipeAccessRule);

            while (true)
            {
                using (NamedPipeServerStream pipeServer = new NamedPipeServerStream("34A62B26-A9AC-4A52-A54B-A1F27788761B", PipeDirection.In, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 10, 10, pipeSecurity))
                {
                    try
                    {
                        pipeServer.WaitForConnection();

                        using (StreamReader sr = new StreamReader(pipeServer))
                        {
                            // ReadToEnd returns only when the client disconnects, so each
                            // connection carries one message.
                            string rec = sr.ReadToEnd();
                            ConsoleLog.WriteLine("Receive Web Packet : " + rec);
                            mainWindow.OnLink(rec);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);

                    }
                }

                // During this pause no pipe instance exists, so a client trying to connect in that
                // window finds no server.
                Thread.Sleep(3000);
            }
        }

        /// <summary>
        /// Connects as a client to a different pipe name, the listening name with one more
        /// character, and writes a single line. Connect is called without a timeout.
        /// </summary>
        private void SendPipe(string msg)
        {
            using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", "34A62B26-A9AC-4A52-A54B-A1F27788761B2", PipeDirection.Out))
            {
                if (!pipeClient.IsConnected)
                {
                    pipeClient.Connect();
                }

                using (StreamWriter sw = new StreamWriter(pipeClient))
                {
                    sw.WriteLine(msg);
                    sw.Flush();
                }
            }
        }
    }
}
