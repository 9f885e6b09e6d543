/*
 * Tests the update check over HTTP on a loopback port. One test runs it against a local server
 * that answers version 2.5. The other checks that no listening server, and a body that is not
 * JSON, each give null.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using WNMPLight.Stubs;
using Xunit;

namespace WNMPLight.Tests
{
    [Collection("Wnmp")]
    public class UpdateTests
    {
        /// <summary>
        /// Binding to port 0 lets the system pick a free port, which is released at once so the
        /// server can take it.
        /// </summary>
        static string FreeAddress()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return "http://127.0.0.1:" + port + "/wnmpAPI/";
        }

        [Fact]
        public async Task CheckUpdatesOnlineReadsTheServersAnswer()
        {
            // Conf.UpdateServer is shared state, so each test sets its own address before calling
            // CheckUpdatesOnline.
            Conf.UpdateServer = FreeAddress();
            using (new UpdateServer(Conf.UpdateServer, 2.5, "http://localhost/WNMPLight-2.5.zip"))
            {
                ServerUpdate update = Conf.ReadServerUpdate(await Conf.CheckUpdatesOnline());
                Assert.Equal(2.5, update.Version);
                Assert.Equal("http://localhost/WNMPLight-2.5.zip", update.Url);
            }
        }

        [Fact]
        public async Task NoServerOrNonJsonAnswerGivesNull()
        {
            Conf.UpdateServer = FreeAddress();
            Assert.Null(await Conf.CheckUpdatesOnline());
            Assert.Null(Conf.ReadServerUpdate("<html>Not found</html>"));
        }
    }
}
