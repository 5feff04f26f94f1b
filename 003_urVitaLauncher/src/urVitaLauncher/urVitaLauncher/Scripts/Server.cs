/*
 * Local TCP endpoint on loopback port 7777 that serves one client at a time and exchanges JSON
 * messages, each framed by a 4-byte length prefix. On starts the listener and an accept loop. The
 * first client gets a background receive task; a client that connects while one is active is sent
 * SessionUse instead. The receive task reads framed LauncherMsg objects and shows Notice messages
 * as toasts that send the notice back when clicked. Off stops the listener and closes the client.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows;

namespace urVitaLauncher
{
    public class Server
    {
        TcpClient client;
        TcpListener server;
        System.Threading.Tasks.Task receiveTask;

        /// <summary>
        /// Holds a single pending outgoing message. A newer PacketEnqueue replaces it, and it is
        /// cleared once sent or when the client leaves.
        /// </summary>
        LauncherMsg ArgsPacket;

        /// <summary>
        /// Sends at once when a client is connected. Otherwise the message waits for the receive
        /// loop to send it.
        /// </summary>
        public void PacketEnqueue(LauncherMsg launcherMsg)
        {
            ArgsPacket = launcherMsg;
            if (IsConnected(client) && ArgsPacket != null)
            {
                Send(client, ArgsPacket);
                ArgsPacket = null;
            }
        }

        public void On()
        {
            OpenServer();
        }

        /// <summary>
        /// Stops accepting and closes the current client. The receive task is disposed only if it
        /// has already finished, but the reference is cleared either way.
        /// </summary>
        public void Off()
        {
            if (server != null)
            {
                server.Stop();
                server = null;
            }
            if (IsConnected(client))
            {
                client.Close();
                client = null;
            }
            if (receiveTask != null && receiveTask.IsCompleted)
            {
                receiveTask.Dispose();
            }
            receiveTask = null;
        }

        /// <summary>
        /// A failure to start the listener, such as the port already being in use, is only logged
        /// to the console.
        /// </summary>
        private void OpenServer()
        {
            try
            {
                const int PORT = 7777;
                server = new TcpListener(IPAddress.Loopback, PORT);
                server.Start();

                StartListening();
                ConsoleLog.WriteLine($"Server Port:{PORT} - START.");
            }
            catch (System.Exception e)
            {
                ConsoleLog.WriteLine("Socket error: " + e.Message);
            }
        }

        /// <summary>
        /// Each accept callback re-arms the accept by calling StartListening again. The chain ends
        /// only when an exception is thrown, for example once the listener has been stopped.
        /// </summary>
        private void StartListening()
        {
            server.BeginAcceptTcpClient(new AsyncCallback((ar) =>
            {
                try
                {
                    TcpListener listener = (TcpListener)ar.AsyncState;

                    if (!IsConnected(client))
                    {
                        ConsoleLog.WriteLine("Client Connect");
                        client = listener.EndAcceptTcpClient(ar);

                        receiveTask = new System.Threading.Tasks.Task(() => ReceiveTaskRoutine(client));
                        receiveTask.Start();
                    }
                    else
                    {
                        // A second client is told the session is in use, and its connection is not
                        // kept.
                        LauncherMsg launcherMsg = new LauncherMsg();
                        launcherMsg.Type = LauncherMsgType.SessionUse;
                        Send(listener.EndAcceptTcpClient(ar), launcherMsg);
                    }

                    StartListening();
                }
                catch { }
            }), server);
        }

        /// <summary>
        /// Static buffers for the header and the body. The body buffer grows to the largest message
        /// size seen and never shrinks.
        /// </summary>
        static byte[] headArray = new byte[4];
        static byte[] byteArray = new byte[256];
        /// <summary>
        /// Loops until the client disconnects. Any pending message is sent at the top of each pass,
        /// then the header Read blocks until the client sends data.
        /// </summary>
        private void ReceiveTaskRoutine(TcpClient c)
        {
            WindowToast windowToast = new WindowToast();

            while (true)
            {
                if (!IsConnected(c))
                {
                    c.Close();
                    ArgsPacket = null;
                    ConsoleLog.WriteLine("Client Exit");
                    break;
                }
                if (ArgsPacket != null)
                {
                    Send(c, ArgsPacket);
                    ArgsPacket = null;
                }

                try
                {
                    int readByte;
                    if ((readByte = c.GetStream().Read(headArray, 0, headArray.Length)) != 0)
                    {
                        // The body length comes from the 4 header bytes. On a little-endian
                        // machine, bytes 2A 00 00 00 give 42. The body is then read in pieces
                        // until 42 bytes have arrived or the stream ends.
                        int readSize = BitConverter.ToInt32(headArray, 0);
                        if (byteArray.Length < readSize)
                        {
                            byteArray = new byte[readSize];
                        }

                        int byteCount = 0;
                        try
                        {
                            while (byteCount < readSize)
                            {
                                if ((readByte = c.GetStream().Read(byteArray, byteCount, readSize - byteCount)) != 0)
                                {
                                    byteCount += readByte;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            ConsoleLog.WriteLine("수신오류 : " + e.Message);
                        }

                        string msg = Encoding.UTF8.GetString(byteArray, 0, readSize);
                        LauncherMsg notice = JsonConvert.DeserializeObject<LauncherMsg>(msg);



                        // 알림 ToastNotification
                        if (notice.Type == LauncherMsgType.Notice)
                        {
                            // Notice content is expected as "title:text". The first
                            // colon-separated part becomes the toast title and the second becomes
                            // its body.
                            string[] titleText = notice.content.Split(':');
                            windowToast.PushToast(titleText[0], titleText[1], () =>
                            {
                                Send(c, notice);
                            });
                        }
                        ConsoleLog.WriteLine($"[Read] Size - {readSize}\n{notice}");
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Writes the frame as the UTF-8 byte length in 4 bytes from BitConverter, followed by the
        /// indented JSON. On a little-endian machine a 100-byte payload is preceded by 64 00 00 00.
        /// Errors are swallowed.
        /// </summary>
        private void Send(TcpClient c, object obj)
        {
            try
            {
                NetworkStream networkStream = c.GetStream();
                string serializedString = JsonConvert.SerializeObject(obj, Formatting.Indented);
                byte[] serializedByteString = Encoding.UTF8.GetBytes(serializedString);
                byte[] serializedData = BitConverter.GetBytes(serializedByteString.Length);
                networkStream.Write(serializedData, 0, 4);                                  // Head
                networkStream.Write(serializedByteString, 0, serializedByteString.Length); // Write
                ConsoleLog.WriteLine($"[Send] Size - {BitConverter.ToInt32(serializedData, 0)}\n{serializedString}");
            }
            catch { }
        }

        /// <summary>
        /// The Connected flag alone can be stale. A socket that polls readable but yields zero
        /// bytes on Peek means the peer has closed. Returns false on null or on any exception.
        /// </summary>
        private bool IsConnected(TcpClient c)
        {
            try
            {
                if (c != null && c.Client != null && c.Client.Connected)
                {
                    // Poll<읽기> , Poll<쓰기>, Poll<오류>
                    if (c.Client.Poll(0, SelectMode.SelectRead))
                    {
                        return c.Client.Receive(new byte[1], SocketFlags.Peek) != 0;
                    }

                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
