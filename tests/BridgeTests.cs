// Drives AppServerBridge as its COM client does, against the stand-in server of stubs/AppServer under Mono.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Xunit;

namespace KactusComBridge.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own server process,
    /// database and bridge, and Dispose kills that process afterwards.
    /// </summary>
    public class BridgeTests : IDisposable
    {
        /// <summary>
        /// The port is chosen once per instance and reused on every restart, so the address given
        /// to the bridge stays valid.
        /// </summary>
        readonly int port = FreePort();
        readonly AppServerBridge bridge = new AppServerBridge();
        Process server;

        public BridgeTests()
        {
            Start("secreto");
            bridge.Set_Appserver("localhost:" + port, "KNmRLiSSWCF");
        }

        public void Dispose()
        {
            bridge.Dispose();
            Stop();
        }

        /// <summary>
        /// Binding to port 0 makes the system pick a free port; the listener is stopped at once so
        /// the server process can bind that port.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        /// <summary>
        /// Climbs up from the test output folder to the first folder containing stubs, then runs
        /// the built server under mono with the port, user ana and the given password.
        /// </summary>
        void Start(string password)
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            var exe = Path.Combine(dir.FullName, "stubs/AppServer/bin/Debug/net48/AppServer.exe");
            server = Process.Start(new ProcessStartInfo("mono", exe + " " + port + " ana " + password) { RedirectStandardOutput = true });
            // The server prints one line only after its host is open, so reading it blocks until
            // the endpoint is listening.
            server.StandardOutput.ReadLine();
        }

        /// <summary>
        /// Waiting for the exit after Kill frees the port before Start binds it again.
        /// </summary>
        void Stop()
        {
            server.Kill();
            server.WaitForExit();
        }

        int Login(string password, out object data, out string error)
        {
            return bridge.ProgramLogin(new object[] { "ana", password }, out data, out error);
        }

        /// <summary>
        /// Fails the test with the server's error text when the call returns a negative count, and
        /// returns the rows as an array.
        /// </summary>
        object[] Sql(params object[] input)
        {
            Assert.True(bridge.EjecutarSQL(input, out object rows, out string error) >= 0, error);
            return (object[])rows;
        }

        [Fact]
        public void ProgramLogin_AcceptsRefusesAndReportsNoServer()
        {
            Assert.Equal(0, Login("secreto", out object data, out string error));
            Assert.Equal(new object[] { "ana" }, data);

            Assert.Equal(1, Login("otra", out data, out error));
            Assert.Equal("Usuario o clave incorrectos", error);

            // With the server stopped, the login still returns 0, but data is 0 and error holds a
            // message, so a missing server shows up only through those two values; the server is
            // started again afterwards so Dispose has a process to stop.
            Stop();
            bridge.Set_Appserver("localhost:" + port, "KNmRLiSSWCF");
            Assert.Equal(0, Login("secreto", out data, out error));
            Assert.Equal(0, data);
            Assert.NotEmpty(error);
            Start("secreto");
        }

        [Fact]
        public void Providers_ReadRowsColumnsAndNames()
        {
            Login("secreto", out _, out _);
            Sql("CREATE TABLE Clientes (Codigo INTEGER, Nombre TEXT)");
            Sql("INSERT INTO Clientes VALUES (@p1, @p2), (@p3, @p4)", 1, "Ana", 2, "Luis");
            object owner = null;

            // Salidas comes first because the server creates it at startup, before the test
            // creates Clientes.
            Assert.Equal("Salidas,Clientes", bridge.AS_GetProviderNames());
            Assert.Equal(new object[] { "Codigo", "Nombre" }, bridge.AS_GetParams("Clientes", ref owner));

            object parameters = DBNull.Value;
            // A count of 1 keeps only the first row, and SQLite integers come back as long, hence
            // 1L.
            var rows = (object[])bridge.AS_GetRecords("Clientes", 1, out int recs, 0, null, ref parameters, ref owner);
            Assert.Equal(1, recs);
            Assert.Equal(new object[] { 1L, "Ana" }, rows[0]);

            // A single value, not wrapped in an array, is bound as @p1.
            parameters = 2L;
            rows = (object[])bridge.AS_GetRecords("Clientes", -1, out recs, 0, "SELECT Nombre FROM Clientes WHERE Codigo = @p1", ref parameters, ref owner);
            Assert.Equal(new object[] { "Luis" }, rows[0]);
            parameters = new object[] { 1L, "Luis" };
            rows = (object[])bridge.AS_GetRecords("Clientes", -1, out recs, 0, "SELECT * FROM Clientes WHERE Codigo = @p1 OR Nombre = @p2", ref parameters, ref owner);
            Assert.Equal(2, recs);
            // After a call with command text, the bridge hands back Params as an empty string.
            Assert.Equal("", parameters);

            // The row is looked up by the table's first column, Codigo, so 2L finds Luis.
            Assert.Equal(new object[] { 2L, "Luis" }, bridge.AS_RowRequest("Clientes", 2L, 0, ref owner));
            Assert.Equal("Clientes: ", bridge.AS_DataRequest("Clientes", DBNull.Value));
        }

        [Fact]
        public void Providers_WriteRowsAndCommands()
        {
            Login("secreto", out _, out _);
            Sql("CREATE TABLE Clientes (Codigo INTEGER, Nombre TEXT)");
            object owner = null;

            // The server reports no errors, and the bridge hands that back to the COM caller as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("Clientes", new object[] { new object[] { 1L, "Ana" } }, -1, out int errors, ref owner));
            Assert.Equal(0, errors);

            object parameters = new object[] { "Eva", 1L };
            bridge.AS_Execute("Clientes", "UPDATE Clientes SET Nombre = @p1 WHERE Codigo = @p2", ref parameters, ref owner);
            // The server replaces Params with the number of rows the UPDATE changed.
            Assert.Equal(1, parameters);
            Assert.Equal(new object[] { 1L, "Eva" }, Sql("SELECT * FROM Clientes")[0]);
        }

        [Fact]
        public void LibraryCalls_ReachTheServer()
        {
            Login("secreto", out _, out _);

            bridge.AsignaEmpresa(new object[] { "01" });
            // DBNull.Value reaches the server as one empty string, so the count is 1 and the
            // output is user, company and then that string.
            Assert.Equal(1, bridge.Generic(DBNull.Value, out object data));
            Assert.Equal(new object[] { "ana", "01", "" }, data);

            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            bridge.ActualizarSalidas("NM001");
            // The second column of Salidas holds the signed-in user.
            Assert.Equal("ana", ((object[])Sql("SELECT * FROM Salidas WHERE Programa = @p1", "NM001")[0])[1]);

            bridge.BuscarPathProgramaArreglo(new object[] { "NM001" }, "p", "A", "ana", out data);
            Assert.Equal(new object[] { "A/ana/NM001?p" }, data);
            Assert.Equal(2, bridge.GenerarRMT(new object[] { "a", "b" }));

            // A failing statement gives -1 and the SQLite message instead of an exception.
            Assert.Equal(-1, bridge.EjecutarSQL(new object[] { "SELECT * FROM Nada" }, out _, out string error));
            Assert.Contains("Nada", error);
        }

        [Fact]
        public void ServerFault_ArrivesAsComException()
        {
            // Without a login the server sends a fault, and it reaches the caller as a
            // COMException carrying the fault's text.
            var e = Assert.Throws<COMException>(() => bridge.AS_GetProviderNames());
            Assert.Equal("Sesión no iniciada", e.Message);
        }

        [Fact]
        public void LostSession_RetriesSignInOrReportsIt()
        {
            Login("secreto", out _, out _);
            // The restarted server has lost the session, so the first call fails with a message
            // about inactivity; the following read succeeds on the fresh server, which requires a
            // login, so the bridge has signed in again.
            Stop();
            Start("secreto");
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => bridge.Generic(DBNull.Value, out _)).Message);
            object parameters = DBNull.Value, owner = null;
            Assert.Empty((object[])bridge.AS_GetRecords("Salidas", -1, out _, 0, null, ref parameters, ref owner));

            Stop();
            // Under a new password the repeated sign-in is refused, and the login message arrives
            // as a COMException.
            Start("nueva");
            var e = Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _));
            Assert.Equal("Usuario o clave incorrectos", e.Message);
        }

        [Fact]
        public void Dispose_AbortsAFaultedChannel()
        {
            // After the channel has failed twice, Dispose must return without throwing; the test
            // class's own Dispose then calls it a second time.
            Login("secreto", out _, out _);
            Stop();
            Start("secreto");
            Assert.Throws<COMException>(() => bridge.Generic(DBNull.Value, out _));
            Assert.Throws<COMException>(() => bridge.Generic(DBNull.Value, out _));
            bridge.Dispose();
        }
    }
}
