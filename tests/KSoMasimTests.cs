using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KSoMasimBD;
using KSoMasimBD.ServiceReference;
using Xunit;

namespace KSoMasimBD.Tests
{
    /// <summary>
    /// Each test runs KSoMasim as a caller does against the stand-in application server hosted here.
    /// </summary>
    public class KSoMasimTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own port, host and
        /// client.
        /// </summary>
        readonly int port = FreePort();
        readonly KSoMasim client = new KSoMasim();
        ServiceHost host;
        object dataOut;
        string error;
        object ownerData = "";

        public KSoMasimTests()
        {
            host = AppServer.AppServer.Start(port);
            client.Set_Appserver("127.0.0.1", port.ToString());
        }

        public void Dispose()
        {
            client.Dispose();
            // Abort closes the host at once without waiting for open sessions, so teardown does
            // not block on a client channel left open.
            host.Abort();
        }

        static int FreePort()
        {
            // Port 0 lets the OS choose an unused port; stopping the listener releases it for the
            // host to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Matches whole lines exactly. The lock is needed because the service appends to the same
        /// list from WCF threads.
        /// </summary>
        static int Calls(string line)
        {
            lock (AppServer.AppServer.Calls)
                return AppServer.AppServer.Calls.Count(call => call == line);
        }

        void Login(string user = "ana")
        {
            Assert.Equal(0, client.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error));
        }

