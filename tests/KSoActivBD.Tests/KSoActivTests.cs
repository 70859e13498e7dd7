/*
 * Tests KSoActiv against an in-process ServidorKSoActiv host that listens over net.tcp on a free
 * loopback port. SesionFixture opens the host, sets the server and logs in once, and xUnit shares
 * that session with every test in KSoActivTests. The tests check login codes and messages, a login
 * timeout against a slower host, the IAppServer round trip, the other Kactus calls, server faults
 * arriving as COMException, and calls made after Dispose.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KSoActivBD;
using KSoActivBD.ServiceReference;
using KSoActivServer;
using Midas;
using Xunit;

namespace KSoActivBD.Tests
{
    // Abre el servidor sustituto y una sesion de KSoActiv como la abre el cliente Delphi: Set_Appserver y ProgramLogin.
    // Las pruebas comparten la sesion: el listener net.tcp de Mono puede perder una conexion que llega justo
    // cuando se cierra otra sesion, y el cliente queda esperando para siempre.
    public class SesionFixture : IDisposable
    {
        /// <summary>
        /// Dispose_CierraElCanal connects a second client to this same port.
        /// </summary>
        public readonly int Puerto;
        public readonly KSoActiv Kactus = new KSoActiv();
        public readonly int CodigoIngreso;
        /// <summary>
        /// The login result from the constructor is kept so that tests can assert on it without
        /// logging in again.
        /// </summary>
        public readonly object DataIngreso;
        readonly ServiceHost host;

        public SesionFixture()
        {
            Puerto = PuertoLibre();
            // The host must be listening before Set_Appserver and ProgramLogin reach it.
            host = ServidorKSoActiv.Abrir(typeof(ServidorKSoActiv), Puerto);
            Kactus.Set_Appserver("localhost:" + Puerto, "KSoActivWCF");
            string _error;
            // The stub accepts any non-empty user and ignores the password, so this gives 0 and
            // {"USUARIO"}.
            CodigoIngreso = Kactus.ProgramLogin(new object[] { "USUARIO", "clave" }, out DataIngreso, out _error);
        }

        public static int PuertoLibre()
        {
            // Port 0 makes the OS choose a free port. The listener is stopped right away so that
            // the host can bind that port.
            TcpListener _libre = new TcpListener(IPAddress.Loopback, 0);
            _libre.Start();
            int _puerto = ((IPEndPoint)_libre.LocalEndpoint).Port;
            _libre.Stop();
            return _puerto;
        }

        public void Dispose()
        {
            Kactus.Dispose();
            host.Close();
        }
    }

    // Servidor que contesta el ingreso cuando el cliente ya dejo de esperar
    public class ServidorLento : ServidorKSoActiv, IKSoActivWCF
    {
        /// <summary>
        /// The new keyword hides the base method. Because this class lists IKSoActivWCF again, the
        /// interface maps ProgramLogin to this version, so WCF calls hit the delay.
        /// </summary>
        public new int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            // The 2000 ms delay outlasts the 500 ms OperationTimeout that the test sets.
            Thread.Sleep(2000);
            return base.ProgramLogin(pDataIN, out pDataOUT, out pStError);
        }
    }

    public class KSoActivTests : IClassFixture<SesionFixture>
    {
        readonly SesionFixture sesion;
        readonly IKSoActiv servidor;
        readonly IAppServer appServer;
        /// <summary>
        /// xUnit builds a new KSoActivTests for each test, so this starts as null every time.
        /// </summary>
        object ownerData;

        public KSoActivTests(SesionFixture sesion)
        {
            this.sesion = sesion;
            servidor = sesion.Kactus;
            appServer = sesion.Kactus;
        }

        [Fact]
        public void ProgramLogin_DevuelveCodigoDatosYTextoDeError()
        {
            Assert.Equal(0, sesion.CodigoIngreso);
            Assert.Equal(new object[] { "USUARIO" }, sesion.DataIngreso);

            object _dataOut;
            string _error;
            // An empty user makes the stub return 1 with this text.
            Assert.NotEqual(0, servidor.ProgramLogin(new object[] { "", "" }, out _dataOut, out _error));
            Assert.Equal("Debe indicar el usuario", _error);
        }

        [Fact]
        public void ProgramLogin_SinRespuestaATiempo_NoDevuelveExito()
        {
            int _puerto = SesionFixture.PuertoLibre();
            // This test uses its own host and client on another port, so the shared session never
            // sees the timeout.
            ServiceHost _host = ServidorKSoActiv.Abrir(typeof(ServidorLento), _puerto);
            KSoActiv _kactus = new KSoActiv();
            _kactus.Set_Appserver("localhost:" + _puerto, "KSoActivWCF");
            // El canal espera la respuesta un minuto: para la prueba se acorta
            IContextChannel _canal = (IContextChannel)typeof(KSoActiv).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_kactus);
            // Reads KSoActiv's private field com by reflection. The test depends on that name and
            // on the field holding an IContextChannel after Set_Appserver.
            _canal.OperationTimeout = TimeSpan.FromMilliseconds(500);

            object _dataOut;
            string _error;
            // The call times out after 500 ms. It must come back as a non-zero code, because any
            // exception here would fail the test.
            Assert.NotEqual(0, _kactus.ProgramLogin(new object[] { "USUARIO", "" }, out _dataOut, out _error));
            // Abort ends the host at once, without waiting for the slow call that is still
            // pending.
            _host.Abort();
        }

        [Fact]
        public void IAppServer_AplicaYLeeFilasDelProveedor()
        {
            object _delta = new object[] { new object[] { 1, "ANA" }, new object[] { 2, "LUIS" }, new object[] { 3, "EVA" } };
            int _errores;
            // The stub returns null, and it reaches the caller as DBNull.Value. This call also
            // creates the CARGOS table in the stub's static store.
            Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("CARGOS", _delta, 0, out _errores, ref ownerData));

            object _params = "FILTRO";
            int _recsOut;
            // A Count of 2 takes the first two of the three rows just added.
            object _filas = appServer.AS_GetRecords("CARGOS", 2, out _recsOut, 0, null, ref _params, ref ownerData);
            Assert.Equal(new object[] { new object[] { 1, "ANA" }, new object[] { 2, "LUIS" } }, _filas);
            Assert.Equal(2, _recsOut);
            Assert.Equal("", _params);

            Assert.Contains("CARGOS", (object[])appServer.AS_GetProviderNames());
            // The stub matches on the first column, so {2} finds {2, "LUIS"}.
            Assert.Equal(new object[] { 2, "LUIS" }, appServer.AS_RowRequest("CARGOS", new object[] { 2 }, 0, ref ownerData));
            // The stub echoes Data. DBNull.Value sent out comes back as {""}, the same shape that
            // Generic gives below.
            Assert.Equal(new object[] { "" }, appServer.AS_DataRequest("CARGOS", DBNull.Value));
            object _ejecutar = null;
            appServer.AS_Execute("CARGOS", "DELETE", ref _ejecutar, ref ownerData);
            // The stub copies CommandText into Params.
            Assert.Equal("DELETE", _ejecutar);
        }

        [Fact]
        public void LlamadasKactus_DevuelvenLoDelServidor()
        {
            object _dataOut;
            // Generic echoes its input, so this gives the same {""} as AS_DataRequest does for
            // DBNull.Value.
            Assert.Equal(0, servidor.Generic(DBNull.Value, out _dataOut));
            Assert.Equal(new object[] { "" }, _dataOut);
            // Client and server share one machine clock, so the date must fall within a minute
            // either way.
            Assert.InRange(servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            servidor.BuscarPathProgramaArreglo(new object[] { "NOMINA" }, "", "A", "USUARIO", out _dataOut);
            Assert.Equal(new object[] { "NOMINA" }, _dataOut);
            // The stub returns the length of the array: three items give 3.
            Assert.Equal(3, servidor.GenerarRMT(new object[] { 1, 2, 3 }));
            // These two calls return nothing, so they are only checked for not throwing.
            servidor.AsignaEmpresa(new object[] { "EMPRESA" });
            servidor.ActualizarSalidas("PROG");

            string _error;
            // An empty statement makes the stub return 1 with this message.
            Assert.Equal(1, servidor.EjecutarSQL(new object[] { "" }, out _dataOut, out _error));
            Assert.Equal("La sentencia SQL esta vacia", _error);
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMExceptionConSuTexto()
        {
            object _params = DBNull.Value;
            int _recsOut;
            // The stub throws a FaultException for an unknown provider. KSoActiv turns it into a
            // COMException that keeps the fault text.
            COMException _ex = Assert.Throws<COMException>(() => appServer.AS_GetRecords("NO_EXISTE", -1, out _recsOut, 0, "", ref _params, ref ownerData));
            Assert.Equal("Proveedor desconocido: NO_EXISTE", _ex.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            // A separate client on the shared host is disposed here, which leaves the fixture's
            // session open for the other tests.
            KSoActiv _kactus = new KSoActiv();
            _kactus.Set_Appserver("localhost:" + sesion.Puerto, "KSoActivWCF");
            object _dataOut;
            string _error;
            _kactus.ProgramLogin(new object[] { "USUARIO", "" }, out _dataOut, out _error);
            _kactus.Dispose();
            // After Dispose, calls fail with a COMException.
            Assert.Throws<COMException>(() => _kactus.BuscarFechaServidor());
        }
    }
}
