/*
 * Checks IP_Port's merge, its copy and its value equality.
 */
using Xunit;

namespace urVitaLauncher.Tests
{
    public class IPPortTests
    {
        static IP_Port Sample()
        {
            return new IP_Port { _LS_ip = "ls.test", _LS_port = 1000, _WS_ip = "ws.test", _WS_port = 2000 };
        }

        [Fact]
        public void SetIpPortKeepsEmptyAndZeroFields()
        {
            IP_Port ip = Sample();
            // An empty string or a zero port in the argument keeps the current value; anything
            // else overwrites it.
            ip.SetIpPort(new IP_Port { _LS_ip = "", _LS_port = 1001, _WS_ip = "ws2.test", _WS_port = 0 });
            Assert.Equal("ls.test", ip._LS_ip);
            Assert.Equal(1001, ip._LS_port);
            Assert.Equal("ws2.test", ip._WS_ip);
            Assert.Equal(2000, ip._WS_port);
        }

        [Fact]
        public void CopyEqualsOriginal()
        {
            IP_Port ip = Sample();
            IP_Port copy = ip.CopyTo();
            // The copy is a separate object that compares equal, and changing one port breaks the
            // equality.
            Assert.NotSame(ip, copy);
            Assert.True(copy.Equals(ip));
            copy._WS_port = 2001;
            Assert.False(copy.Equals(ip));
        }
    }
}