        [Fact]
        public void ProgramLogin_ReturnsUserOrRefusal()
        {
            Login();
            // The server answers {user, session}, so item 0 echoes the name sent.
            Assert.Equal("ana", ((object[])dataOut)[0]);

            // An empty first item is refused with 1 and "Usuario requerido" before any user is
            // stored.
            Assert.Equal(1, client.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Equal("Usuario requerido", error);
        }

        [Fact]
        public void ProviderData_IsStoredAndReadBack()
        {
            Login();
            byte[] packet = { 1, 2, 3 };
            int errorCount;
            // The server stores the packet under "clientes" and returns null, which the test
            // expects to reach the caller as DBNull.Value.
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("clientes", packet, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            // Contains rather than equality, since providers stored by other tests remain in the
            // static dictionary.
            Assert.Contains("clientes", ((string)client.AS_GetProviderNames()).Split(','));

            // Params is sent once as a string and once as DBNull.Value; both times the packet
            // stored above, RecsOut 1 and a Params of "" are expected back.
            foreach (object sent in new object[] { "filtro", DBNull.Value })
            {
                object parameters = sent;
                int recsOut;
                Assert.Equal(packet, client.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData));
                Assert.Equal(1, recsOut);
                Assert.Equal("", parameters);
            }
        }

        [Fact]
        public void ProviderCommands_Answer()
        {
            Login();
            object parameters = "";
            // AS_Execute stores the command text per provider and AS_GetParams reads it back, so
            // this call must come first.
            client.AS_Execute("ordenes", "select * from ordenes", ref parameters, ref ownerData);
            Assert.Equal("select * from ordenes", client.AS_GetParams("ordenes", ref ownerData));
            // The server returns the length of Data; DBNull.Value is expected to arrive as a
            // one-item array, giving 1.
            Assert.Equal(1, client.AS_DataRequest("ordenes", DBNull.Value));
            Assert.Equal("fila", client.AS_RowRequest("ordenes", "fila", 0, ref ownerData));
        }

        [Fact]
        public void Generic_ReturnsItemsSent()
        {
            Login();
            Assert.Equal(2, client.Generic(new object[] { "a", "b" }, out dataOut));
            Assert.Equal(new object[] { "a", "b" }, dataOut);
            // As with AS_DataRequest, DBNull.Value is expected to arrive as one item, so the
            // server's length answer is 1.
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerTime()
        {
            Login();
            // The server reads DateTime.Now on this same machine, so a minute either way covers
            // call time.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void CompanyCalls_UseTheCompany()
        {
            Login();
            // The company is a per-session field, so it must be set on this session first. Each
            // path is company + "/" + code + " " + params, e.g. EMP7, P1 and x give "EMP7/P1 x".
            client.AsignaEmpresa(new object[] { "EMP7" });
            client.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "x", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "EMP7/P1 x", "EMP7/P2 x" }, dataOut);

            client.ActualizarSalidas("P9");
            // ActualizarSalidas returns nothing, so the log line is the only proof it arrived.
            Assert.Equal(1, Calls("ActualizarSalidas(P9)"));
            Assert.Equal(3, client.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void Sql_AnswersOrRefusesEmpty()
        {
            Login();
            // EjecutarSQL echoes the data with 0; an empty first item gives 1 and the message.
            Assert.Equal(0, client.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1" }, dataOut);
            Assert.Equal(1, client.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("SQL requerido", error);

            // The answer is the array length (2) when the SQL is non-empty; empty SQL gives 1
            // whatever the array holds.
            Assert.Equal(2, client.EjecutarConsulta("select 1", new object[] { "a", "b" }, 0, out error));
            Assert.Equal(1, client.EjecutarConsulta("", new object[] { "a" }, 0, out error));
            Assert.Equal("SQL requerido", error);
        }

        [Fact]
        public void EnviarCorreo_AnswersOrRefusesEmpty()
        {
            Login();
            Assert.Equal(0, client.EnviarCorreo(new object[] { "ana@example.com" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana@example.com" }, dataOut);
            Assert.Equal(1, client.EnviarCorreo(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Destinatario requerido", error);
        }

        [Fact]
        public void ServerFault_ReachesCallerAsComException()
        {
            Login();
            object parameters = "";
            int recsOut;
            // The server throws FaultException for an unknown provider; the caller is expected to
            // see a COMException.
            Assert.Throws<COMException>(() => client.AS_GetRecords("desconocido", -1, out recsOut, 0, "", ref parameters, ref ownerData));
        }

        [Fact]
        public void LostServer_IsReconnectedAndLoggedInAgain()
        {
            // The unique user name keeps the login count checked below to this test alone.
            Login("reconecta");
            int errorCount;
            client.AS_ApplyUpdates("reconexion", new byte[] { 9 }, 0, out errorCount, ref ownerData);
            // Aborting drops the session; the new host on the same port still sees the packet
            // because the dictionary is static.
            host.Abort();
            host = AppServer.AppServer.Start(port);

            object parameters = "";
            int recsOut;
            Assert.Equal(new byte[] { 9 }, client.AS_GetRecords("reconexion", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            // One login is the test's own; the second must be sent by the client itself after the
            // restart, with the same arguments.
            Assert.Equal(2, Calls("ProgramLogin({reconecta, clave})"));
        }

        /// <summary>
        /// The stand-in, answering AS_ApplyUpdates and EjecutarSQL after the work is done and a
        /// caller with a one-second timeout has given up.
        /// </summary>
        public class LateAppServer : AppServer.AppServer, IKSoMasimWCF
        {
            /// <summary>
            /// Re-declaring IKSoMasimWCF makes C# map the contract operations to these new methods,
            /// so the host calls them. The base work is done first, then the two-second sleep
            /// outlasts the one-second timeout.
            /// </summary>
            public new object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
            {
                object result = base.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                Thread.Sleep(2000);
                return result;
            }

            public new int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
            {
                int result = base.EjecutarSQL(pDataIN, out pDataOUT, out pStError);
                Thread.Sleep(2000);
                return result;
            }
        }

        void ShortenTimeout()
        {
            // Reads the private field com by reflection, so renaming that field breaks these
            // tests. The timeout applies only to the channel object read at that moment, hence the
            // second call.
            object channel = typeof(KSoMasim).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            ((IContextChannel)channel).OperationTimeout = TimeSpan.FromSeconds(1);
        }

        [Fact]
        public void Timeout_AfterServerDidTheWork_IsNotSentAgain()
        {
            // The host is replaced by LateAppServer on the same port, and Set_Appserver is called
            // again for the new host.
            host.Abort();
            host = AppServer.AppServer.Start(port, typeof(LateAppServer));
            client.Set_Appserver("127.0.0.1", port.ToString());
            Login();
            int errorCount;
            ShortenTimeout();
            Assert.Throws<COMException>(() => client.AS_ApplyUpdates("lento", new byte[] { 5 }, 0, out errorCount, ref ownerData));
            // Exactly one logged call shows the client did not resend after the timeout. The line
            // ends in ", )" because OwnerData "" prints as empty.
            Assert.Equal(1, Calls("AS_ApplyUpdates(lento, byte[1], 0, )"));

            ShortenTimeout();
            Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "update lento" }, out dataOut, out error));
            Assert.Equal(1, Calls("EjecutarSQL({update lento})"));
        }

        [Fact]
        public void ProgramLogin_WithServerGone_ReturnsMessage()
        {
            Login();
            host.Abort();
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            // With the server gone, ProgramLogin is expected to return 0 with dataOut 0 and a
            // message in error, rather than throwing.
            Assert.Equal(0, dataOut);
            Assert.False(string.IsNullOrEmpty(error));
        }
    }
}
