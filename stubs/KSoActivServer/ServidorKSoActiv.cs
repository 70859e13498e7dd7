// Sustituto del servidor de aplicaciones Kactus (servicio WCF IKSoActivWCF), que aqui no se tiene.
// Guarda en memoria las tablas de los proveedores y responde con lo que recibe o con lo que guardaron
// las llamadas anteriores. El ingreso no valida contrasenas: basta un usuario no vacio.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KactusDiscovery;
using KSoActivBD.ServiceReference;

namespace KSoActivServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKSoActiv : IKSoActivWCF
    {
        static readonly Dictionary<string, List<object[]>> g_tablas = new Dictionary<string, List<object[]>>();

        public static void Main(string[] args)
        {
            int _puerto = args.Length > 0 ? int.Parse(args[0]) : 8001;
            Abrir(typeof(ServidorKSoActiv), _puerto);
            Console.WriteLine("Servidor KSoActivWCF escuchando en net.tcp://localhost:" + _puerto + "/KSoActivWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(Type servicio, int puerto)
        {
            ServiceHost host = new ServiceHost(servicio);
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKSoActivWCF), ServiceWrapper<IKSoActivWCF>.CreaBinding(),
                "net.tcp://localhost:" + puerto + "/KSoActivWCF");
            ServiceWrapper<IKSoActivWCF>.AgregaTiposConocidos(endpoint.Contract);
            host.Open();
            return host;
        }

        static void Registra(string operacion, params object[] argumentos)
        {
            Console.WriteLine(operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")");
        }

        static string Texto(object valor)
        {
            object[] _arreglo = valor as object[];
            if (_arreglo != null)
                return "[" + string.Join(", ", _arreglo.Select(Texto)) + "]";
            return valor == null ? "null" : valor.ToString();
        }

        static List<object[]> Tabla(string ProviderName)
        {
            List<object[]> _filas;
            if (!g_tablas.TryGetValue(ProviderName, out _filas))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            return _filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registra("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (g_tablas)
            {
                if (!g_tablas.ContainsKey(ProviderName))
                    g_tablas[ProviderName] = new List<object[]>();
                g_tablas[ProviderName].AddRange(((object[])Delta).Cast<object[]>());
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registra("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            lock (g_tablas)
            {
                List<object[]> _filas = Tabla(ProviderName);
                object[] _ret = (Count == -1 ? _filas : _filas.Take(Count)).ToArray<object>();
                RecsOut = _ret.Length;
                return _ret;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registra("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Registra("AS_GetProviderNames");
            lock (g_tablas)
                return g_tablas.Keys.ToArray<object>();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registra("AS_GetParams", ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registra("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            lock (g_tablas)
                return Tabla(ProviderName).FirstOrDefault(fila => Equals(fila[0], ((object[])Row)[0]));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registra("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Params = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registra("ProgramLogin", pDataIN);
            string _usuario = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(_usuario))
            {
                pDataOUT = new object[0];
                pStError = "Debe indicar el usuario";
                return 1;
            }
            pDataOUT = new object[] { _usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registra("Generic", pDataIN);
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Registra("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registra("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registra("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registra("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registra("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registra("EjecutarSQL", pDataIN);
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = new object[0];
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
