using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using ProgramServer;
using Xunit;

namespace ProgramAccess.Tests
{
    public class AppServerProxyTests : IDisposable
    {
        private readonly int port;
        private ServiceHost host;
        private readonly AppServerProxy proxy = new AppServerProxy();

        public AppServerProxyTests()
        {
            // Port 0 lets the system pick a free port; stopping the listener frees it for the
            // ServiceHost.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = ProgramService.Start(port);
            proxy.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            proxy.Dispose();
            host.Abort();
        }

        private void Login()
        {
            object dataOut;
            string error;
            // The server accepts a login whose first item is a non-empty string.
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
        }

        private void RestartServer()
        {
            host.Abort();
            host = ProgramService.Start(port);
        }

        [Fact]
        public void ProgramLogin_ReturnsTheServersAnswer()
        {
            object dataOut;
            string error;
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana", "clave" }, dataOut);

            // An empty user gets 1 and "Usuario requerido" from the server, passed through
            // unchanged by the proxy.
            Assert.Equal(1, proxy.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Equal("Usuario requerido", error);
        }

        [Fact]
        public void AppServerReads_SendNullsAsEmptyValues()
        {
            Login();
            IAppServer server = proxy;
            object parameters = DBNull.Value, ownerData = null;
            int recsOut;

            // Nothing is stored for Clientes in a fresh session, so the first item is null; a null
            // CommandText arrives as "" and DBNull.Value Params as { "" }.
            Assert.Equal(new object[] { null, "", new object[] { "" } },
                server.AS_GetRecords("Clientes", 5, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(5, recsOut);
            // The ref Params comes back as "", not as the array the server received.
            Assert.Equal("", parameters);
            Assert.Equal(new object[] { "" }, server.AS_DataRequest("Clientes", DBNull.Value));
            Assert.Equal(new object[] { 7 }, server.AS_RowRequest("Clientes", new object[] { 7 }, 0, ref ownerData));
            // The server's null comes back as null here, whereas AS_ApplyUpdates below turns its
            // null return into DBNull.Value.
            Assert.Null(server.AS_GetParams("Clientes", ref ownerData));
            Assert.Equal("", server.AS_GetProviderNames());
        }

        [Fact]
        public void AppServerWrites_AreReadBack()
        {
            Login();
            IAppServer server = proxy;
            object parameters = new object[] { 1 }, ownerData = null;
            int count;

            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("Clientes", new object[] { 1, "Ana" }, -1, out count, ref ownerData));
            Assert.Equal(0, count);
            // The Delta just applied is stored under Clientes and returned as the first item.
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, "SELECT", new object[] { 1 } },
                server.AS_GetRecords("Clientes", -1, out count, 0, "SELECT", ref parameters, ref ownerData));
            Assert.Equal("", parameters);
            Assert.Equal("Clientes", server.AS_GetProviderNames());

            parameters = new object[] { "Ana" };
            // The server stores Params under the provider and sets OwnerData to the command text,
            // which the proxy copies back through the ref argument.
            server.AS_Execute("Clientes", "UPDATE", ref parameters, ref ownerData);
            Assert.Equal("UPDATE", ownerData);
            Assert.Equal(new object[] { "Ana" }, server.AS_GetParams("Clientes", ref ownerData));
        }

        [Fact]
        public void Generic_SendsNullAsEmptyValue()
        {
            Login();
            object dataOut;
            // DBNull.Value is sent as { "" }, so the server counts one item.
            Assert.Equal(1, proxy.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersTime()
        {
            Login();
            DateTime before = DateTime.Now;
            // Client and server share a machine, so the server's DateTime.Now falls between the
            // two local readings.
            Assert.InRange(proxy.BuscarFechaServidor(), before, DateTime.Now);
        }

        [Fact]
        public void ProgramCalls_ReachTheServer()
        {
            // Before Login the server faults with "Sesión no iniciada", which the proxy raises as
            // COMException.
            Assert.Throws<COMException>(() => proxy.AsignaEmpresa(new object[] { 1 }));
            Assert.Throws<COMException>(() => proxy.ActualizarSalidas("PROG01"));
            Login();
            proxy.AsignaEmpresa(new object[] { 1 });
            proxy.ActualizarSalidas("PROG01");
            Assert.Equal(2, proxy.GenerarRMT(new object[] { "RMT", 1 }));

            object dataOut;
            string error;
            proxy.BuscarPathProgramaArreglo(new object[] { "PROG01" }, "p", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "PROG01", "p", "A", "ana" }, dataOut);
            Assert.Equal(0, proxy.EjecutarSQL(new object[] { "SELECT" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT" }, dataOut);
        }

        [Fact]
        public void ServerFault_ReachesTheCallerAsCOMException()
        {
            object parameters = DBNull.Value, ownerData = null;
            int recsOut;
            COMException error = Assert.Throws<COMException>(() =>
                ((IAppServer)proxy).AS_GetRecords("Clientes", 1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal("Sesión no iniciada", error.Message);
        }

        [Fact]
        public void DroppedConnection_IsRebuiltWithTheLastLogin()
        {
            Login();
            RestartServer();
            object parameters = DBNull.Value, ownerData = null;
            int recsOut;
            // The new session starts logged out, so this read succeeds only if the proxy
            // reconnected and replayed the last ProgramLogin first.
            Assert.Equal(new object[] { null, "", new object[] { "" } },
                ((IAppServer)proxy).AS_GetRecords("Clientes", 1, out recsOut, 0, "", ref parameters, ref ownerData));
        }

        [Fact]
        public void TimedOutWrites_AreNotSentAgain()
        {
            const string inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
            Login();
            RestartServer();
            object ownerData = null;
            int errorCount;
            // The restarted server would accept this write after a replayed login, so the
            // exception comes from the proxy: AS_ApplyUpdates is not sent again after the drop but
            // fails with the inactivity message.
            Assert.EndsWith(inactivity, Assert.Throws<COMException>(() =>
                proxy.AS_ApplyUpdates("Clientes", new object[] { 1 }, -1, out errorCount, ref ownerData)).Message);

            proxy.Set_Appserver("localhost", port.ToString());
            Login();
            RestartServer();
            object dataOut;
            string error;
            // EjecutarSQL fails the same way after a drop.
            Assert.EndsWith(inactivity, Assert.Throws<COMException>(() =>
                proxy.EjecutarSQL(new object[] { "UPDATE" }, out dataOut, out error)).Message);
        }

        [Fact]
        public void DroppedConnection_RaisesARefusedReplayedLogin()
        {
            object dataOut;
            string error;
            // The refused login's result is ignored, but the proxy keeps its arguments, replays
            // them after the restart and raises the refusal text from the read.
            proxy.ProgramLogin(new object[] { "" }, out dataOut, out error);
            RestartServer();
            object parameters = DBNull.Value, ownerData = null;
            int recsOut;
            Assert.Equal("Usuario requerido", Assert.Throws<COMException>(() =>
                ((IAppServer)proxy).AS_GetRecords("Clientes", 1, out recsOut, 0, "", ref parameters, ref ownerData)).Message);
        }
    }
}
