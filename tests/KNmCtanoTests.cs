using System;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmCtanoBD;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KNmCtanoBD.Tests
{
    /// <summary>
    /// Each test hosts the stand-in application server on a loopback port and reaches it through
    /// KNmCtano, as the COM client does.
    /// </summary>
    public class KNmCtanoTests : IDisposable
    {
        /// <summary>
        /// One fixed port for every test; two hosts cannot listen on it at once, and Eco redirects
        /// the console of the whole process, so the assembly turns off parallel test runs.
        /// </summary>
        private const string Direccion = "net.tcp://127.0.0.1:8531/";
        /// <summary>
        /// Not readonly because Reiniciar swaps in a new host.
        /// </summary>
        private ServiceHost host;
        private readonly KNmCtano kNmCtano = new KNmCtano();

        /// <summary>
        /// Starts the host with the single user admin/clave and points the client at the endpoint
        /// name that Iniciar adds under the base address; it does not log in, so
        /// Faults_ReachTheCallerAsCOMException sees a session that has not logged in.
        /// </summary>
        public KNmCtanoTests()
        {
            host = KNmCtanoWCF.Iniciar(Direccion, new[] { "admin=clave" });
            kNmCtano.Set_Appserver(Direccion, "KNmCtanoWCF");
        }

        /// <summary>
        /// The client is disposed first, then the host is aborted, which drops its channels without
        /// waiting for them to close.
        /// </summary>
        public void Dispose()
        {
            kNmCtano.Dispose();
            host.Abort();
        }

        private int Entrar(string clave, out object datos, out string error)
        {
            return kNmCtano.ProgramLogin(new object[] { "admin", clave }, out datos, out error);
        }

        /// <summary>
        /// Asserts 0 so that a failed login stops the test at its start rather than at a later
        /// call.
        /// </summary>
        private void Entrar()
        {
            object datos;
            string error;
            Assert.Equal(0, Entrar("clave", out datos, out error));
        }

        /// <summary>
        /// The stand-in's console; TrasEjecutar runs once, after the first echo, while the server
        /// is still inside the call.
        /// </summary>
        private class Consola : StringWriter
        {
            /// <summary>
            /// Set by Eco; cleared on the first WriteLine so that it fires only once.
            /// </summary>
            public Action TrasEjecutar;

            public override void WriteLine(string value)
            {
                base.WriteLine(value);
                // Taking the action and clearing the field before running it keeps it from firing
                // again when it prints or when a later attempt of the same call prints another
                // line.
                Action accion = TrasEjecutar;
                TrasEjecutar = null;
                if (accion != null)
                    accion();
            }
        }

        /// <summary>
        /// What the stand-in printed while the call ran: its echo of what it received.
        /// </summary>
        private static string Eco(Action llamada, Action trasEjecutar = null)
        {
            TextWriter anterior = Console.Out;
            StringWriter salida = new Consola { TrasEjecutar = trasEjecutar };
            Console.SetOut(salida);
            try
            {
                llamada();
            }
            finally
            {
                // Restored in finally so that a call that throws does not leave later output
                // captured.
                Console.SetOut(anterior);
            }
            // Trim drops the final newline; several echoes stay separated by newlines, which the
            // reconnect test splits on.
            return salida.ToString().Trim();
        }

        private void Reiniciar(params string[] usuarios)
        {
            // The old host is closed first because the new one listens on the same address;
            // Iniciar also replaces the accepted users, and the client's logged-in session is lost
            // with the old host.
            host.Close();
            host = KNmCtanoWCF.Iniciar(Direccion, usuarios);
        }

        [Fact]
        public void Connect_DisposeClosesTheChannel()
        {
            Entrar();
            // After Dispose the next call is expected to throw a COMException whose message begins
            // with the ObjectDisposedException type name.
            kNmCtano.Dispose();
            object salida;
            COMException e = Assert.Throws<COMException>(() => kNmCtano.Generic(new object[] { "x" }, out salida));
            Assert.StartsWith("System.ObjectDisposedException", e.Message);
        }

        [Fact]
        public void LogIn_GoodAndBadCredentials_AndAServerGoneSinceLastUse()
        {
            object datos;
            string error;
            Assert.Equal(1, Entrar("mala", out datos, out error));
            Assert.Equal("Usuario o clave no válidos", error);
            Assert.Empty((object[])datos);

            // Right password: 0, the user name echoed back in datos, and an empty error.
            Assert.Equal(0, Entrar("clave", out datos, out error));
            Assert.Equal(new object[] { "admin" }, (object[])datos);
            Assert.Equal("", error);

            // With the server gone, login does not throw: it is expected to return 1 with some
            // non-empty error text.
            host.Close();
            Assert.Equal(1, Entrar("clave", out datos, out error));
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void FetchRecords_SendsParams_AndClearsThemOnReturn()
        {
            Entrar();
            int recsOut;
            object parametros = new object[] { "a", 7 };
            object dueno = "dueño";
            Assert.Equal("AS_GetRecords(Empleados, 5, 0, SELECT 1, [a;7], dueño)",
                kNmCtano.AS_GetRecords("Empleados", 5, out recsOut, 0, "SELECT 1", ref parametros, ref dueno));
            Assert.Equal(2, recsOut);
            // After the call the ref Params is expected to hold an empty string, not what was
            // sent.
            Assert.Equal("", parametros);

            // With DBNull params and a null command text the echo shows an empty field where a
            // null would print as null, so the text arrived as an empty string; the params arrived
            // as an array holding one empty string, printed as [] and counted as recsOut 1.
            parametros = DBNull.Value;
            Assert.Equal("AS_GetRecords(Empleados, 5, 0, , [], dueño)",
                kNmCtano.AS_GetRecords("Empleados", 5, out recsOut, 0, null, ref parametros, ref dueno));
            Assert.Equal(1, recsOut);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void ApplyUpdates_ReturnsErrorCount_AndNullAsDBNull()
        {
            Entrar();
            // Starting at -1 makes the later 0 prove that ErrorCount was written back from the
            // server.
            int errores = -1;
            object dueno = "dueño";
            object respuesta = null;
            Assert.Equal("AS_ApplyUpdates(Empleados, delta, 3, dueño)",
                Eco(() => respuesta = kNmCtano.AS_ApplyUpdates("Empleados", "delta", 3, out errores, ref dueno)));
            Assert.Equal(0, errores);
            // The null reply is expected to reach the caller as DBNull.Value, the single shared
            // instance, hence Assert.Same.
            Assert.Same(DBNull.Value, respuesta);
        }

        [Fact]
        public void ProviderNamesAndParams()
        {
            Entrar();
            object dueno = "dueño";
            Assert.Equal("AS_GetProviderNames()", kNmCtano.AS_GetProviderNames());
            Assert.Equal("AS_GetParams(Empleados, dueño)", kNmCtano.AS_GetParams("Empleados", ref dueno));
        }

        [Fact]
        public void DataAndRowRequests_DBNullDataGoesAsEmptyString()
        {
            Entrar();
            object dueno = "dueño";
            Assert.Equal("AS_DataRequest(Empleados, [1;2])", kNmCtano.AS_DataRequest("Empleados", new object[] { 1, 2 }));
            // DBNull data arrives as an array holding one empty string, which the echo prints as
            // [].
            Assert.Equal("AS_DataRequest(Empleados, [])", kNmCtano.AS_DataRequest("Empleados", DBNull.Value));
            Assert.Equal("AS_RowRequest(Empleados, fila, 2, dueño)", kNmCtano.AS_RowRequest("Empleados", "fila", 2, ref dueno));
        }

        [Fact]
        public void ExecuteProviderCommand()
        {
            Entrar();
            object parametros = "p1";
            object dueno = "dueño";
            // AS_Execute returns nothing, so the echo is read from the console.
            Assert.Equal("AS_Execute(Empleados, Recalcular, p1, dueño)",
                Eco(() => kNmCtano.AS_Execute("Empleados", "Recalcular", ref parametros, ref dueno)));
        }

        [Fact]
        public void Generic_DBNullGoesAsEmptyString()
        {
            Entrar();
            object salida;
            Assert.Equal(2, kNmCtano.Generic(new object[] { "CONSULTA", 9 }, out salida));
            Assert.Equal(new object[] { "Generic([CONSULTA;9])" }, (object[])salida);
            Assert.Equal(1, kNmCtano.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "Generic([])" }, (object[])salida);
        }

        [Fact]
        public void ServerDate()
        {
            Entrar();
            Assert.InRange(kNmCtano.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void UpdateExits()
        {
            Entrar();
            // A void operation, so the only evidence is the echo.
            Assert.Equal("ActualizarSalidas(NMPROG01)", Eco(() => kNmCtano.ActualizarSalidas("NMPROG01")));
        }

        [Fact]
        public void LookUpProgramPaths()
        {
            Entrar();
            object salida;
            kNmCtano.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "p", "A", "admin", out salida);
            Assert.Equal(new object[] { "BuscarPathProgramaArreglo([NM01;NM02], p, A, admin)" }, (object[])salida);
        }

        [Fact]
        public void GenerateRMT()
        {
            Entrar();
            int resultado = 0;
            Assert.Equal("GenerarRMT([2026;12])", Eco(() => resultado = kNmCtano.GenerarRMT(new object[] { 2026, 12 })));
            Assert.Equal(2, resultado);
        }

        [Fact]
        public void AssignCompany()
        {
            Entrar();
            // A void operation, so the only evidence is the echo.
            Assert.Equal("AsignaEmpresa([01])", Eco(() => kNmCtano.AsignaEmpresa(new object[] { "01" })));
        }

        [Fact]
        public void RunSql()
        {
            Entrar();
            object salida;
            string error;
            Assert.Equal(1, kNmCtano.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "EjecutarSQL([SELECT 1])" }, (object[])salida);
            Assert.Equal("", error);
        }

        [Fact]
        public void Reconnect_RetriesReads_ButNeverRunsAnUpdateTwice()
        {
            Entrar();
            Reiniciar("admin=clave");
            int recsOut;
            object parametros = DBNull.Value;
            object dueno = "dueño";
            Assert.Equal("AS_GetRecords(Empleados, 5, 0, , [], dueño)",
                kNmCtano.AS_GetRecords("Empleados", 5, out recsOut, 0, "", ref parametros, ref dueno));

            // The server runs the statement and the connection drops before its answer: the
            // statement is not sent again, the caller is told, and the session is already rebuilt.
            Action corte = () => OperationContext.Current.Channel.Abort();
            object salida;
            string error;
            COMException e = null;
            // The action runs on the server thread inside the call, right after its echo, and
            // aborts that call's channel so that no answer comes back; Assert.Single with a
            // predicate requires exactly one captured line to be the echo, so the statement
            // reached the server only once.
            Assert.Single(Eco(() => e = Assert.Throws<COMException>(
                () => kNmCtano.EjecutarSQL(new object[] { "DELETE FROM T" }, out salida, out error)), corte).Split('\n'),
                linea => linea == "EjecutarSQL([DELETE FROM T])");
            // The caller is expected to get this fixed text instead of the lost answer.
            Assert.Contains("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
            int errores;
            // The same holds for AS_ApplyUpdates: one echo, then a COMException.
            Assert.Single(Eco(() => Assert.Throws<COMException>(
                () => kNmCtano.AS_ApplyUpdates("Empleados", "delta", 3, out errores, ref dueno)), corte).Split('\n'),
                linea => linea == "AS_ApplyUpdates(Empleados, delta, 3, dueño)");
            Assert.Equal(1, kNmCtano.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "EjecutarSQL([SELECT 1])" }, (object[])salida);

            // After another restart Generic is expected to fail with the same text instead of
            // succeeding as AS_GetRecords did.
            Reiniciar("admin=clave");
            e = Assert.Throws<COMException>(() => kNmCtano.Generic(new object[] { "x" }, out salida));
            Assert.Contains("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
        }

        [Fact]
        public void Reconnect_ReloginRefused_RaisesTheServerText()
        {
            Entrar();
            Reiniciar("otro=clave");
            int recsOut;
            object parametros = DBNull.Value;
            object dueno = "dueño";
            COMException e = Assert.Throws<COMException>(() => kNmCtano.AS_GetRecords("Empleados", 5, out recsOut, 0, "", ref parametros, ref dueno));
            Assert.Equal("Usuario o clave no válidos", e.Message);
        }

        [Fact]
        public void Faults_ReachTheCallerAsCOMException()
        {
            object salida;
            string error;
            COMException e = Assert.Throws<COMException>(() => kNmCtano.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal("Sesión no iniciada", e.Message);
        }
    }
}
