using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using KSoMasimBD;
using Xunit;

namespace KSoMasimBD.Tests
{
    public class KSoMasimTests
    {
        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ProgramLogin_ReturnsUserOrRefusal()
        {
            int port = FreePort();
            ServiceHost host = AppServer.AppServer.Start(port);
            try
            {
                KSoMasim client = new KSoMasim();
                client.Set_Appserver("127.0.0.1", port.ToString());
                object dataOut;
                string error;

                Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
                Assert.Equal("ana", ((object[])dataOut)[0]);

                Assert.Equal(1, client.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
                Assert.Equal("Usuario requerido", error);
                client.Dispose();
            }
            finally
            {
                host.Abort();
            }
        }
    }
}
