using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KSoActivBD;
using KSoActivServer;
using Midas;
using Xunit;

namespace KSoActivBD.Tests
{
    public class ServidorFixture : IDisposable
    {
        public readonly int Puerto;
        readonly ServiceHost host;

        public ServidorFixture()
        {
            TcpListener _libre = new TcpListener(IPAddress.Loopback, 0);
            _libre.Start();
            Puerto = ((IPEndPoint)_libre.LocalEndpoint).Port;
            _libre.Stop();
            host = ServidorKSoActiv.Abrir(Puerto);
        }

        public void Dispose()
        {
            host.Close();
        }
    }

    // Llama a KSoActiv como lo hace el cliente Delphi: Set_Appserver, ProgramLogin, las llamadas y Dispose.
    public class KSoActivTests : IClassFixture<ServidorFixture>, IDisposable
    {
        readonly KSoActiv kactus = new KSoActiv();
        readonly IKSoActiv servidor;
        readonly IAppServer appServer;
        readonly int codigoIngreso;
        readonly object dataIngreso;
        object ownerData;

        public KSoActivTests(ServidorFixture fixture)
        {
            servidor = kactus;
            appServer = kactus;
            servidor.Set_Appserver("localhost:" + fixture.Puerto, "KSoActivWCF");
            string _error;
            codigoIngreso = servidor.ProgramLogin(new object[] { "USUARIO", "clave" }, out dataIngreso, out _error);
        }

        public void Dispose()
        {
            kactus.Dispose();
        }

        [Fact]
        public void ProgramLogin_DevuelveCodigoDatosYTextoDeError()
        {
            Assert.Equal(0, codigoIngreso);
            Assert.Equal(new object[] { "USUARIO" }, dataIngreso);

            object _dataOut;
            string _error;
            Assert.NotEqual(0, servidor.ProgramLogin(new object[] { "", "" }, out _dataOut, out _error));
            Assert.Equal("Debe indicar el usuario", _error);
        }

        [Fact]
        public void IAppServer_AplicaYLeeFilasDelProveedor()
        {
            object _delta = new object[] { new object[] { 1, "ANA" }, new object[] { 2, "LUIS" }, new object[] { 3, "EVA" } };
            int _errores;
            Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("CARGOS", _delta, 0, out _errores, ref ownerData));

            object _params = "FILTRO";
            int _recsOut;
            object _filas = appServer.AS_GetRecords("CARGOS", 2, out _recsOut, 0, null, ref _params, ref ownerData);
            Assert.Equal(new object[] { new object[] { 1, "ANA" }, new object[] { 2, "LUIS" } }, _filas);
            Assert.Equal(2, _recsOut);
            Assert.Equal("", _params);

            Assert.Contains("CARGOS", (object[])appServer.AS_GetProviderNames());
            Assert.Equal(new object[] { 2, "LUIS" }, appServer.AS_RowRequest("CARGOS", new object[] { 2 }, 0, ref ownerData));
            Assert.Equal(new object[] { "" }, appServer.AS_DataRequest("CARGOS", DBNull.Value));
            object _ejecutar = null;
            appServer.AS_Execute("CARGOS", "DELETE", ref _ejecutar, ref ownerData);
            Assert.Equal("DELETE", _ejecutar);
        }

        [Fact]
        public void LlamadasKactus_DevuelvenLoDelServidor()
        {
            object _dataOut;
            Assert.Equal(0, servidor.Generic(DBNull.Value, out _dataOut));
            Assert.Equal(new object[] { "" }, _dataOut);
            Assert.InRange(servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            servidor.BuscarPathProgramaArreglo(new object[] { "NOMINA" }, "", "A", "USUARIO", out _dataOut);
            Assert.Equal(new object[] { "NOMINA" }, _dataOut);
            Assert.Equal(3, servidor.GenerarRMT(new object[] { 1, 2, 3 }));
            servidor.AsignaEmpresa(new object[] { "EMPRESA" });
            servidor.ActualizarSalidas("PROG");

            string _error;
            Assert.Equal(1, servidor.EjecutarSQL(new object[] { "" }, out _dataOut, out _error));
            Assert.Equal("La sentencia SQL esta vacia", _error);
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMExceptionConSuTexto()
        {
            object _params = DBNull.Value;
            int _recsOut;
            COMException _ex = Assert.Throws<COMException>(() => appServer.AS_GetRecords("NO_EXISTE", -1, out _recsOut, 0, "", ref _params, ref ownerData));
            Assert.Equal("Proveedor desconocido: NO_EXISTE", _ex.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            kactus.Dispose();
            Assert.Throws<COMException>(() => servidor.BuscarFechaServidor());
        }
    }
}
