using Newtonsoft.Json;
using System;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace urVitaLauncher.Tests
{
    // The game's side of port 7777. Server's receive routine builds a WPF toast, which Mono can't load.
    public class ServerTests
    {
        static byte[] ReadBytes(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            // Read may return fewer bytes than asked for, so this loops; a return of 0 means the
            // peer closed and fails the test.
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                Assert.NotEqual(0, n);
                read += n;
            }
            return buffer;
        }

        static LauncherMsg Receive(TcpClient game)
        {
            NetworkStream stream = game.GetStream();
            // Each message is a 4-byte length in BitConverter's byte order, followed by that many
            // bytes of UTF-8 JSON.
            int size = BitConverter.ToInt32(ReadBytes(stream, 4), 0);
            return JsonConvert.DeserializeObject<LauncherMsg>(Encoding.UTF8.GetString(ReadBytes(stream, size)));
        }

        [Fact]
        public void SendsPacketToGameAndSessionUseToSecond()
        {
            var server = new Server();
            server.On();
            try
            {
                // A 5-second receive timeout turns a missing message into an exception instead of
                // a hang.
                using (var game = new TcpClient("127.0.0.1", 7777) { ReceiveTimeout = 5000 })
                using (var second = new TcpClient("127.0.0.1", 7777) { ReceiveTimeout = 5000 })
                {
                    Assert.Equal(LauncherMsgType.SessionUse, Receive(second).Type);

                    server.PacketEnqueue(new LauncherMsg { Type = LauncherMsgType.Mode, content = "urVitaLauncher://play" });
                    LauncherMsg msg = Receive(game);
                    Assert.Equal(LauncherMsgType.Mode, msg.Type);
                    Assert.Equal("urVitaLauncher://play", msg.content);

                    server.Off();
                    // A read of 0 bytes shows that Off closed the game's connection.
                    Assert.Equal(0, game.GetStream().Read(new byte[1], 0, 1));
                }
            }
            finally
            {
                server.Off();
            }
        }

        [Fact]
        public void RefusesPeerAtAnotherAddress()
        {
            var server = new Server();
            server.On();
            try
            {
                // 127.0.0.2 is this machine too, but not the loopback address the local game uses.
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.2", 7777).Dispose());
            }
            finally
            {
                server.Off();
            }
        }
    }
}
